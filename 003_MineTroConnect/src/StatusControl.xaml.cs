/*
 * Progress display whose three dependency properties feed a line of text and a progress bar
 * through bindings against the control itself.
 */
using System.Windows;
using System.Windows.Controls;
namespace MineTro.Connect
{
    public partial class StatusControl : UserControl
    {
        /// <summary>
        /// Defaults to true, so the bar animates without a measured value until a caller sets this
        /// to false and starts supplying PercentageComplete.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(StringTable.LookupString(14849), typeof(bool), typeof(StatusControl), new UIPropertyMetadata(true));
        public bool IsIndeterminate
        {
            get
            {
                return (bool) GetValue(IsIndeterminateProperty);
            }
            set
            {
                SetValue(IsIndeterminateProperty, value);
            }
        }
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register(StringTable.LookupString(14865), typeof(string), typeof(StatusControl), new UIPropertyMetadata(null));
        public string StatusText
        {
            get
            {
                return (string) GetValue(StatusTextProperty);
            }
            set
            {
                SetValue(StatusTextProperty, value);
            }
        }
        /// <summary>
        /// Bound to a ProgressBar with the default 0–100 range, so the value is used directly as a
        /// percentage: 42.5 fills 42.5% of the bar. The bar coerces values outside the range to its
        /// ends.
        /// </summary>
        public static readonly DependencyProperty PercentageCompleteProperty = DependencyProperty.Register(StringTable.LookupString(14878), typeof(double), typeof(StatusControl), new UIPropertyMetadata(0.0));
        public double PercentageComplete
        {
            get
            {
                return (double) GetValue(PercentageCompleteProperty);
            }
            set
            {
                SetValue(PercentageCompleteProperty, value);
            }
        }
        public StatusControl()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
