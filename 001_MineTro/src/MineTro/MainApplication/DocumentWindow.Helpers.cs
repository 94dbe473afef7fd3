/*
 * Small helper types for the document window, each holding one captured value so that its method
 * can act as a predicate, callback or event handler. Matchers compare theme IDs, file-name
 * suffixes, names and document paths. A one-shot timer sends a forced garbage collection back to
 * the window's dispatcher, and a command helper routes commands to whatever has focus in the owner
 * window. An enumerator yields the map being worked on, search navigation wraps failures in a
 * localized exception, and a topic locator tests whether a map holds a given topic object.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Search;
using MineTro.Utils;
using Timer = System.Threading.Timer;

namespace MineTro.MainApplication
{
	public partial class DocumentWindow : DevComponents.WpfRibbon.RibbonWindow, IApplicationContext, ISelectionService, IColorSetProvider, IFontSetProvider, IPluginHost, IUIProvider, ISearchResultNavigator, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		private sealed class SidePanelActivator
		{
			public SidePanel Panel;

			public void FocusContent()
			{
				// Panels without content are skipped, so focusing never touches a null element.
				if (Panel.Content != null)
				{
					Panel.Content.Focus();
				}
			}
		}

		private sealed class ThemeIdMatcher
		{
			public string ThemeId;

			public bool MatchesTheme(Theme theme)
			{
				// Invariant and case-insensitive, so an ID "Dark" matches "dark".
				return string.Equals(theme.Id, ThemeId, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		private sealed class FilterSuffixMatcher
		{
			public string Suffix;

			public bool MatchesSuffix(string name)
			{
				// The suffix is given without its dot: for "txt", both "a.txt" and "a.txt.bak"
				// match but "atxt" does not, and the check is case-sensitive, so "A.TXT" does not
				// match.
				return name.EndsWith("." + this.Suffix) || name.Contains("." + this.Suffix + ".");
			}
		}

		private sealed class ExtensionFilterState
		{
			public string Name;

			public bool MatchesName(string name)
			{
				return string.Equals(name, this.Name, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		private sealed class DocumentIdMatcher
		{
			public string DocumentId;

			public bool MatchesDocumentId(DocumentWindow window)
			{
				// Plain string equality, so two paths that differ only in letter case count as
				// different documents.
				return window.CurrentFilePath == this.DocumentId;
			}
		}

		private sealed class GcScheduler
		{
			public Timer Timer;
			public DocumentWindow Owner;
			private static System.Action forceGcAction;

			/// <summary>
			/// Runs on a thread-pool thread, so the collection is handed to the window's
			/// dispatcher; Owner and Timer must both be set before the timer fires.
			/// </summary>
			public void OnTimerElapsed(object state)
			{
				Dispatcher dispatcher = this.Owner.Dispatcher;
				if (GcScheduler.forceGcAction == null)
				{
					GcScheduler.forceGcAction = new System.Action(GcScheduler.ForceGarbageCollection);
				}
				// ContextIdle priority lets higher-priority dispatcher work such as input and
				// rendering finish before the collection runs.
				dispatcher.BeginInvoke(GcScheduler.forceGcAction, DispatcherPriority.ContextIdle, new object[0]);
				// Disposing inside the callback makes the timer fire only once.
				this.Timer.Dispose();
			}

			private static void ForceGarbageCollection()
			{
				GCHelper.ForceGC();
			}
		}

		private sealed class CommandBindingHelper
		{
			public Window Window;

			public void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
			{
				// The command targets the element focused in the owner window's focus scope, not
				// in this window, so Owner must be set before a command is routed.
				MineTro.Wpf.CommandTool.Execute(e.Command, e.Parameter, FocusManager.GetFocusedElement(this.Window.Owner));
			}

			public void QueryCommand(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = MineTro.Wpf.CommandTool.CanExecute(e.Command, e.Parameter, FocusManager.GetFocusedElement(this.Window.Owner));
			}
		}

		/// <summary>
		/// Yields at most one map: the theme editor's map-view map when the editor is visible and
		/// has a view, otherwise the document view's selected map, otherwise nothing.
		/// </summary>
		private sealed class MapEnumerator : System.Collections.Generic.IEnumerable<IMap>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<IMap>, System.Collections.IEnumerator, System.IDisposable
		{
			private IMap currentMap;

			private int state;

			private int threadId;

			public DocumentWindow Owner;

			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<IMap> System.Collections.Generic.IEnumerable<IMap>.GetEnumerator()
			{
				int managedThreadId = Thread.CurrentThread.ManagedThreadId;
				// An instance created with state -2 is returned as its own enumerator once, on the
				// thread that built it; every other call gets a fresh instance starting at state
				// 0.
				if (managedThreadId == this.threadId && this.state == -2)
				{
					this.state = 0;
					return this;
				}
				return new DocumentWindow.MapEnumerator(0)
				{
					Owner = this.Owner
				};
			}

			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return ((System.Collections.Generic.IEnumerable<IMap>)this).GetEnumerator();
			}

			bool System.Collections.IEnumerator.MoveNext()
			{
				switch (this.state)
				{
					case 0:
						this.state = -1;
						// The theme editor's map wins; the selected map is used only when the
						// editor is hidden or has no map view.
						if (this.Owner.IsThemeEditorVisible && this.Owner.themeEditorMapView != null)
						{
							this.currentMap = this.Owner.themeEditorMapView.Map;
							this.state = 1;
							return true;
						}
						if (this.Owner._documentView == null)
						{
							break;
						}
						this.currentMap = this.Owner._documentView.SelectedMap;
						this.state = 2;
						return true;
					case 1:
						this.state = -1;
						break;
					case 2:
						this.state = -1;
						break;
				}
				return false;
			}

			IMap System.Collections.Generic.IEnumerator<IMap>.Current
			{
				[System.Diagnostics.DebuggerHidden]
				get
				{
					return this.currentMap;
				}
			}

			[System.Diagnostics.DebuggerHidden]
			void System.Collections.IEnumerator.Reset()
			{
				throw new System.NotSupportedException();
			}

			void System.IDisposable.Dispose()
			{
			}

			object System.Collections.IEnumerator.Current
			{
				[System.Diagnostics.DebuggerHidden]
				get
				{
					return this.currentMap;
				}
			}

			[System.Diagnostics.DebuggerHidden]
			public MapEnumerator(int state)
			{
				this.state = state;
				this.threadId = Thread.CurrentThread.ManagedThreadId;
			}
		}

		private sealed class SearchResultNavigation
		{
			public DocumentWindow Owner;

			public SearchResultDescriptor Descriptor;

			public void Navigate()
			{
				try
				{
					this.Owner.NavigateToSearchResult(this.Descriptor);
				}
				catch (Exception innerException)
				{
					// Any failure is rethrown as an ApplicationException with a localized message,
					// keeping the original as the inner exception.
					throw new ApplicationException(LocalizeStringExtension.Localize("GotoSearchResultFailed"), innerException);
				}
			}
		}

		private sealed class TopicLocator
		{
			public DocumentWindow.SearchResultNavigation Navigation;

			public Topic Topic;

			public bool HasTopic(IMap map)
			{
				// Walks the whole topic tree, root included, for a node holding this exact Topic
				// instance by reference; RootTopic must be a TopicNode or the cast throws.
				return !object.Equals(((TopicNode)map.RootTopic).AllTopicNodesIncludingSelf.FirstOrDefault(new Func<TopicNode, bool>(this.IsMatchingTopicNode)), null);
			}

			public bool MatchesTopic(TopicNode node)
			{
				return node.Topic == this.Topic;
			}

			public bool IsMatchingTopicNode(TopicNode node)
			{
				return node.Topic == this.Topic;
			}
		}

		/// <summary>
		/// Bit flags meant to be combined with OR; ES_CONTINUOUS takes the high bit of the 32-bit
		/// value.
		/// </summary>
		[Flags]
		public enum EXECUTION_STATE : uint
		{
			ES_SYSTEM_REQUIRED = 1u,
			ES_DISPLAY_REQUIRED = 2u,
			ES_CONTINUOUS = 2147483648u
		}

		private delegate void SessionState(ITopicNodeVisual visual);
	}
}
