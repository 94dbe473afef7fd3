/*
 * A WPF control that shows a color swatch and opens a popup holding an inner color picker. Picking
 * a color there sets the Color property, and closes the popup unless the left mouse button is
 * still held. Each Color change repaints the swatch using the color set of the hosting window or
 * its owner, and raises ColorChanged. The bound command is passed on to the inner picker. While
 * the control is visible it listens to CanExecuteChanged, and each query updates IsEnabled and may
 * push a color from the command back into both pickers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Wpf;
using MineTro.Utils.Logging;

namespace MineTro.Gui.Controls
{
	/// <summary>
	/// Interaction logic for PopupColorPicker.xaml
	/// </summary>
	public partial class PopupColorPicker : UserControl, ICommandSource
	{
		/// <summary>
		/// Holds the command whose CanExecuteChanged is currently subscribed, so the previous one
		/// can still be unsubscribed after the Command property has changed.
		/// </summary>
		private ICommand command;
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(PopupColorPicker), new PropertyMetadata(null, onCommandChanged));
		public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(PopupColorPicker));

		/// <summary>
		/// The same handler instance is used for subscribing and unsubscribing. It is set to null
		/// when the command becomes null and rebuilt when a new command arrives.
		/// </summary>
		private EventHandler commandUpdateCommandCanExecute;

		IColorSetProvider iColorSetProvider;

		IColorSetProvider IColorSetProvider
		{
			get { return this.iColorSetProvider; }
			set { this.iColorSetProvider = value; }
		}

		public PopupColorPicker()
		{
			this.InitializeComponent();
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PopupColorPicker_IsVisibleChanged);
			this.colorPicker.ColorChanged += new RoutedPropertyChangedEventHandler<NMColor>(colorPicker_ColorChanged);
			this.colorPicker.themeColorsGallery.SelectedColorChanged += ThemeColors_SelectionChanged;
		}

		/// <summary>
		/// When the inner picker is hidden the handler returns early, so colors pushed into it from
		/// code do nothing here. Unlike colorPicker_ColorChanged, this path closes the popup
		/// through a queued dispatcher call rather than at once.
		/// </summary>
		private void ThemeColors_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<NMColor> e)
		{
			if (this.colorPicker.IsVisible == false)
				return;

			var x = this.Dispatcher;
			if (System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
			{
				x.BeginInvoke(new Action(() =>
				{
					this.colorPickerPopup.IsOpen = false;
				}));
			}

			this.Color = e.NewValue;
		}

		private void colorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<NMColor> e)
		{
			if (this.colorPicker.IsVisible == false)
				return;

			if (System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
			{
				this.colorPickerPopup.IsOpen = false;
			}
			this.Color = e.NewValue;
		}

		/// <summary>
		/// Showing the control subscribes and refreshes the enabled state. Hiding it only
		/// unsubscribes and keeps the handler for the next time it is shown.
		/// </summary>
		void PopupColorPicker_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				this.subscribe();
			}
			else
			{
				this.unregisterCommand();
			}
		}

		private void ColorExample_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.colorPickerPopup.IsOpen = true;
		}

		/// <summary>
		/// Runs only once, because it detaches itself. The provider is taken from the window, or
		/// else from the window's owner. If neither has one, an error is logged and the swatch is
		/// never painted, since updateColorExample needs a provider.
		/// </summary>
		private void Control_Loaded(Object sender, RoutedEventArgs e)
		{
			var topLevelWindow = Window.GetWindow(this);

			this.Loaded -= Control_Loaded;

			this.IColorSetProvider = topLevelWindow as IColorSetProvider;

			if (this.IColorSetProvider == null)
			{
				if (topLevelWindow != null && (topLevelWindow.Owner is IColorSetProvider))
				{
					this.IColorSetProvider = topLevelWindow.Owner as IColorSetProvider;
				}
				else
				{
					Logger.Shared.Log(LogSeverity.Error, "Window has no IColorSetProvider");
					return;
				}
			}

			this.IColorSetProvider.ColorSetChanged += (obj, ev) =>
			{
				this.updateColorExample();
			};
			updateColorExample();
		}
		
		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}
			set
			{
				SetValue(CommandProperty, value);
			}
		}

		private static void onCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (PopupColorPicker)d;
			c.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
		}
		public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
		{
			add { AddHandler(CommandChangedEvent, value); }
			remove { RemoveHandler(CommandChangedEvent, value); }
		}

		protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
		{
			var ov = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
			ov.RoutedEvent = PopupColorPicker.CommandChangedEvent;
			RaiseEvent(ov);

			if (this.commandUpdateCommandCanExecute == null)
			{
				this.commandUpdateCommandCanExecute = new EventHandler(updateCommandCanExecute);
			}

			unregisterCommand();
			command = newValue;

			if (command == null) { this.commandUpdateCommandCanExecute = null; }

			this.colorPicker.Command = newValue;

			if (this.IsVisible) { subscribe(); }
		}
		private void subscribe()
		{
			if (this.command != null)
			{
				this.command.CanExecuteChanged += this.commandUpdateCommandCanExecute;
			}
			UpdateCanExecute();
		}

		private void unregisterCommand()
		{
			if (command != null)
			{
				command.CanExecuteChanged -= this.commandUpdateCommandCanExecute;
			}
		}

		private void updateCommandCanExecute(object sender, EventArgs e)
		{
			UpdateCanExecute();
		}
		
		/// <summary>
		/// The flag blocks nested calls while the color assignments below raise change events.
		/// Without a command the control stays enabled. A non-null ReturnValue from the query is
		/// treated as the command's current NMColor.
		/// </summary>
		protected virtual void UpdateCanExecute()
		{
			if (inUpdateCommandCanExecute) { return; }
			if (this.Command == null)
			{
				this.IsEnabled = true;
				return;
			}
			try
			{
				inUpdateCommandCanExecute = true;
				var cer = new CommandCanExecuteParameter(this.CommandParameter);
				IsEnabled = CommandTool.CanExecute(this, cer);
				if (cer.ReturnValue != null)
				{
					var color = (NMColor)cer.ReturnValue;
					this.colorPicker.Color = color;
					Color = color; // Color might not be changed because of equality in case of dependency propery, but the underlying color may be different (colorspace)
				}
			}
			finally
			{
				inUpdateCommandCanExecute = false;
			}
		}

		public NMColor Color
		{
			get
			{
				return (NMColor)GetValue(ColorProperty);
			}
			set
			{
				SetValue(ColorProperty, value);
			}
		}

		/// <summary>
		/// On a Color change the swatch is repainted and the inner picker is updated only if it
		/// differs. Then ColorChanged is raised.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == PopupColorPicker.ColorProperty)
			{
				this.updateColorExample();
				if (colorPicker.Color != this.Color)
				{
					colorPicker.Color = this.Color;
				}
				this.ColorChanged.RaiseEvent(this, EventArgs.Empty);
			}
		}

		public readonly static DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(NMColor), typeof(PopupColorPicker), new UIPropertyMetadata(null));

		public event EventHandler ColorChanged;

		/// <summary>
		/// The swatch shows the NMColor resolved against the provider's current color set, so it is
		/// also rebuilt whenever that set changes.
		/// </summary>
		private void updateColorExample()
		{
			if (this.IColorSetProvider == null || this.Color == null)
			{
				return;
			}
			var b = new SolidColorBrush(this.Color.GetColor(IColorSetProvider.ColorSet));
			this.colorExample.Background = b;
		}

		private bool inUpdateCommandCanExecute;
		#region Forward colorPicker

		public IInputElement CommandTarget
		{
			get
			{
				return (IInputElement)GetValue(CommandTargetProperty);
			}
			set
			{
				SetValue(CommandTargetProperty, value);
			}
		}
		public readonly static DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(PopupColorPicker), new PropertyMetadata(null, onCommandTargetChanged));

		/// <summary>
		/// Changing the target re-queries the command's can-execute state.
		/// </summary>
		private static void onCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var cpc = (PopupColorPicker)d;
			cpc.UpdateCanExecute();
		}

		/// <summary>
		/// Read-only here; the value comes from the inner picker.
		/// </summary>
		public object CommandParameter
		{
			get
			{
				return this.colorPicker.CommandParameter;
			}
		}

		#endregion
	}
}
