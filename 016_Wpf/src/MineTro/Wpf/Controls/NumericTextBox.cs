/*
 * A WPF text box that holds a nullable decimal Value and keeps it in step with its Text. Typing is
 * filtered one character at a time; Return or losing focus parses and checks the text; Up, Down
 * and the mouse wheel step the value by one. Every write to Value passes through the coerce
 * callback, ConstrainNumber, which rounds to Precision, clamps to Minimum and Maximum, and maps
 * null to null or DefaultValue. OnValueChanged then raises ValueChanged, redraws Text through
 * ReformatText, updates HasValue and calls CommandTool.Execute. The commandExecuting flag stops
 * command runs and can-execute updates from re-entering each other.
 */
namespace MineTro.Wpf.Controls
{
	using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shapes;
    
    using System.Globalization;
    using System.Threading;
    using System.Collections.Generic;
    using System.ComponentModel;
	
	
	using MineTro.Wpf;
	
	using Color = System.Windows.Media.Color;
	using Point = System.Windows.Point;
	using Rect = System.Windows.Rect;
	using Size = System.Windows.Size;
	using Path = System.IO.Path;
	
	using WinControls = System.Windows.Controls; 
	using WinForms = System.Windows.Forms;
	using DrawingPoint = System.Drawing.Point;
	using DrawingRect = System.Drawing.Rectangle;
	using DrawingSize = System.Drawing.Size;
	using DrawingColor = System.Drawing.Color;

    using System.Media;
		
	/// <summary>
	/// Meets ICommandSource through its Command, CommandParameter and CommandTarget properties.
	/// </summary>
	public class NumericTextBox : InfoTextBox, ICommandSource
	{
		/// <summary>
		/// Value dependency property
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
			                                                                                     typeof(decimal?),
			                                                                                     typeof(NumericTextBox), new FrameworkPropertyMetadata(0.0M, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
		/// <summary>
		/// Value routed event
		/// </summary>
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal?>), typeof(NumericTextBox));
		
		/// <summary>
		/// Registration key for the read-only HasValue property. Only the private HasValue setter
		/// writes through it, so outside code can read HasValue but cannot set it.
		/// </summary>
		private static DependencyPropertyKey hasValuePropertyKey = DependencyProperty.RegisterReadOnly("HasValue",
			                                                                                               typeof(bool),
			                                                                                               typeof(NumericTextBox), new PropertyMetadata(false));
		/// <summary>
		/// Has Value read-only dependency property.
		/// </summary>
		public static readonly DependencyProperty HasValueProperty = hasValuePropertyKey.DependencyProperty;
		
		/// <summary>
		/// The Minimum dependency property
		/// </summary>
		public static DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum",
			                                                                                    typeof(decimal?),
			                                                                                    typeof(NumericTextBox), new PropertyMetadata((decimal?)null, OnMinimumChanged));
		/// <summary>
		/// The MinimumChanged routed event.
		/// </summary>
		public static readonly RoutedEvent MinimumChangedEvent = EventManager.RegisterRoutedEvent("MinimumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal?>), typeof(NumericTextBox));

		/// <summary>
		/// The Maximum dependency property
		/// </summary>
		public static DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum",
			                                                                                    typeof(decimal?),
			                                                                                    typeof(NumericTextBox), new PropertyMetadata((decimal?)null, OnMaximumChanged));
		/// <summary>
		/// The MaximumChanged routed event.
		/// </summary>
		public static readonly RoutedEvent MaximumChangedEvent = EventManager.RegisterRoutedEvent("MaximumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal?>), typeof(NumericTextBox));
		
		/// <summary>
		/// Cache behind the Precision getter. The getter fills it from PrecisionProperty on first
		/// read, and OnPrecisionChanged overwrites it.
		/// </summary>
		private int? precision = null;
		/// <summary>
		/// The Precision dependency property
		/// </summary>
		public static DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision",
			                                                                                 typeof(int),
			                                                                                 typeof(NumericTextBox), new PropertyMetadata(0, OnPrecisionChanged));
		/// <summary>
		/// The PrecisionChanged routed event.
		/// </summary>
		public static readonly RoutedEvent PrecisionChangedEvent = EventManager.RegisterRoutedEvent("PrecisionChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(NumericTextBox));

		/// <summary>
		/// The AcceptNull dependency property
		/// </summary>
		public static DependencyProperty AcceptNullProperty = DependencyProperty.Register("AcceptNull",
			                                                                                     typeof(bool),
			                                                                                     typeof(NumericTextBox), new PropertyMetadata(true, OnAcceptNullChanged));
		/// <summary>
		/// The AcceptNullChanged routed event.
		/// </summary>
		public static readonly RoutedEvent AcceptNullChangedEvent = EventManager.RegisterRoutedEvent("AcceptNullChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(NumericTextBox));
		
		/// <summary>
		/// The DefaultValue dependency property
		/// </summary>
		public static DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue",
			                                                                                     typeof(decimal),
			                                                                                     typeof(NumericTextBox), new PropertyMetadata((decimal)0, OnDefaultValueChanged));
		/// <summary>
		/// The DefaultValueChanged routed event.
		/// </summary>
		public static readonly RoutedEvent DefaultValueChangedEvent = EventManager.RegisterRoutedEvent("DefaultValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericTextBox));

        /// <summary>
        /// The UnfocusedFormat dependency property
        /// </summary>
        public static DependencyProperty UnfocusedFormatProperty = DependencyProperty.Register("UnfocusedFormat",
                                                                                                 typeof(string),
                                                                                                 typeof(NumericTextBox), new PropertyMetadata(DefaultUnfocusedFormat, OnUnfocusedFormatChanged));
        /// <summary>
        /// The UnfocusedFormatChanged routed event.
        /// </summary>
        public static readonly RoutedEvent UnfocusedFormatChangedEvent = EventManager.RegisterRoutedEvent("UnfocusedFormatChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(NumericTextBox));

        /// <summary>
        /// Command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
                                                                                                typeof(ICommand),
                                                                                                typeof(NumericTextBox), new PropertyMetadata((ICommand)null, OnCommandChanged));
        /// <summary>
        /// CommandChanged routed event.
        /// </summary>
        public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(NumericTextBox));
        
	    public NumericTextBox ( )
	    {
	        // ReformatText does nothing until IsLoaded is true, so the first formatting of the
	        // text happens here.
	        Loaded += (sender, args) =>
	                      {
	                          ReformatText();
	                      };
	        // Limits how many characters the user can type. Text set from code is not cut by
	        // MaxLength.
	        MaxLength = 25;
	    }
		
		
		
	    /// <summary>
	    /// Toggling IsReadOnly switches between the editable and the unfocused display form. Text
	    /// that changes while the box is unfocused, for example through a binding, is parsed into
	    /// Value at once. While focused, typed text is only committed on Return or when focus is
	    /// lost.
	    /// </summary>
	    protected override void OnPropertyChanged ( DependencyPropertyChangedEventArgs e )
	    {
	        base.OnPropertyChanged(e);
	        
	        if (e.Property == IsReadOnlyProperty)
	            ReformatText();
	        else if (e.Property == TextProperty && !IsFocused)
	            Value = ToNumber(Text);
	    }
	    
	    /// <summary>
	    /// Up and Down step by one here and are marked handled. With Value 5 and Maximum 5, Up
	    /// gives 6, which is clamped back to 5.
	    /// </summary>
	    protected override void OnPreviewKeyDown ( KeyEventArgs e )
	    {
	        if (!IsReadOnly)
	            switch (e.Key)
	            {
	                case Key.Up:
	                    // If Value is null, null + 1 stays null under lifted arithmetic.
	                    // ConstrainNumber then returns null or DefaultValue, so stepping never
	                    // starts from a blank box.
	                    Value = ConstrainNumber(Value + 1);
	                    e.Handled = true;
	                    break;
	                case Key.Down:
	                    Value = ConstrainNumber(Value - 1);
	                    e.Handled = true;
	                    break;
	            }
	        
	        base.OnPreviewKeyDown(e);
	    }
	    
	    /// <summary>
	    /// Handles the keys that commit or discard an edit, plus the same Up and Down stepping as
	    /// the preview handler.
	    /// </summary>
	    protected override void OnKeyDown ( KeyEventArgs e )
	    {
	        if (!IsReadOnly)
	        {
	            switch (e.Key)
	            {
	                case Key.Up:
	                    Value = ConstrainNumber(Value + 1);
	                    e.Handled = true;
	                    break;
	                case Key.Down:
	                    Value = ConstrainNumber(Value - 1);
	                    e.Handled = true;
	                    break;
	                case Key.Return:
	                    // Return accepts the text only if it parses and ConstrainNumber leaves it
	                    // unchanged. With Minimum 10, typing "7" constrains to 10, which differs
	                    // from 7, so the box beeps and Value and the typed text stay as they are.
	                    // With Precision 1, "2.55" becomes 2.6, which differs, so it is rejected.
	                    bool isValid = this.TryIsParsable(Text);
	                    if (isValid)
	                    {
	                        decimal? num = this.ToNumber(Text);
	                        decimal? constrainedNum = this.ConstrainNumber(num);
	                        // Nullable equality holds when both sides are null. An empty box
	                        // therefore commits null when AcceptNull is true.
	                        isValid = num == constrainedNum;
	                    }
	                    
	                    if (!isValid)
	                    {
	                        this.OnInvalidFeedback();
	                    }
	                    else
	                    {
	                        // The coerce callback runs again on this write but changes nothing,
	                        // because the check above already matched.
	                        Value = this.ToNumber(Text);
	                    }
	                    
	                    e.Handled = true;
	                    break;
	                case Key.Escape:
	                    // Rewrites Text from the current Value and drops the uncommitted edit.
	                    ReformatText();
	                    e.Handled = true;
	                    break;
	            }
	        }
	        
	        base.OnKeyDown(e);
	    }
	    
	    /// <summary>
	    /// Decides whether a piece of partial input is acceptable. A leading "+" is stripped, and
	    /// an empty text or a lone "-" counts as valid so the user can clear the box or start a
	    /// negative number. Any other text is valid when ToNumber returns a value.
	    /// </summary>
	    private bool TryIsParsable(String text)
	    {
	        if (text.StartsWith("+"))
	        {
	            text = text.Substring(1);
	        }
	        // Text that starts with two minus signs is tested with a "+" in front rather than as
	        // typed.
	        if (text.StartsWith("--"))
	        {
	            text = "+" + text;
	        }
	        if (text.Length == 0 || text == "-")
	        {
	            return true;
	        }
	        decimal? num = this.ToNumber(text);
	        if (num.HasValue)
	        {
	            return true;
	        }
	        return false;
	    }
	    
	    /// <summary>
	    /// Filters each typed piece of text before the base TextBox inserts it. ASCII digits, "+"
	    /// and "-" are known. So are the UI culture's negative sign, decimal separator and native
	    /// digits. The result of the insertion is built and checked with TryIsParsable, and
	    /// anything unknown or invalid is beeped and swallowed.
	    /// </summary>
	    protected override void OnTextInput ( TextCompositionEventArgs e )
	    {
	        bool knownKey = false;
	        bool passThrough = false;
	        if (e.Text != null)
	        {
	            switch (e.Text)
	            {
	                case "1":
	                case "2":
	                case "3":
	                case "4":
	                case "5":
	                case "6":
	                case "7":
	                case "8":
	                case "9":
	                case "0":
	                case "-":
	                case "+":
	                    knownKey = true;
	                    break;
	                // These texts skip the validity check below and go straight to the base
	                // handler.
	                case "NumPadSubtract":
	                case "NumPadAdd":
	                case "NumPad0":
	                    passThrough = true;
	                    break;
	            }
	        }
	        
	        if (!knownKey)
	        {
	            // Used when the UI culture's NumberFormat throws NotSupportedException, leaving a
	            // new culture-independent NumberFormatInfo in place.
	            NumberFormatInfo nfi = new NumberFormatInfo();
	            try
	            {
	                nfi = Thread.CurrentThread.CurrentUICulture.NumberFormat;
	            }
	            catch (NotSupportedException)
	            {
	            }
	            
	            // Only these culture characters are added. Others, such as a group separator or
	            // letters, stay unknown and are refused.
	            if (nfi.NegativeSign == e.Text)
	            {
	                knownKey = true;
	            }
	            else if (nfi.NumberDecimalSeparator == e.Text)
	            {
	                knownKey = true;
	            }
	            else if (((IList<string>)nfi.NativeDigits).Contains(e.Text))
	            {
	                knownKey = true;
	            }
	        }
			
	        if (!passThrough)
	        {
	            bool newTextValid = false;
	            if (knownKey)
	            {
	                // Splices the input over the current selection. With Text "12", the caret
	                // after "1" and nothing selected, typing "5" tests "152".
	                String newText = Text.Substring(0, this.SelectionStart) + e.Text + Text.Substring(this.SelectionStart + this.SelectionLength);
	                newTextValid = TryIsParsable(newText);
	            }	
	            if (!newTextValid)
	            {
	                SystemSounds.Hand.Play();
	                // Marking the event handled keeps the base TextBox from inserting the rejected
	                // text.
	                e.Handled = true;
	            }
	        }
	        
	        base.OnTextInput(e);
	    }
	    
	    /// <summary>
	    /// Tries to commit the typed text, beeping if it fails, which leaves Value unchanged.
	    /// ReformatText then rewrites Text from Value, so a rejected edit disappears from the box.
	    /// </summary>
	    protected override void OnLostFocus ( RoutedEventArgs e )
	    {
	        base.OnLostFocus(e);
	        if (!TryUpdateValueFromText())
	            OnInvalidFeedback();
	        
	        ReformatText();
	    }
	    
	    protected override void OnGotFocus ( RoutedEventArgs e )
	    {
	        base.OnGotFocus(e);
	        // Switches from the unfocused format to the plain editable number. With
	        // UnfocusedFormat "{0} kg", "5 kg" becomes "5".
	        ReformatText();
	    }
	    
	    protected override void OnMouseWheel ( MouseWheelEventArgs e )
	    {
	        base.OnMouseWheel(e);
	        
	        if (!IsReadOnly)
	        {
	            // Only the sign of the wheel delta counts. A delta of 240 or 120 steps up by
	            // exactly one, and any negative delta steps down by one.
	            int delta = (e.Delta >= 0 ? 1 : -1);
	            Value = ConstrainNumber(Value + delta);
	        }
	    }
	    
		/// <summary>
		/// Shared beep for rejected commits from Return and from focus loss.
		/// </summary>
		protected void OnInvalidFeedback ( )
		{
			SystemSounds.Hand.Play();
		}
		
	    /// <summary>
	    /// Returns true without touching Value when the box is read-only. Returns false, leaving
	    /// Value alone, when the text does not parse or when ConstrainNumber would change it. With
	    /// Maximum 100, the text "150" constrains to 100, so the result is false.
	    /// </summary>
	    protected bool TryUpdateValueFromText ( )
	    {
	        if (IsReadOnly)
	            return true;
	        
	        if (TryIsParsable(Text))
	        {
	            decimal? newValue = ToNumber(Text);
	            decimal? newConstrainedValue = ConstrainNumber(newValue);
	            if (newValue != newConstrainedValue || newValue.HasValue != newConstrainedValue.HasValue)
	                return false;
	            
	            Value = newValue;
	        }
	        else
	            return false;
	        
	        return true;
	    }
	    
	    /// <summary>
	    /// Chooses one of two display forms. While focused and editable, the text is the bare
	    /// number from ToString. Otherwise it is wrapped in UnfocusedFormat.
	    /// </summary>
	    protected void ReformatText ( )
	    {
	        if (!IsLoaded)
	            return;
	        if (IsFocused && !IsReadOnly)
	        {
	            Text = ToString(Value);
	            return;
	        }
	        
	        Text = GetUnfocusedStringValue();
	    }
	    
	    public virtual String ToString ( decimal? value )
	    {
	        if (value.HasValue)
	        {
	            decimal num = value.Value;
	            // Builds a custom format from Precision. Precision 2 gives "{0:0.##}", so 3.456
	            // shows as "3.46" and 3.5 as "3.5". A Precision of zero or less puts no format
	            // specifier after the colon.
	            String format = string.Format("{{0:{0}}}", (Precision > 0 ? "0." + new String('#', Precision) : ""));
	            return string.Format(format, num);
	        }
	        // A null value shows as an empty box.
	        return "";
	    }
	    
	    /// <summary>
	    /// Returns null when Value is null, which a TextBox shows as empty text. Otherwise it
	    /// inserts the ToString result as argument {0} of UnfocusedFormat. With "{0} kg", Value 2.5
	    /// and Precision 1, the result is "2.5 kg".
	    /// </summary>
	    public string GetUnfocusedStringValue ( )
	    {
	        decimal? value = Value;
	        if (!value.HasValue)
	            return null;
	        return string.Format(UnfocusedFormat, ToString(value));
	    }
	    
	    /// <summary>
	    /// Converts text to a number. Null, empty or unparsable text yields null when AcceptNull is
	    /// true, or DefaultValue when it is false.
	    /// </summary>
	    public decimal? ToNumber ( String value )
	    {
	        try
	        {
	        	if (value != null)
                {
                    if (value != "")
                    {
	                	// NumberStyles.Any also allows whitespace, a sign, thousands separators,
	                	// parentheses, an exponent and a currency symbol.
	                	return decimal.Parse(value, System.Globalization.NumberStyles.Any);
                    }
                }
	        }
	        catch (FormatException)
	        {
	        }
	        
	        if (AcceptNull)
	        {
	            return null;
	        }
	        else
	        {
	            return DefaultValue;
	        }
	    }
	    
	    /// <summary>
	    /// Used both as the coerce callback for Value and directly by the editing code. A present
	    /// value is first rounded up to the step set by Precision and then clamped, Minimum first
	    /// and Maximum second. A null value becomes null or DefaultValue, and that DefaultValue is
	    /// returned without rounding or clamping.
	    /// </summary>
	    public decimal? ConstrainNumber ( decimal? value )
	    {
	        if (value.HasValue)
	        {
	            decimal num = value.Value;
	            if (Precision > 0)
	            {
	                // With Precision 2, 1.234 becomes 123.4, Ceiling gives 124, and dividing by
	                // 100 gives 1.24.
	                int tens = (int)Math.Pow(10, Precision);
	                num = decimal.Ceiling(num * tens);
	                num /= tens;
	            }
	            else if (Precision < 0)
	            {
	                // A negative Precision rounds up to whole multiples of a power of ten. With
	                // Precision -1, 47 becomes 4.7, Ceiling gives 5, and multiplying by 10 gives
	                // 50.
	                int tens = (int)Math.Pow(10, -Precision);
	                num = decimal.Ceiling(num / tens);
	                num *= tens;
	            }
	            
	            decimal? minimum = Minimum;
	            decimal? maximum = Maximum;
	            // OnMinimumChanged and OnMaximumChanged keep Minimum no higher than Maximum, so
	            // the two clamps do not conflict.
	            if (minimum.HasValue && num < minimum.Value)
	                num = minimum.Value;
	            if (maximum.HasValue && num > maximum.Value)
	                num = maximum.Value;
	            
	            return num;
	        }
	        
	        if (AcceptNull)
	            return null;
	        
	        return DefaultValue;
	    }
	    
		/// <summary>
		/// Binds two-way by default, and every write is passed through CoerceValue.
		/// </summary>
		public decimal? Value { get { return (decimal?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
		private static void OnValueChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
            NumericTextBox c = (NumericTextBox)sender;
			c.OnValueChanged((decimal?)args.OldValue, (decimal?)args.NewValue);
		}
		
		/// <summary>
		/// WPF runs this on every write to Value. The stored value therefore already has the
		/// rounding and bounds in force at that moment applied.
		/// </summary>
		private static object CoerceValue ( DependencyObject sender, object value )
		{
			NumericTextBox c = (NumericTextBox)sender;
			return c.ConstrainNumber((decimal?)value);
		}
		
		public event RoutedPropertyChangedEventHandler<decimal?> ValueChanged { add { AddHandler(ValueChangedEvent, value); } remove { RemoveHandler(ValueChangedEvent, value); } }
		
		/// <summary>
		/// Steps run in this order: raise ValueChanged, redraw the text, update HasValue, then run
		/// the command. The commandExecuting flag stops a Value change made during the command from
		/// running the command again, and it makes UpdateCommandCanExecute return early until the
		/// command finishes.
		/// </summary>
		protected virtual void OnValueChanged ( decimal? oldValue, decimal? newValue )
		{
            RoutedPropertyChangedEventArgs<decimal?> args = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue);
            args.RoutedEvent = ValueChangedEvent;
            
            this.RaiseEvent(args);
			ReformatText();
			
			HasValue = newValue.HasValue;
			
			if (!commandExecuting)
			{
				try
				{
					commandExecuting = true;
					CommandTool.Execute(this);
				}
				finally
				{
					commandExecuting = false;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether it the NumericTextBox has a value.
		/// </summary>
		public bool HasValue
		{
			get { return (bool)GetValue(HasValueProperty); }
			private set { SetValue(hasValuePropertyKey, value); }
		}
		
		public decimal? Minimum { get { return (decimal?)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
		private static void OnMinimumChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)sender;
			c.OnMinimumChanged((decimal?)args.OldValue, (decimal?)args.NewValue);
		}
		
		public event RoutedPropertyChangedEventHandler<decimal?> MinimumChanged { add { AddHandler(MinimumChangedEvent, value); } remove { RemoveHandler(MinimumChangedEvent, value); } }
		
		/// <summary>
		/// A new Minimum above Maximum pulls Maximum up to match. With Maximum 10, setting Minimum
		/// to 15 makes Maximum 15. The nested OnMaximumChanged then sees 15 is not below 15 and
		/// stops. Finally the current Value is re-clamped.
		/// </summary>
		protected virtual void OnMinimumChanged ( decimal? oldValue, decimal? newValue )
		{
            RoutedPropertyChangedEventArgs<decimal?> args = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue);
            args.RoutedEvent = MinimumChangedEvent;
			
			this.RaiseEvent(args);
			
			decimal? maximum = Maximum;
			if (maximum.HasValue && newValue.HasValue && newValue.Value > maximum.Value)
				Maximum = newValue;
			
			Value = ConstrainNumber(Value);
		}
		
		public decimal? Maximum { get { return (decimal?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
		private static void OnMaximumChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)sender;
			c.OnMaximumChanged((decimal?)args.OldValue, (decimal?)args.NewValue);
		}
		
		public event RoutedPropertyChangedEventHandler<decimal?> MaximumChanged { add { AddHandler(MaximumChangedEvent, value); } remove { RemoveHandler(MaximumChangedEvent, value); } }
		
		/// <summary>
		/// Mirrors OnMinimumChanged. A new Maximum below Minimum pulls Minimum down to it, and then
		/// Value is re-clamped.
		/// </summary>
		protected virtual void OnMaximumChanged ( decimal? oldValue, decimal? newValue )
		{
            RoutedPropertyChangedEventArgs<decimal?> args = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue);
            args.RoutedEvent = MaximumChangedEvent;
			
			this.RaiseEvent(args);
			
			decimal? minimum = Minimum;
			if (minimum.HasValue && newValue.HasValue && newValue.Value < minimum.Value)
				Minimum = newValue;
			
			Value = ConstrainNumber(Value);
		}
		
		/// <summary>
		/// Reads from the precision cache once it is filled, rather than from the dependency
		/// property on each call.
		/// </summary>
		public int Precision { get { if (!precision.HasValue) precision = (int)GetValue(PrecisionProperty); return precision.Value; } set { SetValue(PrecisionProperty, value); } }
		private static void OnPrecisionChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)sender;
			c.OnPrecisionChanged((int)args.OldValue, (int)args.NewValue);
		}
		
		public event RoutedPropertyChangedEventHandler<int> PrecisionChanged { add { AddHandler(PrecisionChangedEvent, value); } remove { RemoveHandler(PrecisionChangedEvent, value); } }
		
		/// <summary>
		/// The cache is updated before Value is re-assigned, so the coerce callback rounds with the
		/// new Precision. The text is then redrawn with the new number of decimals.
		/// </summary>
		protected virtual void OnPrecisionChanged ( int oldValue, int newValue )
		{
            RoutedPropertyChangedEventArgs<int> args = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue);
            args.RoutedEvent = PrecisionChangedEvent;
			
            this.RaiseEvent(args);
			
			precision = newValue;
			// Re-assigning Value runs the coerce callback again under the current settings.
			Value = Value;
			
			ReformatText();
		}
		
		public bool AcceptNull { get { return (bool)GetValue(AcceptNullProperty); } set { SetValue(AcceptNullProperty, value); } }
		private static void OnAcceptNullChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)sender;
			c.OnAcceptNullChanged((bool)args.OldValue, (bool)args.NewValue);
		}
		
		public event RoutedPropertyChangedEventHandler<bool> AcceptNullChanged { add { AddHandler(AcceptNullChangedEvent, value); } remove { RemoveHandler(AcceptNullChangedEvent, value); } }
		
		protected virtual void OnAcceptNullChanged ( bool oldValue, bool newValue )
		{
            RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
            args.RoutedEvent = AcceptNullChangedEvent;
			
			this.RaiseEvent(args);
			
			// Re-coerces Value. When AcceptNull becomes false, a null Value turns into
			// DefaultValue.
			Value = Value;
			ReformatText();
		}
		
		public decimal DefaultValue { get { return (decimal)GetValue(DefaultValueProperty); } set { SetValue(DefaultValueProperty, value); } }
		private static void OnDefaultValueChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)sender;
			c.OnDefaultValueChanged((decimal)args.OldValue, (decimal)args.NewValue);
		}
		
		public event RoutedPropertyChangedEventHandler<decimal> DefaultValueChanged { add { AddHandler(DefaultValueChangedEvent, value); } remove { RemoveHandler(DefaultValueChangedEvent, value); } }
		
		/// <summary>
		/// Only raises the event. The current Value is left as it is, even if it was filled from
		/// the old DefaultValue.
		/// </summary>
		protected virtual void OnDefaultValueChanged ( decimal oldValue, decimal newValue )
		{
            RoutedPropertyChangedEventArgs<decimal> args = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue);
            args.RoutedEvent = DefaultValueChangedEvent;

            this.RaiseEvent(args);
		}

        public string UnfocusedFormat { get { return (string)GetValue(UnfocusedFormatProperty); } set { SetValue(UnfocusedFormatProperty, value); } }
        private static void OnUnfocusedFormatChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs args )
        {
            NumericTextBox c = (NumericTextBox)sender;
            c.OnUnfocusedFormatChanged((string)args.OldValue, (string)args.NewValue);
        }

        public event RoutedPropertyChangedEventHandler<string> UnfocusedFormatChanged { add { AddHandler(UnfocusedFormatChangedEvent, value); } remove { RemoveHandler(UnfocusedFormatChangedEvent, value); } }

        protected virtual void OnUnfocusedFormatChanged ( string oldValue, string newValue )
        {
            RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            args.RoutedEvent = UnfocusedFormatChangedEvent;
            
            this.RaiseEvent(args);

            // The editable form shown while focused does not use UnfocusedFormat, so the text is
            // only redrawn when the box is unfocused.
            if (!this.IsFocused)
                ReformatText();
        }

        /// <summary>
        /// Gets or sets the command to be executed.
        /// </summary>
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        private static void OnCommandChanged ( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            NumericTextBox c = (NumericTextBox)obj;
            c.OnCommandChanged((ICommand)args.OldValue, (ICommand)args.NewValue);
        }

        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged { add { AddHandler(CommandChangedEvent, value); } remove { RemoveHandler(CommandChangedEvent, value); } }

        /// <summary>
        /// Moves the single stored handler from the old command's CanExecuteChanged to the new
        /// one's. The same delegate instance is needed for the removal to match. The control's
        /// enabled state is then re-evaluated.
        /// </summary>
        protected virtual void OnCommandChanged ( ICommand oldValue, ICommand newValue )
        {
            RoutedPropertyChangedEventArgs<ICommand> args = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
            args.RoutedEvent = CommandChangedEvent;
            
			this.RaiseEvent(args);

            if (commandCanExecuteChangedHandler == null)
                commandCanExecuteChangedHandler = new EventHandler(OnCommandCanExecuteChanged);

			if (oldValue != null)
                oldValue.CanExecuteChanged -= commandCanExecuteChangedHandler;
            
            if (newValue != null)
                newValue.CanExecuteChanged += commandCanExecuteChangedHandler;
            else
                commandCanExecuteChangedHandler = null;
			
            UpdateCommandCanExecute();
        }

        /// <summary>
        /// Re-entry guard shared by OnValueChanged and UpdateCommandCanExecute.
        /// </summary>
        private bool commandExecuting = false;
        /// <summary>
        /// Kept in a field so that the delegate unsubscribed from a command is the same one that
        /// was subscribed.
        /// </summary>
        private EventHandler commandCanExecuteChangedHandler = null;
		void OnCommandCanExecuteChanged ( object sender, EventArgs e )
		{
			UpdateCommandCanExecute();
		}
		
		/// <summary>
		/// With no command, the box is simply enabled. Otherwise IsEnabled follows
		/// CommandTool.CanExecute. While enabled, it asks again with a CommandCanExecuteParameter
		/// wrapping CommandParameter. An IConvertible ReturnValue is converted to decimal and
		/// written to Value, with the guard set so the command is not executed by that write. A
		/// ReturnValue of int 7 sets Value to 7 after coercion, and conversion errors are ignored.
		/// </summary>
		private void UpdateCommandCanExecute ( )
		{
			if (commandExecuting)
				return;

			ICommand command = Command;
			if (command == null)
			{
				this.IsEnabled = true;
				return;
			}

			bool newCanExecute = CommandTool.CanExecute(this);
			this.IsEnabled = newCanExecute;

			if (!this.IsEnabled)
				return;
			CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
			CommandTool.CanExecute(this, parameter);
			if (parameter.ReturnValue == null)
				return;
			if (!(parameter.ReturnValue is IConvertible))
				return;
            try
            {
                commandExecuting = true;
                if (parameter.ReturnValue == null)
                {
                    if (IsCommandParamaterNullable)
                        Value = null;
                }
                else
                {
                    try
                    {
                        Value = Convert.ToDecimal(parameter.ReturnValue);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                commandExecuting = false;
            }
		}
		
        /// <summary>
        /// Gets or sets the command target.
        /// </summary>
        public IInputElement CommandTarget { get { return (IInputElement)GetValue(CommandTargetProperty); } set { SetValue(CommandTargetProperty, value); } }
		/// <summary>
		/// Command target dependency property.
		/// </summary>
		public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget",
		                                                                                                  typeof(IInputElement),
		                                                                                                  typeof(NumericTextBox), new PropertyMetadata((IInputElement)null, OnCommandTargetChanged));
		private static void OnCommandTargetChanged ( DependencyObject obj, DependencyPropertyChangedEventArgs args )
		{
			NumericTextBox c = (NumericTextBox)obj;
			// A new command target can change what CanExecute reports, so the enabled state is
			// refreshed.
			c.UpdateCommandCanExecute();
		}
		
        /// <summary>
        /// Read-only. It returns Value, except that a null Value becomes 0 when
        /// IsCommandParamaterNullable is false.
        /// </summary>
        public object CommandParameter { get { bool v = IsCommandParamaterNullable; return v ? Value : (Value ?? 0.0M); } }
        
		/// <summary>
		/// IsCommandParamaterNullable dependency property.
		/// </summary>
		public static readonly DependencyProperty IsCommandParamaterNullableProperty = DependencyProperty.Register("IsCommandParamaterNullable",
		                                                                                                  typeof(bool),
		                                                                                                  typeof(NumericTextBox), new UIPropertyMetadata(false));
		
		/// <summary>
		/// Also decides whether UpdateCommandCanExecute may write null to Value.
		/// </summary>
		public bool IsCommandParamaterNullable { get { return (bool)GetValue(IsCommandParamaterNullableProperty); } set { SetValue(IsCommandParamaterNullableProperty, value); } }
	}
}
