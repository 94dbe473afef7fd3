/*
 * Small control window bound to an AnimationCombo. Two list boxes show the combo's available
 * animations and the keys of its running-animation pool. A slider and a style selector edit the
 * combo's render size and scrolling-text style, and an info line reports sizes, VSync and frame
 * rate. SetAnimationCombo must run before the window loads, because the Loaded handler reads the
 * combo directly to refresh both lists and sync the controls. Double-clicking an available item
 * starts it and double-clicking a running item stops it; neither handler refreshes the lists
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.Versioning;
using System.ComponentModel.Design.Serialization;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;

namespace MineTro.Presenter
{
    public partial class AnimationControlWindow : Window
    {
        private AnimationCombo animationCombo;
        #region AnimationCombo animationCombo


        private AnimationCombo AnimationCombo
        {
            get { return animationCombo; }
            set { animationCombo = value; }
        }
        #endregion

        #region constructor

        public AnimationControlWindow()
        {
            this.InitializeComponent();

            // The lists are bound first. SyncControls then writes the slider, and the slider's
            // change handler pushes the value back into the combo.
            this.Loaded += (s, e) =>
                               {
                                   RefreshAvailableAnimations();
                                   RefreshCurrentAnimations();
                                   SyncControls();
            };
        }

        public void SetAnimationCombo(AnimationCombo animationCombo)
        {
            AnimationCombo = animationCombo;
        }

        #endregion

        #region animation list updating methods

        internal void RefreshCurrentAnimations()
        {
            // Clearing ItemsSource first forces the list to rebind. Assigning the same collection
            // reference again would raise no property change, so new keys would not show.
            currentAnimation.ItemsSource = null;
            currentAnimation.ItemsSource = AnimationCombo.animationPoolMap.Keys;
        }

        internal void RefreshAvailableAnimations()
        {
            availableAnimationList.ItemsSource = null;
            availableAnimationList.ItemsSource = AnimationCombo.availableAnimations;
        }

        #endregion

        #region RenderSizeSlider
        internal void SyncControls()
        {
            UpdateInfoText();

            // The slider holds a percentage of the animation width: a renderSize of 480 on a combo
            // 1920 wide gives 25. Setting it fires OnRenderSizeSliderValueChanged, which
            // recomputes the same size and calls UpdateRenderSize35.
            renderSizeSlider.Value = AnimationCombo.renderSize/AnimationCombo.ActualWidth*100;
            scrollingTextStyle.SelectedIndex = AnimationCombo.step35.UsingFadeInOutStyle ? 1 : 0;
        }
        internal void UpdateInfoText()
        {
            // The canvas height keeps the animation's aspect ratio: at 1920x1080 with a renderSize
            // of 960, the canvas reads 960x540.
            infoText.Text = string.Format("Info : animation (width,height): {0}, canvas: {1}, VSync: {2}, FPS {3}",
                                          new Size(AnimationCombo.ActualWidth, AnimationCombo.ActualHeight),
                                          new Size(AnimationCombo.renderSize, AnimationCombo.renderSize*AnimationCombo.ActualHeight/AnimationCombo.ActualWidth),
                                          AnimationCombo.IsVerticalSyncing() ? "Y" : "N",
                                          AnimationCombo.clock.FramesPerSecond);
        }

        #endregion

        #region properties

        public bool IsManualControl
        {
            // Unchecked and indeterminate (null) states both count as false.
            get { return this.manualControlCheck.IsChecked == true; }
        }

        #endregion

        #region events handlers

        private void OnRenderSizeSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores change events that arrive before SetAnimationCombo has supplied a combo.
            if (AnimationCombo == null) return;
            // Inverse of SyncControls: 25 percent of a width of 1920 yields a render size of 480.
            AnimationCombo.renderSize = e.NewValue / 100d * AnimationCombo.ActualWidth;

            AnimationCombo.UpdateRenderSize35();
        }

        private void OnScrollingTextStyleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AnimationCombo == null) return;
            // Index 1 selects the fade in/out style; any other index, including -1 for no
            // selection, selects the plain style.
            AnimationCombo.step35.UsingFadeInOutStyle = scrollingTextStyle.SelectedIndex == 1;
        }

        private void OnCurrentAnimationListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (currentAnimation.SelectedItem == null) return;
            // The selected entry is a key of the pool map, and the map turns it into the running
            // instance that StopAnimation needs.
            AnimationCombo.StopAnimation(AnimationCombo.animationPoolMap[currentAnimation.SelectedItem as AnimationItem], true);
        }

        private void OnAvailableAnimationListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (availableAnimationList.SelectedItem == null) return;
            AnimationCombo.StartAnimation(availableAnimationList.SelectedItem as AnimationItem);
        }
        #endregion

    }
}
