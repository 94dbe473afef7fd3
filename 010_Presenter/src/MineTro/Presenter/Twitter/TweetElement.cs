/*
 * Displays one Tweet through a dependency property that XAML can bind to. The control sets itself
 * as its DataContext, so its XAML can bind to Tweet and its members.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace MineTro.Presenter.Twitter
{
    /// <summary>
    /// Interaction logic for TweetElement.xaml
    /// </summary>
    public partial class TweetElement : UserControl
    {
        #region Properties

        /// <summary>
        /// The default value is null, so the control starts with no tweet until one is set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty TweetProperty = 
            DependencyProperty.Register("Tweet", typeof(Tweet), typeof(TweetElement), new UIPropertyMetadata(null));
        public Tweet Tweet
        {
            get { return (Tweet)GetValue(TweetProperty); }
            set { SetValue(TweetProperty, value); }
        }

        #endregion

        #region Constructor

        public TweetElement()
        {
            // DataContext is set before InitializeComponent so that bindings built while the XAML
            // loads already resolve against this control.
            DataContext = this;
            InitializeComponent();
        }

        #endregion
    }
}
