using System.Windows.Input;

namespace MineTro.GUI
{
    public static class PresentationModeCommands
    {

		/// <summary>
		/// Moves pre-/presentation-mode to the begin of the document.
		/// </summary>
		public static RoutedCommand MoveToStart { get; private set; }

		/// <summary>
		/// Shows the overview in pre-/presentation-mode.
		/// </summary>
		public static RoutedCommand ShowOverview { get; private set; }

		/// <summary>
		/// Moves to the next view of MineTro in presentation mode.
		/// </summary>
		public static RoutedCommand MoveNext { get; private set; }

		/// <summary>
		/// Moves to the previous view of MineTro in presentation mode.
		/// </summary>
		public static RoutedCommand MovePrevious { get; private set; }

		/// <summary>
		/// Centers the current view of MineTro in presentation mode.
		/// </summary>
		public static RoutedCommand CenterCurrent { get; private set; }

		static PresentationModeCommands()
		{
			MoveToStart = new RoutedCommand();
			ShowOverview = new RoutedCommand();
			MoveNext = new RoutedCommand();
			MovePrevious = new RoutedCommand();
			CenterCurrent = new RoutedCommand();
		}
    }

}
