/*
 * Wraps typed delegates as an IApplicationStyle that accepts untyped objects. CanApply and Apply
 * check the runtime type against T before calling the delegates. CreatePreviewMap falls back to
 * the default PreviewMapHelper map when no factory is given. The shorter constructors chain to the
 * five-argument one, passing null for each part they omit.
 */
namespace MineTro.Data
{
using System;

public class GenericApplicationStyle<T>: IApplicationStyle
{
	public GenericApplicationStyle(string name, Action<T> apply): this(name, null, apply)				{}
	public GenericApplicationStyle(string name, Func<T, bool> canApply, Action<T> apply): this(name, canApply, apply, null)	{}
	public GenericApplicationStyle(string name, Action<T> apply, Func<Map> createPreviewMap): this(name, null, apply, createPreviewMap) {}
	public GenericApplicationStyle(string name, Func<T, bool> canApply, Action<T> apply, Func<Map> createPreviewMap): this(name, canApply, apply, createPreviewMap, null) {}

	public GenericApplicationStyle(string name, Func<T, bool> canApply, Action<T> apply, Func<Map> createPreviewMap, string category)
	{
		Name = name;
		CanApplyDelegate = canApply;
		ApplyDelegate = apply;
		CreateMapDelegate = createPreviewMap;
		Category = category;
	}
	private Func<T, bool> CanApplyDelegate	{ get; set; }
	private Action<T> ApplyDelegate			{ get; set; }
	private Func<Map> CreateMapDelegate		{ get; set; }

	public Map CreatePreviewMap()
	{
		if (CreateMapDelegate != null)
			return CreateMapDelegate();

		return PreviewMapHelper.CreatePreviewMap();
	}

	public string Name {get; private set;}
	public bool UseCurrentColorSetForPreview {get; set;}

	public bool CanApply(object obj)
	{
		// A null obj fails the type test and yields false; with no canApply delegate, any T is
		// accepted.
		return obj is T && (CanApplyDelegate == null || CanApplyDelegate((T)obj));
	}

	public void Apply(object obj)
	{
		// Objects that are not a T are ignored silently, and CanApplyDelegate is not consulted
		// here.
		if (obj is T)
			ApplyDelegate((T)obj);
	}

	public string Category { get; set; }
}

}
