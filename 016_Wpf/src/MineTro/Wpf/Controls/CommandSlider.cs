/*
 * A slider that rounds every value to `Precision` decimals and groups each mouse press-and-release
 * into one undo group on `UndoSource`. A preview mouse down opens a group and a mouse up closes
 * it, so all value changes during a drag fall into that group. When the pointer enters the thumb
 * with the left button held, the thumb is sent a synthetic button-down, so one press can both jump
 * the thumb and start dragging it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using MineTro.Utils;

namespace MineTro.Wpf.Controls {
    /// <summary>
    /// A slider that records each drag operation as one undo group.
    /// </summary>
    public class CommandSlider : Slider {
        public CommandSlider() {
            // Passing true means the handlers run even after the track or thumb has marked the
            // mouse events as handled. Without it, the undo groups would not open or close during
            // thumb drags.
            AddHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(HandlePreviewMouseDown), true);
            AddHandler(Mouse.MouseUpEvent, new RoutedEventHandler(HandleMouseUp), true);
            // A click moves the thumb straight to the clicked point instead of stepping toward it.
            IsMoveToPointEnabled = true;
        }

        public static readonly DependencyProperty UndoSourceProperty =
            DependencyProperty.Register( "UndoSource", typeof( IUndoSource ),
                                                typeof( CommandSlider ), new UIPropertyMetadata( null ) );
        /// <summary>
        /// Gets or sets an <see cref="IUndoSource"/> which records changes on this slider.
        /// </summary>
        public IUndoSource UndoSource {
            get { return (IUndoSource)GetValue( UndoSourceProperty ); }
            set { SetValue( UndoSourceProperty, value ); }
        }
        /// <summary>
        /// Open undo groups, pushed on mouse down and popped on mouse up.
        /// </summary>
        Stack<UndoManagerGroup> undogroups = new Stack<UndoManagerGroup>();
        private void BeginUndo() {
            // Without an undo source no group is pushed, so the matching `EndUndo` finds the stack
            // empty and does nothing.
            if( UndoSource != null ) {
                undogroups.Push( UndoManager.BeginGroup( UndoSource ) );
            }
        }

        private void EndUndo() {
            // A mouse up without a recorded mouse down is ignored.
            if( undogroups.Count == 0 ) {
                return;
            }
            UndoManagerGroup group = undogroups.Pop();
            if( group != null ) {
                group.Dispose();
            }
        }

        /// <summary>
        /// Default -1 means no explicit precision.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register( "Precision", typeof( int ), typeof( CommandSlider )
                , new UIPropertyMetadata( -1 ) );

        /// <summary>
        /// gets or sets the precision of this slider.
        /// If value is -1, no constraints will be performed, if value is more than -1, the precision will
        /// be used to specify how many digits are kept after [,]
        /// </summary>
        public int Precision {
            get {
                return (int)GetValue( PrecisionProperty );
            }
            set {
                SetValue( PrecisionProperty, value );
            }
        }

        protected override void OnValueChanged( double oldValue, double newValue ) {
            int percision = Precision;
            // -1 or any negative value rounds to 10 decimals. The clamp keeps the digits inside
            // the 0 to 15 range that `Math.Round` accepts. With Precision 2, 0.4567 becomes 0.46.
            int p = percision < 0 ? 10 : percision;
            p = p.Clamp(0, 15);
            double v = System.Math.Round( newValue, p );
            // Setting `Value` re-enters this method with the rounded value, which rounds to itself
            // and stops the recursion. That nested call raises the change, and this call then
            // returns without raising it again.
            if( v != newValue ) {
                Value = v;
                return;
            }
            base.OnValueChanged( oldValue, newValue );
        }

        private Thumb thumb;

        /// <inheritdoc />
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // Detaches before attaching so that reapplying the template does not attach the
            // handler twice. The old thumb is then dropped, so the thumb of the new template is
            // looked up.
            if( thumb != null ) {
                thumb.MouseEnter -= new MouseEventHandler( HandleThumbMouseEnter );
                thumb = null;
            }
            if( thumb == null ) {
                Track track = this.Template.FindName( "PART_Track", this ) as Track;
                if( track != null ) {
                    thumb = track.Thumb;
                }
            }

            if( thumb != null ) {
                thumb.MouseEnter += new MouseEventHandler( HandleThumbMouseEnter );
            }
        }

        /// <summary>
        /// After a click has moved the thumb under the pointer, this raises `MouseLeftButtonDown`
        /// on the thumb so that it begins a drag without a second press.
        /// </summary>
        private void HandleThumbMouseEnter( object sender, MouseEventArgs e ) {
            if( e.LeftButton == MouseButtonState.Pressed ) {
                MouseButtonEventArgs down = new MouseButtonEventArgs(
                    e.MouseDevice, e.Timestamp, MouseButton.Left );
                down.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                ( sender as Thumb ).RaiseEvent( down );
            }
        }

        private void HandlePreviewMouseDown( object sender, RoutedEventArgs e ) {
            BeginUndo();
        }

        private void HandleMouseUp( object sender, RoutedEventArgs e ) {
            EndUndo();
        }
    }
}
