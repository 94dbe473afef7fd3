/*
 * Edits a set of ten colors in a window. Each ColorSetColorView row reads its color from the
 * current ColorSet by index. When a row's color changes, the row builds a replacement ColorSet
 * holding that color and the name typed in the name box. Every replacement goes through the
 * ColorSet dependency property, whose change raises ColorSetChanged and refreshes the name box.
 * The save-as-new action clones the set under a fresh Guid id before closing the dialog.
 */
namespace MineTro.Gui.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using MineTro.Data;
	using MineTro;
	using System.Linq;
	using MineTro.Wpf;
	using MineTro.Utils;



/// <summary>
/// Interaction logic for ColorSetEditor.xaml
/// </summary>
public partial class ColorSetEditor : Window, IColorSetProvider
{
	public static readonly DependencyProperty SaveButtonTextProperty = DependencyProperty.Register(
		ResourceStrings.GetDecodedString (32433),
		typeof (string),
		typeof (ColorSetEditor),
		new UIPropertyMetadata (null));
	public static readonly DependencyProperty ColorSetProperty = DependencyProperty.Register(
		ResourceStrings.GetDecodedString (32416),
		typeof (ColorSet),
		typeof (ColorSetEditor),
		new UIPropertyMetadata (ColorSet.DefaultColorSet.Clone ()));

	public ColorSetEditor ()
	{
		InitializeComponent ();
		var colors = new List<ColorSetColorView> {
			new ColorSetColorView (){
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32714)),
				Index = 0,
			},
			new ColorSetColorView (){
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32753)),
				Index = 1,
			},
			new ColorSetColorView (){
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32742)),
				Index = 2,
			},
			new ColorSetColorView (){
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32283)),
				Index = 3,
			},
		};
		// These rows follow the four fixed ones: i = 1..3 gives Index 4..6, the next loop gives
		// Index 7..8, and the last row has Index 9.
		for (int i = 1; i <= 3; i++) {
			colors.Add (new ColorSetColorView () {
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32310), ResourceStrings.GetDecodedString (32292)).FormatWith (i),
				Index = 3 + i,
			});
		}
		for (int i = 1; i <= 2; i++) {
			colors.Add (new ColorSetColorView () {
				DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32350), ResourceStrings.GetDecodedString (32292)).FormatWith (i),
				Index = 6 + i,
			});
		}
		colors.Add (new ColorSetColorView () {
			DisplayName = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32370)),
			Index = 9,
		});

		// i is the row's position in the list, which equals its Index because the rows were added
		// in Index order. The resolver looks colors up by Index and the applier writes
		// BaseColors[i], so both reach the same color. For example, the second row from the first
		// loop has i = 5 and Index 5.
		colors.ForEach (delegate(ColorSetColorView e, int i) {
			e.ColorResolver = view => ColorSet.GetColor (ResourceStrings.GetDecodedString (30021).FormatWith (view.Index));
			e.ColorApplier = delegate(Color c) {
				var c2 = ColorSet.BaseColors;
				c2 [i] = c;
				// Assigning a new set to the property, rather than changing the old one, is what
				// triggers OnPropertyChanged, and with it ColorSetChanged and the name refresh.
				ColorSet = ColorSet.CreateNewColorSet (colorSetName.Text, c2);
			};
		});
		colorSetColorEditorList.ItemsSource = colors;

		Loaded += delegate {
			UpdateColorSetName ();
		};
	}

	public string SaveButtonText {
		get{ return (string)GetValue (SaveButtonTextProperty); }
		set{ SetValue (SaveButtonTextProperty, value); }
	}

	#region IColorSetProvider implementation
	public ColorSet ColorSet {
		get{ return (ColorSet)GetValue (ColorSetProperty); }
		set{ SetValue (ColorSetProperty, value);}
	}
	#endregion

	protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e)
	{
		base.OnPropertyChanged (e);

		if (e.Property == ColorSetProperty) {
			ColorSetChanged.RaiseEvent (this, EventArgs.Empty);
			UpdateColorSetName();
		}
	}
	void UpdateColorSetName ()
	{
		// Skips the update while the user is typing in the name box, so their text is not
		// overwritten. The null check covers a change that happens before InitializeComponent has
		// set the field.
		if (colorSetName != null && !colorSetName.IsKeyboardFocusWithin) {
			colorSetName.Text = ColorSet.Name;
		}
	}

	public event EventHandler ColorSetChanged;

	#region EventHandlers
	[DoNotObfuscate]
	void PopupColorPicker_ColorChanged (object sender, EventArgs e)
	{
		//Sender = PopupColorPicker--DataContext=ColorSetColorView
		var picker = sender as PopupColorPicker;
		if (picker == null) {
			return;
		}
		var view = picker.DataContext as ColorSetColorView;
		if (view != null) {
			// This goes through NMColor and then Color, so the row's ColorApplier replaces the
			// editor's ColorSet.
			view.NMColor = picker.Color;
		}
	}

	[DoNotObfuscate]
	void SaveAsNew_Click (object sender, RoutedEventArgs e)
	{
		ColorSet = ColorSet.Clone ().Set (cs => {
			cs.Id = Guid.NewGuid ().ToString ();
			cs.Name = colorSetName.Text;
		});
		// Setting DialogResult to true reports acceptance to the caller of ShowDialog.
		DialogResult = true;
		Close ();
	}
	#endregion
	
}

public class ColorSetColorView : System.ComponentModel.INotifyPropertyChanged
{
	public string DisplayName { get; set; }

	public int Index { get; set; }

	internal Func<ColorSetColorView, Color> ColorResolver { get; set; }

	internal Action<Color> ColorApplier { get; set; }

	public Color Color {
		get {
			return ColorResolver(this);
		}
		set {
			if (ColorApplier != null) {
				ColorApplier (value);
			}
			if (PropertyChanged != null) {
				// A null property name tells bindings that every property changed, so both Color
				// and NMColor refresh.
				PropertyChanged (this, new  System.ComponentModel.PropertyChangedEventArgs (null));
			}
		}
	}
	public NMColor NMColor {
		get {
			return new NMColor (Color);
		}
		set {
			// The value is resolved against the default color set, not against the set being
			// edited.
			Color = value.GetColor (ColorSet.DefaultColorSet);
		}
	}


	#region INotifyPropertyChanged implementation

	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	#endregion
}
}
