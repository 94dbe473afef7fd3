using System.Windows;
using System.Windows.Input;
using DevComponents.WpfRibbon;
using MineTro.Wpf;
using MineTro.Extensibility;
using Image = System.Windows.Controls.Image;
using CommandManager = MineTro.Extensibility.CommandManager;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A <see cref="DevComponents.WpfRibbon.ButtonDropDown"/> that supports <see cref="NMCommandHelper"/>.
    /// </summary>
    public class NMButtonDropDown : ButtonDropDown
    {
        /// <summary>
        /// Gets the default header key. This header key is used when the command returns null for <see cref="Command"/>.
        /// </summary>
        public static readonly object DefaultHeaderKey = new object();
        /// <summary>
        /// Gets the UpdateImageFromCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty UpdateImageFromCommandValueProperty = DependencyProperty.Register("UpdateImageFromCommand", typeof(bool), typeof(NMButtonDropDown), new UIPropertyMetadata(false));
        /// <summary>
        /// Gets the ClosesApplicationMenuProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty ClosesApplicationMenuProperty = DependencyProperty.Register("ClosesApplicationMenu", typeof(bool), typeof(NMButtonDropDown), new UIPropertyMetadata(false));

        /// <summary>
        /// Initializes the <see cref="NMButtonDropDown"/>.
        /// </summary>
        static NMButtonDropDown()
        {
            NMCommandHelper.AddCustomExecutionStrategy(
                new NMCommandHelper.CustomExecutionStrategy(
                    uie => uie is ButtonDropDown,
                    (uie, e) =>
                    {
                        NMButtonDropDown btn = uie as NMButtonDropDown;
                        if (btn == null)
                            return;
                        if (e.OldValue != null)
                            btn.DisconnectClickHandler();
                        if (e.NewValue != null)
                            btn.ConnectClickHandler();
                    }));

            FocusChangeKeepsPopupOpenProperty.OverrideMetadata(typeof(NMButtonDropDown), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Initializes the <see cref="NMButtonDropDown"/> isntance.
        /// </summary>
        public NMButtonDropDown()
        {
            this.ClearValue(CommandParameterProperty);
            ToolTipService.SetShowDuration(this, 30000);
        }

        /// <summary>
        /// Use <see cref="CommandManager.Execute"/> instead of defining the inherited click behavior.
        /// </summary>
        void ConnectClickHandler()
        {
            Click += ButtonEx_Click;
        }

        void ButtonEx_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != this)
                return;

            CommandManager.Execute(this);
            e.Handled = true;
        }

        /// <summary>
        /// Enable inherited click behavior.
        /// </summary>
        private void DisconnectClickHandler()
        {
            Click -= ButtonEx_Click;
        }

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

        /// <summary>
        /// Executes an update of all related <see cref="Button"/> properties.
        /// Only properties controlled my the Command and not changed yet will be changed.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            if (Command == null)
                return;

            CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
            bool isenabled = CommandTool.CanExecute(this, parameter);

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
                object resource = parameter.ReturnValue != null ? TryFindResource(parameter.ReturnValue) : null;
                // default image
                if (resource == null)
                    resource = TryFindResource(NMButtonDropDown.DefaultHeaderKey);
                if (resource != null)
                    Image = resource;
            }

            // Set check
            IsChecked = (parameter.IsChecked.HasValue && parameter.IsChecked.Value);
        }

        private void SetCanExecute(bool value)
        {
            IsEnabled = value;
        }

        /// <summary>
        /// Gets or sets if the image should be updated from the command return value.
        /// </summary>
        public bool UpdateImageFromCommandValue { get { return (bool)GetValue(UpdateImageFromCommandValueProperty); } set { SetValue(UpdateImageFromCommandValueProperty, value); } }
        /// <summary>
        /// Gets or sets if the application menu should be closed when clicking this button (with no submenu).
        /// </summary>
        public bool ClosesApplicationMenu { get { return (bool)GetValue(ClosesApplicationMenuProperty); } set { SetValue(ClosesApplicationMenuProperty, value); } }

        /// <summary>
        /// Closes the <see cref="BackstageButton.ApplicationMenu"/> when necessary.
        /// </summary>
        protected override void OnClick()
        {
            if (ClosesApplicationMenu)
                CloseApplicationMenu();
            base.OnClick();
        }

        /// <summary>
        /// Closes the <see cref="BackstageButton.ApplicationMenu"/> popup.
        /// </summary>
        private void CloseApplicationMenu()
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(this);
            while (parent != null)
            {
                Backstage el = parent as Backstage;
                if (el != null)
                {
                    if (el.ApplicationMenu != null)
                        el.ApplicationMenu.IsPopupOpen = false;
                    break;
                }
                parent = LogicalTreeHelper.GetParent(parent);
            }
        }
    }
}
