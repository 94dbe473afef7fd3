/*
 * Ribbon button whose enabled state, header, images and checked state are filled in from its
 * Command each time UpdateCanExecute runs. A CommandCanExecuteParameter is passed to
 * CommandTool.CanExecute, and the command reports back through it a return value, which picks an
 * image resource, and IsChecked. Header and images come from an IButtonDropDownCommandExtender,
 * either the command itself or one looked up in RibbonCommandManager. They are written only to
 * properties that ValueIsDefault shows nobody else has set.
 */
using System.Windows;
using DevComponents.WpfRibbon;
using MineTro.Wpf;
using MineTro.Extensibility;
using Image = System.Windows.Controls.Image;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A <see cref="DevComponents.WpfRibbon.ButtonDropDown"/> that supports <see cref="NMCommandHelper"/>.
    /// </summary>
    public class NMButtonDropDownEx : ButtonEx
    {
        /// <summary>
        /// Gets the default header key. This header key is used when the command returns null for <see cref="Command"/>.
        /// </summary>
        public static readonly object DefaultHeaderKey = new object();
        /// <summary>
        /// Gets the UpdateImageFromCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty UpdateImageFromCommandValueProperty = DependencyProperty.Register("UpdateImageFromCommand", typeof(bool), typeof(NMButtonDropDownEx), new UIPropertyMetadata(false));

        /// <summary>
        /// Initializes the <see cref="NMButtonDropDownEx"/>.
        /// </summary>
        static NMButtonDropDownEx()
        {
            // Makes focus changes keep the popup open by default for this type.
            FocusChangeKeepsPopupOpenProperty.OverrideMetadata(typeof(NMButtonDropDownEx), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Initializes the <see cref="NMButtonDropDownEx"/> isntance.
        /// </summary>
        public NMButtonDropDownEx()
        {
            // Removes any local CommandParameter value, then keeps tooltips visible for 30000 ms,
            // that is 30 seconds.
            this.ClearValue(CommandParameterProperty);
            ToolTipService.SetShowDuration(this, 30000);
        }

        /// <summary>
        /// Executes an update of all related <see cref="DevComponents.WpfRibbon.Button"/> properties.
        /// Only properties controlled my the Command and not changed yet will be changed.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            // Without a command nothing is updated, so IsEnabled, header, images and IsChecked
            // keep their previous values.
            if (Command == null)
                return;

            CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
            bool isenabled = CommandTool.CanExecute(this, parameter);

            // As an item container inside a ButtonDropDown, the button is enabled only while the
            // parent popup is open and the command can execute. Otherwise CanExecute counts only
            // while its own popup is open, and a closed standalone button stays enabled. For
            // example, a closed parent popup with CanExecute true gives a disabled button.
            ButtonDropDown itmParent = ItemsControl.ItemsControlFromItemContainer(this) as ButtonDropDown;
            if (itmParent != null) // don't have to be bound to parent at all
                SetCanExecute(itmParent.IsPopupOpen && isenabled);
            else if (IsPopupOpen)
                SetCanExecute(isenabled);
            else
                SetCanExecute(true);

            IButtonDropDownCommandExtender sourceIconExtender = Command as IButtonDropDownCommandExtender;
            if (sourceIconExtender == null && Command != null)
                sourceIconExtender = RibbonCommandManager.GetExender(Command);

            if (sourceIconExtender != null)
            {
                if (ValueIsDefault(ButtonEx.HeaderProperty))
                    Header = sourceIconExtender.Header;
                // The image is replaced only when the current Image is not an Image element or
                // shows a different source. An existing Image element is reused, otherwise a new
                // one with Stretch.None is created.
                if (ValueIsDefault(ButtonEx.ImageProperty) && sourceIconExtender.ImageSource != null)
                    if (Image == null || !(Image is Image) || (Image is Image && ((Image)Image).Source != sourceIconExtender.ImageSource))
                    {
                        Image image = Image as Image ?? new Image()
                        {
                            Stretch = Stretch.None
                        };
                        image.Source = sourceIconExtender.ImageSource;
                        Image = image;
                    }
                if (ValueIsDefault(ButtonEx.ImageSmallProperty) && sourceIconExtender.ImageSmallSource != null)
                    if (ImageSmall == null || !(ImageSmall is Image) || (ImageSmall is Image && ((Image)ImageSmall).Source != sourceIconExtender.ImageSmallSource))
                    {
                        // The small image gets a new 16 by 16 element only when ImageSmall is not
                        // already an Image.
                        Image image = ImageSmall as Image ?? new Image()
                        {
                            Width = 16,
                            Height = 16
                        };
                        image.Source = sourceIconExtender.ImageSmallSource;
                        ImageSmall = image;
                    }
            }

            if (UpdateImageFromCommandValue)
            {
                // The command's return value is used as a resource key. If it is null or not
                // found, DefaultHeaderKey is tried, and if that also fails Image is left
                // unchanged.
                object resource = parameter.ReturnValue != null ? TryFindResource(parameter.ReturnValue) : null;
                // default image
                if (resource == null)
                    resource = TryFindResource(NMButtonDropDownEx.DefaultHeaderKey);
                if (resource != null)
                    Image = resource;
            }

            // Set check
            IsChecked = (parameter.IsChecked.HasValue && parameter.IsChecked.Value);
        }

        /// <summary>
        /// Returns true only when the value is not animated, coerced or an expression, comes from a
        /// default or style source, has no local value, and is currently null. A style that
        /// supplies a non-null value therefore also counts as set.
        /// </summary>
        private bool ValueIsDefault(DependencyProperty property)
        {
            ValueSource source = DependencyPropertyHelper.GetValueSource(this, property);
            if (source.IsAnimated || source.IsCoerced || source.IsExpression)
                return false;
            switch (source.BaseValueSource)
            {
                case BaseValueSource.Unknown:
                case BaseValueSource.Default:
                case BaseValueSource.DefaultStyle:
                case BaseValueSource.DefaultStyleTrigger:
                case BaseValueSource.ImplicitStyleReference:
                    if (ReadLocalValue(property) == DependencyProperty.UnsetValue)
                        return GetValue(property) == null;
                    break;

                default:
                    break;
            }

            return false;
        }

        private void SetCanExecute(bool value)
        {
            IsEnabled = value;
        }

        /// <summary>
        /// Gets or sets if the image should be updated from the command return value.
        /// </summary>
        public bool UpdateImageFromCommandValue { get { return (bool)GetValue(UpdateImageFromCommandValueProperty); } set { SetValue(UpdateImageFromCommandValueProperty, value); } }
    }
}
