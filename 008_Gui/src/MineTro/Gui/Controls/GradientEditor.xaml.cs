/*
 * Edits a multi-stop gradient fill through a horizontal preview bar with one draggable mark per
 * color stop below it. Clicking the bar adds a stop with the interpolated color, clicking a mark
 * opens a color popup for it, and dragging a mark moves it or, when dropped well outside the bar,
 * removes it as long as more than two stops remain. The control acts as a command source.
 * UpdateCanExecute pulls the current gradient and undo source out of CommandTool.CanExecute, and
 * each edit pushes a Clone of the editor's gradient back through CommandTool.Execute. The shared
 * _settingCanExecute flag keeps these two directions from re-entering each other. Colors are
 * resolved through the color set of the hosting window, or of its owner, which is located when the
 * control loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WpfRibbon;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Utils.Win32;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.Controls
{
    public partial class GradientEditor : UserControl, ICommandSource
    {
        /// <summary>
        /// The mark that color picks apply to and that a drag moves. While dragged outside the bar
        /// it can be detached from the canvas and from both lists.
        /// </summary>
        GradientStopMark _activeMark;
        /// <summary>
        /// The editor's working Clone of the command's gradient. Edits change it in place and then
        /// publish it through ExecuteCommand.
        /// </summary>
        AdvancedGradientFill _gradient;

        private IColorSetProvider _colorSetProvider;
        private IUndoSource _undoSource;
        private UndoManagerGroup _group;

        private IColorSetProvider ColorSetProvider
        {
            get{return _colorSetProvider;}
            set{_colorSetProvider = value;}
        }

        /// <summary>
        /// Null when no provider has been found yet. CreateBrushFromGradient then returns no brush.
        /// </summary>
        private ColorSet ColorSet
        {
            get
            {
                if (ColorSetProvider == null)
                    return null;
                return ColorSetProvider.ColorSet;
            }
        }

        private IUndoSource UndoSource
        {
            get { return _undoSource; }
            set{_undoSource = value;}
        }
        private UndoManagerGroup GroupManager
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// Kept in step with _gradient.ColorStops: every add or remove changes both lists, so the
        /// same index names the same stop. GradientStopMark_MouseUp depends on this.
        /// </summary>
        readonly List<GradientStopMark> _marks = new List<GradientStopMark>();
        public GradientEditor()
        {
            InitializeComponent();
            // The Loaded handler detaches itself only once a window has been found. Unloaded
            // attaches it again, so the provider is looked up anew if the control is re-hosted.
            Loaded += GradientEditor_Loaded;
            colorPicker.ColorChanged += OnColorChanged;
            colorPicker.themeColorsGallery.SelectedColorChanged += ThemeColorsGallerySelectedColorChanged;
            // CanExecuteChanged is only listened to while the control is visible. Becoming visible
            // also refreshes the state immediately.
            IsVisibleChanged += (e, o) =>
            {
                if (IsVisible)
                    RegisterCommandChanged();
                else
                    UnregisterCommandChanged();
            };
            Unloaded += (e, o) =>
            {
                if (ColorSetProvider != null)
                    ColorSetProvider.ColorSetChanged -= DocumentColorSetChanged;
                // Removing before adding keeps the handler from being attached twice if Loaded
                // already failed to find a window and is still subscribed.
                Loaded -= GradientEditor_Loaded;
                Loaded += GradientEditor_Loaded;
            };
        }

        void ThemeColorsGallerySelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<NMColor> e)
        {
            EmitColorChanged(e.NewValue);
        }

        /// <summary>
        /// The last color chosen in either picker, starting as white.
        /// </summary>
        private NMColor _selectedColor = new NMColor(System.Windows.Media.Colors.White);
        void OnColorChanged(object e, RoutedPropertyChangedEventArgs<NMColor> o)
        {
            EmitColorChanged(o.NewValue);
        }

        /// <summary>
        /// Both pickers end up here. The mark receives the color resolved against the current set
        /// for display, while the stop keeps the NMColor so that a theme color re-resolves when the
        /// set changes. The popup stays open while the left button is held, so a drag inside the
        /// picker does not close it.
        /// </summary>
        private void EmitColorChanged(NMColor colorChanged)
        {
            _selectedColor = colorChanged;
            if (_activeMark != null)
            {
                _activeMark.Color = colorChanged.GetColor(ColorSet);
                _activeMark.Data.Color = colorChanged;
                UpdateGradientStopMarks();
                ExecuteCommand();
            }
            if (System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
                colorPopup.IsOpen = false;
        }

        /// <summary>
        /// Without a window the handler stays subscribed and retries on the next Loaded. The
        /// provider is taken from the window itself or else from its owner. If neither has one, an
        /// error is logged and nothing is subscribed.
        /// </summary>
        void GradientEditor_Loaded(object e, RoutedEventArgs o)
        {
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            Loaded -= GradientEditor_Loaded;
            var data = window as IColorSetProvider;
            ColorSetProvider = data;
            if (ColorSetProvider == null && window != null && window.Owner is IColorSetProvider)
                ColorSetProvider = window.Owner as IColorSetProvider;
            else if (ColorSetProvider == null)
            {
                Logger.Shared.Log( LogSeverity.Error, "Failed to locate valid ColorSource host." );
                return;
            }
            if (ColorSetProvider != null)
            {
                ColorSetProvider.ColorSetChanged += DocumentColorSetChanged;
                ColorSetOrGradientChanged();
            }
        }

        void DocumentColorSetChanged(object e, System.EventArgs o)
        {
            ColorSetOrGradientChanged();
        }

        /// <summary>
        /// A null gradient means the command has nothing to edit, so the control is disabled. An
        /// equal gradient is ignored, so routine CanExecute refreshes do not rebuild the marks and
        /// lose a drag in progress.
        /// </summary>
        void GradientChanged(AdvancedGradientFill e)
        {
            if (e == null)
            {
                this.IsEnabled = false;
                return;
            }

            IsEnabled = true;
            if(e.Equals(_gradient))
                return;
            _gradient = e == null ? null : e.Clone();
            ColorSetOrGradientChanged();
        }

        /// <summary>
        /// Rebuilds every mark from the gradient and syncs the mode toggles and the angle slider.
        /// It needs both a provider and a gradient.
        /// </summary>
        void ColorSetOrGradientChanged()
        {
            if (ColorSetProvider == null)
                return;

            if (_gradient == null)
                return;

            foreach (GradientStopMark mark in _marks)
            {
                gradientCanvas.Children.Remove(mark);
            }
            _marks.Clear();

            gradientBar.Background = CreateBrushFromGradient(_gradient);

            foreach (var colorStop in _gradient.ColorStops)
            {
                ProcessColorStop(colorStop);
            }
            UpdateGradientStopMarks();

            // Keep the old active mark.
            if (_activeMark != null)
            {
                // The marks were just recreated, so the previous selection is found again by
                // comparing stop data rather than mark identity.
                var mark = _marks.FirstOrDefault(e => e.Data.Equals(_activeMark.Data));
                if (mark != null)
                {
                    _activeMark = mark;
                    _activeMark.IsSelected = true;
                }
            }

            if (_gradient.Mode == GradientMode.Linear)
            {
                linearButton.IsChecked = true;
                radialButton.IsChecked = false;
            }
            else
            {
                linearButton.IsChecked = false;
                radialButton.IsChecked = true;
            }
            // The slider shows the stored angle minus 90, passed through CorrectAngle.
            // angleSetting_AngleChanged adds the 90 back.
            angleSetting.PART_Slider.Angle = SimpleGradientFill.CorrectAngle(_gradient.Angle - 90);
        }

        void ProcessColorStop(ColorStop colorStop)
        {
            // UpdateGradientStopMarks centers each mark on its location using half of this width.
            var mark = new GradientStopMark
                           {Color = colorStop.Color.GetColor(ColorSet), 
                            Cursor = Cursors.Hand, 
                            Data = colorStop, 
                            Width = 13, 
                            Height = 20};
            gradientCanvas.Children.Add(mark);
            _marks.Add(mark);
            SubscribeColorStopMarkEvents(mark);
        }

        void SubscribeColorStopMarkEvents(GradientStopMark o)
        {
            o.MouseDown += GradientStopMark_MouseDown;
            o.MouseMove += GradientStopMark_MouseMove;
            o.MouseUp += GradientStopMark_MouseUp;
        }

        void UnsubscribeColorStopMarkEvents(GradientStopMark o)
        {
            o.MouseDown -= GradientStopMark_MouseDown;
            o.MouseMove -= GradientStopMark_MouseMove;
            o.MouseUp -= GradientStopMark_MouseUp;
        }

        /// <summary>
        /// Loads the stop's color into the picker, and also selects it in the theme gallery when it
        /// is a theme color. The popup is then anchored below the mark and opened.
        /// </summary>
        void GradientStopMark_MouseUp(object e, MouseButtonEventArgs o)
        {
            var mousedOverStop = e as GradientStopMark;
            if (mousedOverStop != null)
            {
                int index = _marks.IndexOf(mousedOverStop);
                var v = _gradient.ColorStops[index].Color;
                colorPicker.Color = v;
                if (v.IsThemeColor)
                    colorPicker.themeColorsGallery.SelectedColor = v;
                colorPopup.Placement = PlacementMode.Bottom;
                colorPopup.PlacementTarget = mousedOverStop;
            }
            colorPopup.IsOpen = true;
        }

        /// <summary>
        /// A press-and-move starts drag-drop with the mark as its data. The undo group gathers
        /// every intermediate ExecuteCommand of the drag into one "Change Gradient" step and is
        /// closed in OnQueryContinueDrag. DoDragDrop does not return until the drag ends.
        /// </summary>
        void GradientStopMark_MouseMove(object e, MouseEventArgs o)
        {
            if (o.LeftButton == MouseButtonState.Pressed)
            {
                _activeMark = e as GradientStopMark;
                if (UndoSource != null)
                    GroupManager = UndoManager.BeginGroup(UndoSource, "Change Gradient");
                DragDrop.DoDragDrop(this, e, DragDropEffects.Move);
            }
        }

        void GradientStopMark_MouseDown(object e, MouseButtonEventArgs o)
        {
            var target = e as GradientStopMark;
            SetActiveMark(target);
        }

        private void SetActiveMark(GradientStopMark target)
        {
            _activeMark = target;
            foreach (GradientStopMark stopMark in _marks.Where(p => p != _activeMark))
                stopMark.IsSelected = false;
            _activeMark.IsSelected = true;
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            // Turning off the default drag cursors keeps the mark's own cursor during the drag.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }
        /// <summary>
        /// Called repeatedly during the drag loop. Escape closes the undo group and returns. While
        /// the left button is held, the mark follows the screen cursor, which is read through
        /// GetCursorPos and mapped into canvas coordinates. On release, a mark that ended off the
        /// canvas loses its handlers, the selection is cleared and the undo group closes.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                if (GroupManager != null)
                    GroupManager.Dispose();
                GroupManager = null;
                return;
            }

            if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.LeftMouseButton)
            {
                e.Action = DragAction.Continue;

                POINT pt;
                if (User32.GetCursorPos(out pt))
                {
                    Point p = new Point(pt.x, pt.y);
                    p = gradientCanvas.PointFromScreen(p);
                    UpdateGradientMark(p);
                }
                return;
            }
            else
            {
                if (!gradientCanvas.Children.Contains(_activeMark))
                    UnsubscribeColorStopMarkEvents(_activeMark);
                _activeMark = null;
            }

            if (GroupManager != null)
                GroupManager.Dispose();
            GroupManager = null;
        }

        /// <summary>
        /// The drop zone spans horizontally from -15 to the canvas width plus 15, and vertically
        /// from -10 to the canvas height plus 10. For a 200×24 canvas that is -15..215 by -10..34.
        /// Inside it, a detached mark is re-attached to the canvas and to both lists before its
        /// location is set. Outside it, the mark is removed only while more than two remain, so
        /// InterpolateColorAt always has two stops.
        /// </summary>
        void UpdateGradientMark(Point p)
        {
            const double X = -10;
            const double Y = -15;
            double Width = gradientCanvas.ActualWidth + 30;
            double Height = gradientCanvas.ActualHeight + 20;
            var rect = new Rect(Y, X, Width, Height);
            if (rect.Contains(p))
            {
                if (!gradientCanvas.Children.Contains(_activeMark))
                {
                    gradientCanvas.Children.Add(_activeMark);
                    _gradient.ColorStops.Add(_activeMark.Data);
                    _marks.Add(_activeMark);
                }
                // Example: with the bar at left 5 and width 190 (canvas width 200), a cursor at
                // x=100 gives (100−5)/190 = 0.5. Positions past either end clamp to 0 or 1.
                _activeMark.Data.Location = CalculateGradientLocationFromOffset(p.X, true);
                UpdateGradientStopMarks();
                ExecuteCommand();
            }
            else if (_marks.Count > 2 && gradientCanvas.Children.Contains(_activeMark))
            {
                gradientCanvas.Children.Remove(_activeMark);
                _gradient.ColorStops.Remove(_activeMark.Data);
                _marks.Remove(_activeMark);
                UpdateGradientStopMarks();
                ExecuteCommand();
            }
        }

        /// <summary>
        /// Maps a canvas x to a fraction of the bar's width. Without clamping, values below 0 or
        /// above 1 mark points beside the bar, which the click handler uses to reject those clicks.
        /// </summary>
        double CalculateGradientLocationFromOffset(double offset, bool requireGradientValue = true)
        {
            var loc = (offset - Canvas.GetLeft(gradientBar)) / gradientBar.Width;
            if (requireGradientValue)
                return loc.Clamp(0, 1);
            return loc;
        }

        void UpdateGradientStopMarks()
        {
            foreach (GradientStopMark e in _marks)
            {
                // Centers the mark on its location and places it just below the bar. Location 0.5
                // on a bar at left 5, width 190 gives left 5 + 95 − 6.5 = 93.5, and top 2 + 20 =
                // 22.
                Canvas.SetLeft(e, Canvas.GetLeft(gradientBar) + gradientBar.Width * e.Data.Location - e.Width / 2);
                Canvas.SetTop(e, Canvas.GetTop(gradientBar) + gradientBar.Height);
            }
            gradientBar.Background = CreateBrushFromGradient(_gradient);
        }

        /// <summary>
        /// The preview is always a horizontal linear brush built from the stops. The mode and the
        /// angle are not reflected in it.
        /// </summary>
        Brush CreateBrushFromGradient(AdvancedGradientFill fill)
        {
            if (ColorSet == null)
                return null;

            GradientStopCollection gsc = new GradientStopCollection();
            foreach (ColorStop colorStop in fill.ColorStops)
            {
                gsc.Add(new System.Windows.Media.GradientStop(colorStop.Color.GetColor(ColorSet), colorStop.Location));
            }
            return new LinearGradientBrush(gsc, 0);
        }

        [DoNotObfuscate]
        void gradientCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Insets the bar 5 px on each side and 2 px from the top, with a fixed height of 20.
            Canvas.SetLeft(gradientBar, 5);
            Canvas.SetTop(gradientBar, 2);
            gradientBar.Height = 20;
            gradientBar.Width = e.NewSize.Width - 10;

            if (_gradient != null)
                UpdateGradientStopMarks();
        }

        [DoNotObfuscate]
        void gradientCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on the bare canvas or bar add a stop. Clicks on marks are handled by the
            // marks themselves.
            if (e.OriginalSource != gradientCanvas && e.OriginalSource != gradientBar)
                return;

            if (!IsEnabled)
                return;

            double offset = CalculateGradientLocationFromOffset(e.GetPosition(gradientCanvas).X, false);
            if (offset < 0)
                return;
            if (offset > 1)
                return;

            // The new stop takes the color the gradient already shows at that point, so adding a
            // stop leaves the preview unchanged.
            var pos = InterpolateColorAt(_gradient, offset);
            var newStop = new ColorStop(pos, offset);
            _gradient.ColorStops.Add(newStop);
            ProcessColorStop(newStop);

            UpdateGradientStopMarks();

            // Looks the new mark up by stop reference and selects it, so a following color pick
            // applies to it.
            SetActiveMark(_marks.First(e2 => e2.Data == newStop));
            ExecuteCommand();
        }

        /// <summary>
        /// Sorts the stops by location. "before" is the last stop at or below the offset and
        /// "after" is the first stop at or above it. Example: red at 0 and blue at 1 with offset
        /// 0.25 gives amount 0.25. When the offset sits exactly on a stop, both are that stop and
        /// amount stays 0. Past either end, the nearest stop's color is used.
        /// </summary>
        NMColor InterpolateColorAt(AdvancedGradientFill gradient, double offset)
        {
            var cachedOrderedColors = gradient.ColorStops.OrderBy(e => e.Location).ToArray();
            if(cachedOrderedColors.Length < 2)
            {
                    Logger.Shared.Log( LogSeverity.Error, "We assume there will atleast be two color values in a gradient." );
                return new NMColor( global::System.Windows.Media.Colors.Black );
            }

            var before = cachedOrderedColors.LastOrDefault(e => e.Location <= offset);
            var after = cachedOrderedColors.FirstOrDefault(e => e.Location >= offset);

            Color startValue = before == null ? after.Color.GetColor(ColorSet) : before.Color.GetColor(ColorSet);
            Color endValue = after == null ? before.Color.GetColor(ColorSet) : after.Color.GetColor(ColorSet);

            double amount = 0;
            if (before != null && after != null && after.Location > before.Location)
                amount = (offset - before.Location) / (after.Location - before.Location);

            return new NMColor(Lerp(startValue, endValue, (float) amount));
        }
        /// <summary>
        /// Blends the four scRGB channels, which are linear-light floats, rather than the sRGB byte
        /// values. Amount 0 returns a and amount 1 returns b.
        /// </summary>
        private Color Lerp(Color a, Color b, float amount)
        {
            var scr = a.ScR + (b.ScR - a.ScR) * amount;
            var scg = a.ScG + (b.ScG - a.ScG) * amount;
            var scb = a.ScB + (b.ScB - a.ScB) * amount;
            var sca = a.ScA + (b.ScA - a.ScA) * amount;
            return System.Windows.Media.Color.FromScRgb(sca, scr, scg, scb);
        }

        [DoNotObfuscate]
        void linearButton_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when the mode is currently radial, so clicking an already-active linear
            // button does not execute the command.
            switch (_gradient.Mode)
            {
                case GradientMode.Radial:
                    {
                        linearButton.IsChecked = true;
                        radialButton.IsChecked = false;
                        _gradient.Mode = GradientMode.Linear;
                        ExecuteCommand();
                        break;
                    }
            }
        }

        [DoNotObfuscate]
        void radialButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors linearButton_Click: only a switch away from linear is applied and executed.
            var righnow = _gradient.Mode;
            switch (righnow)
            {
                case GradientMode.Linear:
                    {
                        linearButton.IsChecked = false;
                        radialButton.IsChecked = true;
                        _gradient.Mode = GradientMode.Radial;
                        ExecuteCommand();
                        break;
                    }
            }
        }

        [DoNotObfuscate]
        void angleSetting_AngleChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Undoes the −90 offset applied in ColorSetOrGradientChanged. An unchanged angle
            // returns early, so re-setting the slider to the same value does not execute the
            // command.
            var g = SimpleGradientFill.CorrectAngle(e.NewValue + 90);
            if (System.Math.Abs(_gradient.Angle - g) < double.Epsilon)
                return;
            _gradient.Angle = g;
            ExecuteCommand();
        }

        /// <summary>
        /// Skipped while UpdateCanExecute is pushing a gradient into the controls, so handlers
        /// fired by that update do not execute. The flag also keeps CanExecuteChanged callbacks
        /// raised during Execute from reloading the gradient mid-edit.
        /// </summary>
        private void ExecuteCommand()
        {
            if (_settingCanExecute)
                return;

            try
            {
                _settingCanExecute = true;
                CommandTool.Execute(this);
            }
            finally
            {
                _settingCanExecute = false;
            }
        }

            // ICommandSource
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        private static void OnCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            GradientEditor editor = (GradientEditor)dependencyObject;
            editor.OnCommandChanged((ICommand)args.OldValue, (ICommand)args.NewValue);
        }
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(GradientEditor), new PropertyMetadata(null, OnCommandChanged));

        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add { AddHandler(CommandChangedEvent, value); }
            remove { RemoveHandler(CommandChangedEvent, value); }
        }

        public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(GradientEditor));

        private EventHandler _canReExecuteHandler;
        private bool _settingCanExecute;

        /// <summary>
        /// Raises the routed CommandChanged event, then moves the CanExecuteChanged subscription
        /// from the old command to the new one. Unsubscribing must run before _boundCommandSource
        /// is replaced, since it reads the old command from that field. The handler is created once
        /// and reused so the same delegate can later be removed.
        /// </summary>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            RoutedPropertyChangedEventArgs<ICommand> args = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
            args.RoutedEvent = CommandChangedEvent;

            RaiseEvent(args);

            if (_canReExecuteHandler == null)
                _canReExecuteHandler = new EventHandler((sender, e) => UpdateCanExecute());
            UnregisterCommandChanged();
            _boundCommandSource = newValue;
            if (_boundCommandSource == null)
            {
                _canReExecuteHandler = null;
            }

            if (this.IsVisible)
            {
                RegisterCommandChanged();
            }
        }

        /// <summary>
        /// Subscribes, then queries once right away so the control reflects the command without
        /// waiting for an event.
        /// </summary>
        private void RegisterCommandChanged()
        {
            ICommand source = _boundCommandSource;
            if (source != null)
            {
                source.CanExecuteChanged += _canReExecuteHandler;
            }
            UpdateCanExecute();
        }

        private void UnregisterCommandChanged()
        {
            ICommand source = _boundCommandSource;
            if (source != null)
            {
                source.CanExecuteChanged -= _canReExecuteHandler;
            }
        }

        /// <summary>
        /// Pull side of the protocol: CanExecute fills the parameter with the undo source and, in
        /// ReturnValue, the gradient to edit. A result that is not an AdvancedGradientFill reaches
        /// GradientChanged as null and disables the control. With no command at all, the control is
        /// simply enabled.
        /// </summary>
        protected virtual void UpdateCanExecute()
        {
            if (_settingCanExecute)
                return;

            var command = Command;
            // No Handler? Enable quickly and return.
            if (command == null)
            {
                this.IsEnabled = true;
                return;
            }

            _settingCanExecute = true;
            try
            {
                var p = new CommandCanExecuteParameter(CommandParameter);
                this.IsEnabled = CommandTool.CanExecute(this, p);
                UndoSource = p.UndoSource;
                var re = p.ReturnValue as AdvancedGradientFill;
                GradientChanged(re);
            }
            finally
            {
                _settingCanExecute = false;
            }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// Changing the target re-queries the command straight away.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(GradientEditor),
                                        new PropertyMetadata(null,
                                                             (e, o) =>
                                                             {
                                                                 GradientEditor typed = (GradientEditor)e;
                                                                 typed.UpdateCanExecute();
                                                             }));
        private ICommand _boundCommandSource;
        /// <summary>
        /// Returns a Clone of the working gradient rather than the field itself, or null before any
        /// gradient has arrived.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                if (_gradient == null)
                    return null;
                return _gradient.Clone();
            }
        }

        [DoNotObfuscate]
        void flipGradientButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors each location, for example 0.2 to 0.8. The list order is left unchanged, so
            // the mark indexes still line up with the stops.
            foreach (var colorStop in _gradient.ColorStops)
            {
                colorStop.Location = 1 - colorStop.Location;
            }
            UpdateGradientStopMarks();
            ExecuteCommand();
        }
    }
}
