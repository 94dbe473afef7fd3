/*
 * Keeps the trial banner in step with the shared application context. The constructor binds the
 * XAML to the control's own dependency properties and recomputes text, colour and visibility
 * whenever a context property changes. UpdateControl checks an active trial first, then licensing,
 * and lets viewer mode override both.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MineTro.Common;


namespace MineTro.MainApplication
{
    /// <summary>
    /// Interaction logic for TrialRibbon.xaml
    /// </summary>
    public partial class TrialRibbon : UserControl
    {
        public TrialRibbon()
        {
            InitializeComponent();

            // Makes the XAML's Text and RibbonBackground bindings resolve to this control's own
            // properties.
            DataContext = this;

            // Any property change on the shared context triggers a full recompute, not only
            // licence-related ones.
            Context.Instance.PropertyChanged += (s, e) => UpdateControl();

            // Sets the initial state before any change notification arrives.
            UpdateControl();
        }

        void UpdateControl()
        {
            if (TrialHelper.IsTrialActivated)
            {
                var trialEnd = TrialHelper.TrialEnd;
                if (trialEnd.HasValue)
                {
                    // Rounds to whole days with Math.Round's default to-even rule, so 9.6 days
                    // shows 10 and green, while 0.4 or exactly 0.5 becomes 0 and shows expired in
                    // red.
                    var daysRemaining = Math.Round(trialEnd.Value.Subtract(DateTime.Now).TotalDays, 0);
                    if (daysRemaining > 0)
                        Text = (daysRemaining == 1) ? "One day remaining".Localize() : "{0} days remaining".Localize().FormatWith(daysRemaining);
                    else
                        Text = "Trial expired".Localize();
                    // Colour bands are 10 or more days green, 5 to 9 orange, and below 5 red.
                    if (daysRemaining >= 10)
                        RibbonBackground = new SolidColorBrush(Color.FromRgb(0, 207, 0));
                    else if (daysRemaining >= 5)
                        RibbonBackground = new SolidColorBrush(Color.FromRgb(237, 114, 0));
                    else
                        RibbonBackground = new SolidColorBrush(Color.FromRgb(211, 0, 0));
                }
            }
            else if (Context.Instance.IsLicensed)
            {
                // Returning here skips the viewer override and the re-show below.
                Visibility = Visibility.Collapsed;
                return;
            }

            // This also runs after the trial branch and overrides its text and colour.
            if (Context.Instance.IsViewer)
            {
                RibbonBackground = Brushes.LightGray;
                Text = "Trial expired".Localize();
            }

            // Re-shows the banner in case an earlier call collapsed it.
            Visibility = Visibility.Visible;
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TrialRibbon),
              new UIPropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty RibbonBackgroundProperty =
            DependencyProperty.Register("RibbonBackground", typeof(Brush), typeof(TrialRibbon),
              new UIPropertyMetadata(Brushes.Red));
        public Brush RibbonBackground
        {
            get { return (Brush)GetValue(RibbonBackgroundProperty); }
            set { SetValue(RibbonBackgroundProperty, value); }
        }

        #region Events

        private void websiteButton_Click(object sender, RoutedEventArgs e)
        {
            Utils.Shell.OpenWebBrowser(Distributor.Instance.WebsiteUrl);
        }

        private void buyButton_Click(object sender, RoutedEventArgs e)
        {
            Utils.Shell.OpenWebBrowser(Distributor.Instance.PurchaseUrl);
        }

        private void hideButton_Click(object sender, RoutedEventArgs e)
        {
            TrialHelper.HideTrialRibbon(Window.GetWindow(this));
        }

        #endregion
    }
}
