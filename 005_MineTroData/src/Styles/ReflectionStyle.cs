using System.Xml.Linq;
using MineTro.Extensibility;
using System;

namespace MineTro.Data.Styles
{
/// <summary>
/// Applies a style to the reflected style.
/// </summary>
public class ReflectionStyle : Data.Style
{
private static AttachedProperty reflectionProperty;
private static AttachedProperty heightProperty;
private static AttachedProperty offsetProperty;
private static AttachedProperty opacityProperty;

///<summary>
///Constructor
///</summary>
internal ReflectionStyle()
: this("Reflection")
{
}
internal ReflectionStyle(string guid) : base(guid) { }
internal ReflectionStyle(XElement xe) : base(xe) { }

///<summary>
///Whether or not to draw the relection.
///</summary>
public bool DrawReflection
{
get { return this.GetStyleProperty<bool>(reflectionProperty); }
set { SetStyleProperty(reflectionProperty, value); }
}

static ReflectionStyle()
{
reflectionProperty = AttachedProperty.RegisterProperty("Reflection", "MineTro.Data.ReflectionStyle", typeof(bool));
heightProperty = AttachedProperty.RegisterProperty("Height", "MineTro.Data.ReflectionStyle", typeof(Double), new AttachedPropertyMetadata(0.8));
offsetProperty = AttachedProperty.RegisterProperty("Offset", "MineTro.Data.ReflectionStyle", typeof(Double),new AttachedPropertyMetadata(0.0));
opacityProperty = AttachedProperty.RegisterProperty("Opacity", "MineTro.Data.ReflectionStyle", typeof(Double), new AttachedPropertyMetadata(0.7));
}

///<summary>
///Height of refleciton as a proportion to height of original.
///</summary>
public Double Height
{
get { return GetStyleProperty<double>(heightProperty); }
set { SetStyleProperty(heightProperty, value); }
}

///<summary>
///Vertical offset of reflection, as proportion to height of original.
///</summary>
public Double Offset
{
get { return GetStyleProperty<Double>(offsetProperty); }
set { SetStyleProperty(offsetProperty, value); }
}

///<summary>
///Overall Opacity of reflection.
///</summary>
public Double Opacity
{
get { return GetStyleProperty<Double>(opacityProperty); }
set { SetStyleProperty(opacityProperty, value); }
}

public override Data.Style CreateThemeStyle()
{
ReflectionStyle l = Clone() as ReflectionStyle;
l.DrawReflection = DrawReflection;
l.Height = Height;
l.Offset = Offset;
l.Opacity = Opacity;
return l;
}

internal void CopyReflectionFrom(ReflectionStyle s)
{
DrawReflection = s.DrawReflection;
Height = s.Height;
Offset = s.Offset;
Opacity = s.Opacity;
}


}}
