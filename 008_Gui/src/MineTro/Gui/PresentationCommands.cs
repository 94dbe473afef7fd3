/*
 * Holds the routed commands that the presentation and walkthrough UI binds to. Each command is
 * created once by the static constructor and carries no behavior of its own. Executing one routes
 * up the WPF element tree until a CommandBinding for that same instance handles it. Only
 * ToggleSlideMatrix comes with a key gesture.
 */
using System.Windows.Input;

namespace MineTro.Gui
{
    /// <summary>
    /// The setters are private and assigned only in the static constructor, so callers get the same
    /// instance every time and bindings match by that reference.
    /// </summary>
    public static class PresentationCommands
    {
        #region Public Properties

        public static RoutedCommand PresentNext { get; private set; }

        public static RoutedCommand PresentPrevious { get; private set; }

        public static RoutedCommand CenterCurrent { get; private set; }

        public static RoutedCommand ShowOverview { get; private set; }

        public static RoutedCommand StartPresentation { get; private set; }

        public static RoutedCommand StartPresentationFromCurrentSlide { get; private set;}

        public static RoutedCommand StartWalkthrough { get; private set; }

        public static RoutedCommand ExitPresentation { get; private set; }

        public static RoutedCommand ShowPresentationPanel { get; private set; }

        public static RoutedCommand CreatePresentationSlide { get; private set; }

        public static RoutedCommand SelectPresentationSlide { get; private set; }

        public static RoutedCommand ToggleEditingPresentationSlide { get; private set; }

        public static RoutedCommand ToggleSlidesPanelVisibility { get; private set; }

        public static RoutedCommand SetSlideZoomMode { get; private set; }

        public static RoutedCommand MoveSlideToTop { get; private set; }

        public static RoutedCommand MoveSlideToBottom { get; private set; }

        public static RoutedCommand PresentationSetting { get; private set; }

        public static RoutedCommand ToggleSlideMatrix { get; private set; }

        public static RoutedCommand ActivatePresentationMode { get; private set; }

        public static RoutedCommand SetWalkthroughExpandTopicLevels { get; private set; }

        public static RoutedCommand SetWalkthroughVisitAllTopics { get; private set; }

        public static RoutedCommand SetWalkthroughAutoCollapseTopics { get; private set; }

        public static RoutedCommand ExportSlides { get; private set; }

        #endregion //Public Properties

        #region Ctors

        /// <summary>
        /// Runs before any property is first read, so no command is ever observed as null. Each
        /// command is created without a name or owner type, so it is told apart only by its
        /// instance. The order of the assignments has no effect.
        /// </summary>
        static PresentationCommands()
        {
            PresentNext = new RoutedCommand();
            PresentPrevious = new RoutedCommand();
            CenterCurrent = new RoutedCommand();
            ShowOverview = new RoutedCommand();                    
            StartPresentation = new RoutedCommand();
            StartPresentationFromCurrentSlide = new RoutedCommand();
            StartWalkthrough = new RoutedCommand();
            ExitPresentation = new RoutedCommand();                        
            ShowPresentationPanel = new RoutedCommand();
            CreatePresentationSlide = new RoutedCommand();
            SelectPresentationSlide = new RoutedCommand();
            ToggleEditingPresentationSlide = new RoutedCommand();
            ToggleSlidesPanelVisibility = new RoutedCommand();
            SetSlideZoomMode = new RoutedCommand();
            MoveSlideToBottom = new RoutedCommand();
            MoveSlideToTop = new RoutedCommand();

            PresentationSetting = new RoutedCommand();
            ToggleSlideMatrix = new RoutedCommand();
            // Ctrl+M triggers ToggleSlideMatrix wherever a CommandBinding for it is in the focused
            // element's route; no other command here has a gesture.
            ToggleSlideMatrix.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
            ActivatePresentationMode = new RoutedCommand();

            SetWalkthroughAutoCollapseTopics = new RoutedCommand();
            SetWalkthroughExpandTopicLevels = new RoutedCommand();
            SetWalkthroughVisitAllTopics = new RoutedCommand();

            // ExportSlides is also a plain command; what it exports is decided by whichever
            // binding handles it.
            ExportSlides = new RoutedCommand();
        }

        #endregion //Ctors
    }
}
