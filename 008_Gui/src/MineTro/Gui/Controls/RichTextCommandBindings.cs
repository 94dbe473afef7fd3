/*
 * Attaches WPF formatting, undo and hyperlink command bindings to one target element and applies
 * each command to every rich text box returned by the selection provider. Handlers change the WPF
 * selection properties and keep the NMTextAttributes stored on each affected run in step with
 * them. Before changing a run they record its old attributes in a private UndoManager, which the
 * CanExecute handlers pass on as the undo source. Handlers that can run as a preview call
 * OnPreviewOpen first, and PreviewMode_Executed later either saves or undoes what the preview
 * changed. Underline and strikethrough changes split mixed selections with the LockSelection
 * iterator, and hyperlink commands open a dialog to create, edit or remove NMHyperlink inlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Utils;
using System.Windows.Documents;
using System.Windows;
using MineTro.Data;
using System.Windows.Media;
using MineTro.Presenter;
using MineTro.Wpf;
using System.Windows.Media.TextFormatting;
using MineTro.Extensibility;

namespace MineTro.Gui.Controls
{
	/// <summary>
	/// AddCommandBindings is the only code here that creates an instance. The instance stays
	/// reachable through the delegates held by the bindings it adds to the target.
	/// </summary>
	public class RichTextCommandBindings
	{
		/// <summary>
		/// Read through Value on every handler call, so each command acts on the boxes selected at
		/// the moment it runs, not on those selected when the bindings were made.
		/// </summary>
		IValueProvider<IEnumerable<NMRichTextBox>> _selectedItems;

		/// <summary>
		/// Binding for CommandPreview.PreviewMode, created once. It sits on the target only between
		/// OnPreviewOpen, which adds it, and PreviewMode_Executed, which removes it.
		/// </summary>
		CommandBinding previewCommandBinding;
		/// <summary>
		/// Backing field for preUndoManager; it stays null until that property is first read.
		/// </summary>
		UndoManager _undoManager;
		/// <summary>
		/// Filled once by AddCommandHandlers. Handlers also look up their own binding here so they
		/// can take it off a box's CommandBindings while they execute the same command directly on
		/// that box.
		/// </summary>
		Dictionary<RoutedCommand, CommandBinding> commandBindings;
		/// <summary>
		/// Element that holds all bindings, reached through RelevantTarget.
		/// </summary>
		UIElement target;
		/// <summary>
		/// Backing field for PreviewXamlChanged. OnPreviewOpen sets it to true for a real execution
		/// and to false for a preview.
		/// </summary>
		bool _undosSuspended = false;

		/// <summary>
		/// The preview binding is only created here; it is not added to the target until a handler
		/// calls OnPreviewOpen.
		/// </summary>
		public static void AddCommandBindings(UIElement target, IValueProvider<IEnumerable<NMRichTextBox>> selectedItems)
		{
			// The local commandBindings is the new instance, not the dictionary field of the same
			// name.
			RichTextCommandBindings commandBindings = new RichTextCommandBindings { target = target, _selectedItems = selectedItems };
			commandBindings.previewCommandBinding = new CommandBinding(CommandPreview.PreviewMode, commandBindings.PreviewMode_Executed);
			commandBindings.AddFormattingCommandBindings(target);
		}

		/// <summary>
		/// Adds the five commands whose CanExecute handlers also report a current value or an undo
		/// source, then hands the remaining editing commands to AddCommandHandlers.
		/// </summary>
		void AddFormattingCommandBindings(UIElement e)
		{
			var fontFamily = e.CommandBindings.Add(new CommandBinding(GuiCommands.FontFamily, FontFamilyHandler, FontFamily_CanExecute));
			var fontSize = e.CommandBindings.Add(new CommandBinding(GuiCommands.FontSize, FontSizeHandler, FontSize_CanExecute));
			var color = e.CommandBindings.Add(new CommandBinding(GuiCommands.SetTextColor, ColorHandler, SetTextColor_CanExecute));
			var undo = e.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, UndoHandler, Undo_CanExecute));
			var redo = e.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, RedoHandler, Redo_CanExecute));
			AddCommandHandlers(e);
		}

		/// <summary>
		/// Redoes in only the first selected box whose topic's UndoManager can redo, not in every
		/// selected box. NeedsReload is true only while Redo runs and is cleared right after it.
		/// </summary>
		private void RedoHandler(object sender, ExecutedRoutedEventArgs e)
		{
			NMRichTextBox rtb = this._selectedItems.Value.FirstOrDefault(r => r.Topic != null && r.Topic.UndoManager != null && r.Topic.UndoManager.CanRedo);
			if (rtb == null) return;
			rtb.NeedsReload = true;
			rtb.Topic.UndoManager.Redo();
			rtb.NeedsReload = false;
		}

		/// <summary>
		/// Enabled as soon as any selected box has a topic whose UndoManager can redo.
		/// </summary>
		private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this._selectedItems.Value.Any(rtb =>
			{
				var topic = rtb.Topic;
				if (rtb.Topic != null && rtb.Topic.UndoManager != null) return rtb.Topic.UndoManager.CanRedo;
				return false;
			});
		}

		/// <summary>
		/// Mirror of RedoHandler: only the first box that can undo is undone, with NeedsReload
		/// raised only around the call.
		/// </summary>
		private void UndoHandler(object sender, ExecutedRoutedEventArgs e)
		{
			NMRichTextBox rtb = this._selectedItems.Value.FirstOrDefault(r => r.Topic != null && r.Topic.UndoManager != null && r.Topic.UndoManager.CanUndo);
			if (rtb == null) return;
			rtb.NeedsReload = true;
			rtb.Topic.UndoManager.Undo();
			rtb.NeedsReload = false;
		}

		/// <summary>
		/// Enabled as soon as any selected box has a topic whose UndoManager can undo.
		/// </summary>
		private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this._selectedItems.Value.Any(rtb =>
			{
				var topic = rtb.Topic;
				if (rtb.Topic != null && rtb.Topic.UndoManager != null) return rtb.Topic.UndoManager.CanUndo;
				return false;
			});
		}

		/// <summary>
		/// UIElement that is relevant in regards to the rich text command bindings.
		/// </summary>
		UIElement RelevantTarget
		{
			get { return target; }
			set { target = value; }
		}

		/// <summary>
		/// PreviewMode_Executed reads this flag to choose between saving and undoing, then resets
		/// it to false.
		/// </summary>
		bool PreviewXamlChanged
		{
			get { return this._undosSuspended; }
			set { _undosSuspended = value; }
		}

		/// <summary>
		/// Private UndoManager used as the undo source of the rich text commands.
		/// </summary>
		UndoManager preUndoManager
		{
			get
			{
				// Created on first use, so every handler and CanExecute of this instance shares
				// one manager.
				if (_undoManager == null) _undoManager = new UndoManager();
				return _undoManager;
			}
		}

		/// <summary>
		/// Handlers that can preview call this before they change anything. A preview call turns
		/// off saving on every selected box and leaves the flag false. A real call leaves saving as
		/// it is and sets the flag true.
		/// </summary>
		void OnPreviewOpen(ExecutedRoutedEventArgs e)
		{
			bool inPreview = MineTro.Wpf.CommandTool.GetIsPreviewing(e);

			if (inPreview)
			{
				// Saving stays off so the tentative formatting is not written to the topic until
				// the preview ends.
				foreach (var rtb in _selectedItems.Value) rtb.DisableSaving = true;
			}

			// The Contains check keeps a series of previews before the next PreviewMode from
			// adding the binding more than once.
			if (!RelevantTarget.CommandBindings.Contains(previewCommandBinding))
				RelevantTarget.CommandBindings.Add(previewCommandBinding);

			// Example: three previews followed by a real execution leave the flag true, so the
			// session is committed. If no real execution follows, the flag stays false and the
			// preview changes are undone.
			PreviewXamlChanged = !inPreview;
		}

		/// <summary>
		/// Removes its own binding at once, so it acts once per preview session. Nothing else
		/// happens while the event still reports previewing. When previewing has ended, each box
		/// either saves (the flag is true) or undoes its preview edits (the flag is false), and
		/// saving is turned back on in both cases.
		/// </summary>
		void PreviewMode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var rtb = _selectedItems.Value.FirstOrDefault();
			// The undo group is keyed by the first box's TopicNode, or null when there is no box
			// or node, and it ends with the using block.
			using (var undoGroup = UndoManager.BeginGroup(rtb == null || rtb.TopicNode == null ? null : rtb.TopicNode))
			{
				RelevantTarget.CommandBindings.Remove(previewCommandBinding);
				bool isPreviewing = MineTro.Wpf.CommandTool.GetIsPreviewing(e);
				if (!isPreviewing)
				{
					foreach (var rtb2 in _selectedItems.Value)
					{
						if (PreviewXamlChanged)
						{
							rtb2.DisableSaving = false;
							rtb2.SaveToTopic();
						}
						else
						{
							// This is the box's own undo. It rolls back the preview edits made
							// inside DeclareChangeBlock, and only runs when the box reports
							// something to undo.
							if (rtb2.CanUndo) rtb2.Undo();
							//enable it again, no changes were made
							rtb2.DisableSaving = false;
						}
					}
					// Reset so the next preview session starts from false.
					PreviewXamlChanged = false;
				}
			}
		}

		/// <summary>
		/// Only an NMFont parameter does anything; any other parameter returns before any preview
		/// bookkeeping. For each box the resolved family is applied to the selection. Each run's NM
		/// attributes are then set either to a theme font, clearing the Windows name and weight, or
		/// to a Windows font name and weight, clearing the theme font. Mac font fields are cleared
		/// in both cases.
		/// </summary>
		void FontFamilyHandler(object sender, ExecutedRoutedEventArgs e)
		{
			var font = MineTro.Wpf.CommandTool.GetParameter(e) as NMFont;
			if (font == null) return;
			OnPreviewOpen(e);

			foreach (var rtb in _selectedItems.Value)
			{
				using (rtb.DeclareChangeBlock())
				{
					// The same NMFont can resolve to different families on different maps, because
					// resolution goes through each box's own map FontSet.
					var actualFontFamily = font.GetFontFamily(rtb.TopicNode.Map.FontSet);
					rtb.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, actualFontFamily);

					// Notes boxes use the FontSet's Notes theme font as their default; other boxes
					// use the text font of the topic style.
					var defaultFont = rtb.DataProperty == Topic.NotesProperty ? rtb.TopicNode.Map.FontSet.GetFont(FontSet.ThemeFontNames.Notes) : rtb.TopicNode.View.TopicNodeStyle.TextStyle.NMFont;

					foreach (var run in rtb.GetTextSelectionRuns())
					{
						var nmAttributes = NMTextAttributes.GetNMAttributes(run);
						// The clone is taken before the attributes are changed, so the undo action
						// keeps the old values together with the run's content pointers.
						var nmAttributes2 = nmAttributes.Clone();
						var runStart = run.ContentStart;
						var runEnd = run.ContentEnd;
						// Unlike the other handlers, this undo entry does not replace run.Tag. It
						// restores the attributes through RestoreRunAttributes over the run's
						// content range.
						UndoManager.Add(preUndoManager, () => RestoreRunAttributes(rtb, runStart, runEnd, nmAttributes2));
						if (font.IsThemeFont)
						{
							nmAttributes.WinFontWeight = null;
							nmAttributes.WinFontName = null;
							// Picking the theme font whose Name equals the box's default stores
							// null, so the run follows the default instead of naming it.
							nmAttributes.ThemeFont = font.Name.Equals(defaultFont.Name) ? null : font.Name;
						}
						else
						{
							nmAttributes.ThemeFont = null;
							nmAttributes.WinFontName = font.GetWindowsFontName();
							nmAttributes.WinFontWeight = XmlHelper.GetStringValue(font.GetWindowsFontWeight());
						}
						nmAttributes.UnsetMacFonts();
					}
				}
			}
		}

		/// <summary>
		/// Only the first box decides whether the command is enabled and which value is shown. A
		/// Windows font name wins over a theme font when both are set, because it is assigned
		/// second. Without NM attributes the WPF family of the selection is used. A family equal to
		/// the box's own FontFamily is shown as the default font. A mixed selection gives no
		/// FontFamily, so no value is reported.
		/// </summary>
		void FontFamily_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var rtb = _selectedItems.Value.FirstOrDefault();
			e.CanExecute = rtb != null && !rtb.DisableRichtextCommands && rtb.Topic != null;
			if (!e.CanExecute) return;

			NMTextAttributes att = NMTextAttributes.GetNMAttributes(rtb.Selection);

			NMFont font = null;
			if (att != null)
			{
				if (att.ThemeFont != null) font = new NMFont(att.ThemeFont);
				if (att.WinFontName != null) font = new NMFont(new FontFamily(att.WinFontName));
			}

			if (font == null)
			{
				FontFamily family = rtb.Selection.GetPropertyValue(Inline.FontFamilyProperty) as FontFamily;
				if (family != null)
				{
					if (family == rtb.FontFamily)
					{
						var theme = rtb.DataProperty == Topic.NotesProperty ? rtb.TopicNode.Map.FontSet.GetFont(FontSet.ThemeFontNames.Notes) : rtb.TopicNode.View.TopicNodeStyle.TextStyle.NMFont;
						font = theme;
					}
					else
					{
						font = new NMFont(family);
					}
				}
			}

			// The value is the font's display name for the first box's map. The undo source is set
			// whether or not a font was found.
			if (font != null)
				MineTro.Wpf.CommandTool.SetValue(e, font.GetDisplayName(rtb.TopicNode.Map));
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
		}

		/// <summary>
		/// Moves the selection onto the run's range, sets the stored attributes there, then puts
		/// the user's selection back to its earlier pointers.
		/// </summary>
		private void RestoreRunAttributes(NMRichTextBox rtb, TextPointer runStart, TextPointer runEnd, NMTextAttributes attributes)
		{
			var selStart = rtb.Selection.Start;
			var selEnd = rtb.Selection.End;
			rtb.Selection.Select(runStart, runEnd);
			NMTextAttributes.SetNMAttributes(rtb.Selection, attributes);
			rtb.Selection.Select(selStart, selEnd);
		}

		/// <summary>
		/// Only a float parameter is handled; other types change nothing and do not even open a
		/// preview. The size is applied to WPF as a double and stored as a string in each run's NM
		/// FontSize.
		/// </summary>
		void FontSizeHandler(object sender, ExecutedRoutedEventArgs e)
		{
			object param = MineTro.Wpf.CommandTool.GetParameter(e);
			if (param is float)
			{
				OnPreviewOpen(e);

				float newSize = (float)param;
				foreach (var rtb in _selectedItems.Value)
				{
					using (rtb.DeclareChangeBlock())
					{
						rtb.Selection.ApplyPropertyValue(Inline.FontSizeProperty, (double)newSize);
						foreach (var run in rtb.GetTextSelectionRuns())
						{
							var nmAttributes = NMTextAttributes.GetNMAttributes(run);
							var nmAttributes2 = nmAttributes.Clone();
							// The old attributes are cloned once now and again when undo runs, so
							// the saved snapshot is never shared with a live run.
							UndoManager.Add(preUndoManager, () => run.Tag = nmAttributes2.Clone());
							nmAttributes.FontSize = XmlHelper.GetStringValue(newSize);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports the first box's selection size. A selection with mixed sizes does not give a
		/// double, so the as-cast yields null and no size is shown.
		/// </summary>
		void FontSize_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var rtb = _selectedItems.Value.FirstOrDefault();
			e.CanExecute = rtb != null && !rtb.DisableRichtextCommands && rtb.Topic != null;
			if (!e.CanExecute) return;

			double? param = rtb.Selection.GetPropertyValue(Inline.FontSizeProperty) as double?;
			MineTro.Wpf.CommandTool.SetValue(e, param.HasValue ? param : default(double?));
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
		}

		/// <summary>
		/// The parameter is either an NMColor, turned into one brush through the first box's map
		/// ColorSet, or the string "$Automatic" (any case), which resolves a colour per box. Any
		/// other parameter leaves the brush null. The preview is still opened, but every box is
		/// then skipped, including its save.
		/// </summary>
		void ColorHandler(object sender, ExecutedRoutedEventArgs e)
		{
			SolidColorBrush brush = null;
			NMColor color = MineTro.Wpf.CommandTool.GetParameter(e) as NMColor;
			if (color != null)
			{
				var colorSet = _selectedItems.Value.FirstOrDefault().TopicNode.Map.ColorSet;
				brush = new SolidColorBrush(color.GetColor(colorSet));
			}

			bool isAutomatic = false;
			string colorStr = MineTro.Wpf.CommandTool.GetParameter(e) as string;
			if (colorStr != null)
			{
				isAutomatic = "$Automatic".Equals(colorStr, StringComparison.OrdinalIgnoreCase);
			}

			OnPreviewOpen(e);

			bool previewing = MineTro.Wpf.CommandTool.GetIsPreviewing(e);
			foreach (var rtb in _selectedItems.Value)
			{
				using (rtb.DeclareChangeBlock())
				{
					if (isAutomatic)
					{
						// In automatic mode each box gets its own resolved brush. A box whose
						// resolver gives no SolidColorBrush is skipped.
						brush = rtb.AutomaticColorResolver.GetAutomaticColor() as SolidColorBrush;
					}

					if (brush == null) continue;

					rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, brush);
					var nmAttributes = NMTextAttributes.GetNMAttributes(rtb.Selection);
					// The foreground has already been applied by this point. When the selection
					// has no NM attributes, no NM colour is stored and no undo entry is recorded.
					if (nmAttributes != null)
					{
						var nmAttributes2 = nmAttributes.Clone();
						var runs = rtb.GetTextSelectionRuns().ToList();
						// The runs are listed right away so undo touches exactly these runs. Undo
						// writes a clone of the selection-level snapshot into every one of them.
						UndoManager.Add(preUndoManager, () => runs.ForEach(run => run.Tag = nmAttributes2.Clone()));
						if (isAutomatic)
							nmAttributes.FontColor = "$Automatic";
						else
							nmAttributes.FontColor = color.StringValue;
					}
				}

				// Outside a preview each box is saved at once; during a preview saving waits for
				// PreviewMode_Executed.
				if (!previewing)
					rtb.SaveToTopic();
			}
		}

		/// <summary>
		/// The undo source is set before the attribute checks, so it is provided even when no
		/// colour can be shown. A stored "$Automatic" is also wrapped in an NMColor.
		/// </summary>
		void SetTextColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var rtb = _selectedItems.Value.FirstOrDefault();
			e.CanExecute = rtb != null && !rtb.DisableRichtextCommands && rtb.Topic != null;
			if (!e.CanExecute) return;

			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
			NMTextAttributes nm = NMTextAttributes.GetNMAttributes(rtb.Selection);
			if (nm == null) return;
			if (string.IsNullOrEmpty(nm.FontColor)) return;
			MineTro.Wpf.CommandTool.SetValue(e, new NMColor(nm.FontColor));
		}

		/// <summary>
		/// Runs once per instance. The dictionary is both the list registered on the element and
		/// the lookup handlers use to detach their own binding. Bindings made without a CanExecute
		/// handler count as always executable in WPF, because they have an Executed handler.
		/// </summary>
		void AddCommandHandlers(UIElement e)
		{
			if (commandBindings != null) return;

			commandBindings = new Dictionary<RoutedCommand, CommandBinding>();
			commandBindings[EditingCommands.ToggleBold] = new CommandBinding(EditingCommands.ToggleBold, BoldHandler);
			commandBindings[EditingCommands.ToggleItalic] = new CommandBinding(EditingCommands.ToggleItalic, ItalicHandler);
			commandBindings[EditingCommands.ToggleUnderline] = new CommandBinding(EditingCommands.ToggleUnderline, UnderlineHandler, Underline_CanExecute);
			commandBindings[GuiCommands.ToggleStrikeThrough] = new CommandBinding(GuiCommands.ToggleStrikeThrough, StrikeThroughHandler, StrikeThrough_CanExecute);
			commandBindings[GuiCommands.SetUnderlineColor] = new CommandBinding(GuiCommands.SetUnderlineColor, UnderlineColorHandler, UnderlineColor_CanExecute);
			commandBindings[GuiCommands.SetStrikethroughColor] = new CommandBinding(GuiCommands.SetStrikethroughColor, StrikethroughColorHandler, StrikethroughColor_CanExecute);
			commandBindings[EditingCommands.AlignCenter] = new CommandBinding(EditingCommands.AlignCenter, CenterHandler);
			commandBindings[EditingCommands.AlignJustify] = new CommandBinding(EditingCommands.AlignJustify, JustifyHandler);
			commandBindings[EditingCommands.AlignLeft] = new CommandBinding(EditingCommands.AlignLeft, AlignLeftHandler);
			commandBindings[EditingCommands.AlignRight] = new CommandBinding(EditingCommands.AlignRight, AlignRightHandler);
			commandBindings[EditingCommands.DecreaseFontSize] = new CommandBinding(EditingCommands.DecreaseFontSize, DecreaseFontSizeHandler);
			commandBindings[EditingCommands.IncreaseFontSize] = new CommandBinding(EditingCommands.IncreaseFontSize, IncreaseFontSizeHandler);
			commandBindings[EditingCommands.DecreaseIndentation] = new CommandBinding(EditingCommands.DecreaseIndentation, DecreaseIndentationHandler);
			commandBindings[EditingCommands.IncreaseIndentation] = new CommandBinding(EditingCommands.IncreaseIndentation, IncreaseIndentationHandler);
			commandBindings[GuiCommands.SetTextBackground] = new CommandBinding(GuiCommands.SetTextBackground, BackgroundColorHandler, BackgroundColor_CanExecute);
			commandBindings[GuiCommands.AddHyperlink] = new CommandBinding(GuiCommands.AddHyperlink, AddHyperlinkHandler, AddHyperlink_CanExecute);
			commandBindings[NavigationCommands.GoToPage] = new CommandBinding(NavigationCommands.GoToPage, HyperlinkGotoPageHandler);

			foreach (var key in commandBindings.Keys)
			{
				e.CommandBindings.Add(commandBindings[key]);
			}
		}

		/// <summary>
		/// An empty caret selection forwards ToggleBold to the box and then copies the caret run's
		/// resulting weight into its NM Bold. A real selection is toggled here, and every touched
		/// run's NM Bold is synced. Bold changes add no entry to preUndoManager.
		/// </summary>
		void BoldHandler(object sender, ExecutedRoutedEventArgs e)
		{
			if (_selectedItems.Value.IsEmpty()) return;

			using (var undoGroup = UndoManager.BeginGroup(_selectedItems.Value.First().TopicNode))
			{
				foreach (var rtb in _selectedItems.Value)
				{
					if (rtb.Selection.IsEmpty)
					{
						// The binding is taken off the box for the direct Execute and added back
						// afterwards.
						var ccb = commandBindings[EditingCommands.ToggleBold];
						rtb.CommandBindings.Remove(ccb);
						EditingCommands.ToggleBold.Execute(null, rtb);
						rtb.CommandBindings.Add(ccb);
						// When the caret is not directly inside a Run, the NM attributes are left
						// as they are.
						var run = rtb.CaretPosition.Parent as Run;
						if (run != null)
						{
							var nmattributes = NMTextAttributes.GetNMAttributes(run);
							nmattributes.Bold = (run.FontWeight == FontWeights.Bold) ? "true" : "false";
						}
					}
					else
					{
						using (rtb.DeclareChangeBlock())
						{
							object obj = rtb.Selection.GetPropertyValue(Inline.FontWeightProperty);
							// A selection that is only partly bold reads as UnsetValue and counts
							// as not bold, so the whole selection becomes Bold. A fully bold
							// selection becomes Normal.
							bool isBold = obj == DependencyProperty.UnsetValue ? false : (FontWeight)obj == FontWeights.Bold;
							rtb.Selection.ApplyPropertyValue(Inline.FontWeightProperty, isBold ? FontWeights.Normal : FontWeights.Bold);

							foreach (var run in rtb.GetTextSelectionRuns())
							{
								var nmattributes = NMTextAttributes.GetNMAttributes(run);
								nmattributes.Bold = (run.FontWeight == FontWeights.Bold) ? "true" : "false";
							}
						}
						// Only a disabled box is written back to its topic here.
						if (rtb.IsEnabled == false) rtb.SaveToTopic();
					}
				}
			}
		}

		/// <summary>
		/// Same flow as BoldHandler, with FontStyle Italic and the NM Italic field.
		/// </summary>
		void ItalicHandler(object sender, ExecutedRoutedEventArgs e)
		{
			if (_selectedItems.Value.IsEmpty()) return;

			using (var undoGroup = UndoManager.BeginGroup(_selectedItems.Value.First().TopicNode))
			{
				foreach (var rtb in _selectedItems.Value)
				{
					if (rtb.Selection.IsEmpty)
					{
						var ccb = commandBindings[EditingCommands.ToggleItalic];
						rtb.CommandBindings.Remove(ccb);
						EditingCommands.ToggleItalic.Execute(null, rtb);
						rtb.CommandBindings.Add(ccb);
						var run = rtb.CaretPosition.Parent as Run;
						if (run != null)
						{
							var nmattributes = NMTextAttributes.GetNMAttributes(run);
							nmattributes.Italic = (run.FontStyle == FontStyles.Italic) ? "true" : "false";
						}
					}
					else
					{
						using (rtb.DeclareChangeBlock())
						{
							object obj = rtb.Selection.GetPropertyValue(Inline.FontStyleProperty);
							bool isItalic = obj == DependencyProperty.UnsetValue ? false : (FontStyle)obj == FontStyles.Italic;
							rtb.Selection.ApplyPropertyValue(Inline.FontStyleProperty, isItalic ? FontStyles.Normal : FontStyles.Italic);
							
							foreach (var run in rtb.GetTextSelectionRuns())
							{
								var nmattributes = NMTextAttributes.GetNMAttributes(run);
								nmattributes.Italic = (run.FontStyle == FontStyles.Italic) ? "true" : "false";
							}
						}
						if (rtb.IsEnabled == false) rtb.SaveToTopic();
					}
				}
			}
		}

		/// <summary>
		/// A string parameter is a target underline count applied to every box as a possibly
		/// previewed change. Without one, a caret-only selection forwards ToggleUnderline and a
		/// real selection cycles the count. Returning inside the using block still closes the undo
		/// group.
		/// </summary>
		void UnderlineHandler(object sender, ExecutedRoutedEventArgs e)
		{
			using (var undoGroup = UndoManager.BeginGroup(_selectedItems.Value.First().TopicNode))
			{

				object param = MineTro.Wpf.CommandTool.GetParameter(e);
				if (param is string)
				{
					OnPreviewOpen(e);

					// int.Parse throws FormatException for a string that is not a whole number.
					int underlineValue = int.Parse(param as string);
					foreach (var rtb in _selectedItems.Value)
					{
						UnderlineRTB(rtb, underlineValue);
					}
					return;
				}

				foreach (var rtb in _selectedItems.Value)
				{
					if (rtb.Selection.IsEmpty)
					{
						var ccb = commandBindings[EditingCommands.ToggleUnderline];
						rtb.CommandBindings.Remove(ccb);
						EditingCommands.ToggleUnderline.Execute(null, rtb);
						rtb.CommandBindings.Add(ccb);
						var run = rtb.CaretPosition.Parent as Run;
						if (run != null)
						{
							var nmattributes = NMTextAttributes.GetNMAttributes(run);
							int curUnderlineValue = NMRichTextConverter.GetUnderlineCount(run.TextDecorations);
							// A count of 1 maps to Single, 2 to Double, and any other count to
							// None.
							nmattributes.UnderlineStyle = curUnderlineValue == 1 ? UnderlineStyle.Single : curUnderlineValue == 2 ? UnderlineStyle.Double : UnderlineStyle.None;
						}
					}
					else
					{
						CycleRichTextUnderline(rtb);

						if (rtb.IsEnabled == false) rtb.SaveToTopic();
					}
				}
			}
		}

		/// <summary>
		/// IsChecked starts false. With a string parameter it is true only if every selected box's
		/// selection has exactly that underline count. A mixed selection is counted from an empty
		/// collection. Example: parameter "2" with one box double underlined and one single
		/// underlined gives unchecked.
		/// </summary>
		void Underline_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_selectedItems.Value.IsEmpty() && _selectedItems.Value.First().Topic != null;
			if (!e.CanExecute) return;

			MineTro.Wpf.CommandTool.SetIsChecked(e, false);
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);

			object param = MineTro.Wpf.CommandTool.GetParameter(e);
			if (param == null || param is string == false) return;
			int requestedUnderlineValue = int.Parse((string)param);

			bool isChecked = true;
			foreach (var rtb in _selectedItems.Value)
			{
				object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
				TextDecorationCollection decs = obj == DependencyProperty.UnsetValue ? new TextDecorationCollection() : (TextDecorationCollection)obj;
				int underlineValue = NMRichTextConverter.GetUnderlineCount(decs);
				if (underlineValue != requestedUnderlineValue)
				{
					isChecked = false;
					break;
				}
			}
			MineTro.Wpf.CommandTool.SetIsChecked(e, isChecked);
		}

		/// <summary>
		/// A caret-only selection is left alone. Uniform decorations are handled in one call. Mixed
		/// decorations are split by LockSelection and every piece gets the same target count.
		/// </summary>
		void UnderlineRTB(NMRichTextBox rtb, int setUnderlineTo)
		{
			if (rtb.Selection.IsEmpty) return;
			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);

			if (obj != DependencyProperty.UnsetValue)
			{
				CycleRichTextUnderline(rtb, setUnderlineTo);
				return;
			}

			foreach (var sel in LockSelection(rtb))
			{
				CycleRichTextUnderline(rtb, setUnderlineTo);
			}
		}

		/// <summary>
		/// Returns when the selection's decorations are mixed; splitting is the caller's job. Works
		/// on a clone because the collection read from the selection may be frozen. Every underline
		/// is removed while other decorations such as strikethrough are kept, and one new underline
		/// for the target style is added.
		/// </summary>
		void CycleRichTextUnderline(NMRichTextBox rtb, int setUnderlineTo)
		{
			//Is there an underline?
			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
			if (obj == DependencyProperty.UnsetValue) return;
			var decs = ((TextDecorationCollection)obj).Clone();
			// ToArray materialises the matches before any Remove, so the collection is not changed
			// while it is being enumerated.
			decs.Where(d => d.Location == TextDecorationLocation.Underline).ToArray().ForEach(d => decs.Remove(d));

			using (rtb.DeclareChangeBlock())
			{
				// The underline colour comes from the run at the selection start, so every run in
				// the selection gets that run's colour.
				var attributes = NMTextAttributes.GetNMAttributes(rtb.Selection.Start.Parent as Run);

				var att = new NMTextAttributes();
				att.UnderlineColor = attributes.UnderlineColor;
				att.UnderlineStyle = setUnderlineTo == 1 ? UnderlineStyle.Single : setUnderlineTo == 2 ? UnderlineStyle.Double : UnderlineStyle.None;
				NMRichTextConverter.AddUnderlineToDecos(decs, att, rtb.TopicNode.Map);
				rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decs);

				foreach (var run in rtb.GetTextSelectionRuns())
				{
					var nmattributes = NMTextAttributes.GetNMAttributes(run);
					var nmattributes2 = nmattributes.Clone();
					UndoManager.Add(preUndoManager, () => run.Tag = nmattributes2.Clone());
					nmattributes.UnderlineStyle = setUnderlineTo == 1 ? UnderlineStyle.Single : setUnderlineTo == 2 ? UnderlineStyle.Double : UnderlineStyle.None;
				}
			}

		}

		/// <summary>
		/// Cycles 0 to 1 to 2 to 0. For a mixed selection the first uniform piece picks the next
		/// count, or 1 if that piece is itself mixed, and every piece gets that same count, so the
		/// whole selection ends up uniform.
		/// </summary>
		void CycleRichTextUnderline(NMRichTextBox rtb)
		{
			if (rtb.Selection.IsEmpty) return;
			int setUnderlineCount = -1;
			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
			if (obj != DependencyProperty.UnsetValue)
			{
				setUnderlineCount = NMRichTextConverter.GetUnderlineCount((TextDecorationCollection)obj);
				// Pre-increment and then modulo: single (1) becomes 2, double (2) becomes 3 % 3 =
				// 0, which removes the underline.
				setUnderlineCount = ++setUnderlineCount % 3;
				CycleRichTextUnderline(rtb, setUnderlineCount);
				return;
			}

			foreach (var sel in LockSelection(rtb))
			{
				if (setUnderlineCount == -1)
				{
					obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
					if (obj != DependencyProperty.UnsetValue)
					{
						setUnderlineCount = NMRichTextConverter.GetUnderlineCount((TextDecorationCollection)obj);
						setUnderlineCount = ++setUnderlineCount % 3;
					}
					else setUnderlineCount = 1;
				}
				CycleRichTextUnderline(rtb, setUnderlineCount);
			}
		}

		/// <summary>
		/// Lazy iterator that moves rtb.Selection onto successive sub-ranges of the original
		/// selection and yields it, so callers act on rtb.Selection at each step. The pieces are:
		/// the leading text before the first Run start, each Run ending before the selection end,
		/// and finally the part of the Run that contains the end. The original selection is
		/// restored only after enumeration completes, so a caller that stops early leaves the
		/// selection on the last piece.
		/// </summary>
		IEnumerable<TextSelection> LockSelection(NMRichTextBox rtb)
		{
			var start = rtb.Selection.Start;
			var selEnd = rtb.Selection.End;
			bool needsRestore = false;
			Run restoreTo = null;
			var pointer = start;

			// All pieces are changed inside one change block, which stays open for as long as the
			// caller is enumerating.
			using (rtb.DeclareChangeBlock())
			{
				while (pointer.CompareTo(selEnd) < 0)
				{
					// Only element starts that open a Run count. Other elements, such as
					// paragraphs or hyperlinks, are stepped over, and their inner runs are met on
					// later steps.
					if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementStart)
					{
						var run = pointer.GetAdjacentElement(LogicalDirection.Forward) as Run;
						if (run != null)
						{
							if (!needsRestore)
							{
								needsRestore = true;
								// The leading piece exists only when the selection began inside
								// text before the first Run start met by the walk.
								if (start.CompareTo(pointer) < 0)
								{
									rtb.Selection.Select(start, pointer);
									yield return rtb.Selection;
								}
							}

							// Checked first because CompareTo throws for pointers from different
							// text containers.
							if (run.ElementEnd.IsInSameDocument(selEnd))
							{
								// A run ending exactly at or after the selection end is kept for
								// the final piece instead of being selected whole.
								if (run.ElementEnd.CompareTo(selEnd) < 0)
								{
									rtb.Selection.Select(run.ElementStart, run.ElementEnd);
									yield return rtb.Selection;
								}
								else restoreTo = run;
							}
						}
					}

					pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
				}

				if (restoreTo != null)
				{
					// The final piece starts at the run's first insertion position, so it begins
					// at its text and not before the element tag.
					var restart = restoreTo.ElementStart.GetInsertionPosition(LogicalDirection.Forward);
					rtb.Selection.Select(restart, selEnd);
					yield return rtb.Selection;
				}
				rtb.Selection.Select(start, selEnd);
			}
		}

		/// <summary>
		/// Mirrors UnderlineHandler but has no caret-only branch. CycleRichTextStrikethrough
		/// returns on an empty selection, so a caret alone changes nothing.
		/// </summary>
		void StrikeThroughHandler(object sender, ExecutedRoutedEventArgs e)
		{
			using (var undoGroup = UndoManager.BeginGroup(_selectedItems.Value.First().TopicNode))
			{

				object param = MineTro.Wpf.CommandTool.GetParameter(e);
				if (param is string)
				{
					OnPreviewOpen(e);

					int strikeValue = int.Parse((string)param);
					foreach (var rtb in this._selectedItems.Value)
					{
						SetStrikeThroughCount(rtb, strikeValue);
					}

					return;
				}

				this._selectedItems.Value.ForEach(rtb =>
				{
					CycleRichTextStrikethrough(rtb);
					if (!rtb.IsEnabled) rtb.SaveToTopic();
				});
			}
		}

		/// <summary>
		/// Same check as Underline_CanExecute, but it compares the requested count with each
		/// selection's strikethrough count.
		/// </summary>
		void StrikeThrough_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_selectedItems.Value.IsEmpty() && _selectedItems.Value.First().Topic != null;
			if (!e.CanExecute) return;

			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
			MineTro.Wpf.CommandTool.SetIsChecked(e, false);

			object param = MineTro.Wpf.CommandTool.GetParameter(e);
			if (param == null || param is string == false) return;
			int requestedUnderlineValue = int.Parse((string)param);

			bool isChecked = true;
			foreach (var rtb in _selectedItems.Value)
			{
				object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
				TextDecorationCollection decs = obj == DependencyProperty.UnsetValue ? new TextDecorationCollection() : (TextDecorationCollection)obj;
				int underlineValue = NMRichTextConverter.GetStrikethroughCount(decs);
				if (underlineValue != requestedUnderlineValue)
				{
					isChecked = false;
					break;
				}
			}
			MineTro.Wpf.CommandTool.SetIsChecked(e, isChecked);
		}

		/// <summary>
		/// Same splitting rule as UnderlineRTB, applied to strikethrough.
		/// </summary>
		void SetStrikeThroughCount(NMRichTextBox rtb, int setStrikeThroughTo)
		{
			if (rtb.Selection.IsEmpty) return;

			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);

			if (obj != DependencyProperty.UnsetValue)
			{
				CycleRichTextStrikethrough(rtb, setStrikeThroughTo);
				return;
			}

			foreach (var sel in LockSelection(rtb))
			{
				CycleRichTextStrikethrough(rtb, setStrikeThroughTo);
			}
		}

		/// <summary>
		/// Same as the underline version, except that only strikethrough decorations are removed
		/// and replaced, and the colour is the start run's StrikeThroughColor.
		/// </summary>
		void CycleRichTextStrikethrough(NMRichTextBox rtb, int setStrikeThroughTo)
		{
			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
			if (obj == DependencyProperty.UnsetValue) return;
			var decs = ((TextDecorationCollection)obj).Clone();
			// ToArray materialises the matches before any Remove; underline decorations are kept.
			decs.Where(d => d.Location == TextDecorationLocation.Strikethrough).ToArray().ForEach(d => decs.Remove(d));

			using (rtb.DeclareChangeBlock())
			{
				var attributes = NMTextAttributes.GetNMAttributes(rtb.Selection.Start.Parent as Run);

				var att = new NMTextAttributes();

				att.StrikeThroughColor = attributes.StrikeThroughColor;
				att.StrikethroughStyle = setStrikeThroughTo == 1 ? StrikethroughStyle.Single : setStrikeThroughTo == 2 ? StrikethroughStyle.Double : StrikethroughStyle.None;

				NMRichTextConverter.AddStrikeToDecos(decs, att, rtb.TopicNode.Map);
				rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decs);

				foreach (var run in rtb.GetTextSelectionRuns())
				{
					var nmattributes = NMTextAttributes.GetNMAttributes(run);
					var nmattributes2 = nmattributes.Clone();
					UndoManager.Add(preUndoManager, () => run.Tag = nmattributes2.Clone());
					nmattributes.StrikethroughStyle = setStrikeThroughTo == 1 ? StrikethroughStyle.Single : setStrikeThroughTo == 2 ? StrikethroughStyle.Double : StrikethroughStyle.None;
				}
			}
		}

		/// <summary>
		/// Cycles the strikethrough count 0 to 1 to 2 to 0, choosing a single count from the first
		/// piece of a mixed selection.
		/// </summary>
		void CycleRichTextStrikethrough(NMRichTextBox rtb)
		{
			if (rtb.Selection.IsEmpty) return;
			int setCount = -1;
			object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
			if (obj != DependencyProperty.UnsetValue)
			{
				setCount = NMRichTextConverter.GetStrikethroughCount((TextDecorationCollection)obj);
				// Example: no strikethrough (0) becomes 1, double (2) becomes 0.
				setCount = ++setCount % 3;
				CycleRichTextStrikethrough(rtb, setCount);
				return;
			}

			foreach (var sel in LockSelection(rtb))
			{
				if (setCount == -1)
				{
					obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);

					if (obj != DependencyProperty.UnsetValue)
					{
						setCount = NMRichTextConverter.GetStrikethroughCount((TextDecorationCollection)obj);
						setCount = ++setCount % 3;
					}
					else setCount = 1;
				}

				CycleRichTextStrikethrough(rtb, setCount);
			}
		}

		/// <summary>
		/// The preview is opened before the parameter is checked. Boxes with an empty selection or
		/// mixed decorations are skipped; mixed decorations are not a TextDecorationCollection, so
		/// the as-cast fails. The NM UnderlineColor is recorded even when no underline exists yet,
		/// and CycleRichTextUnderline later takes its colour from it.
		/// </summary>
		void UnderlineColorHandler(object sender, ExecutedRoutedEventArgs e)
		{
			OnPreviewOpen(e);
			NMColor selectedColor = MineTro.Wpf.CommandTool.GetParameter(e) as NMColor;
			if (selectedColor == null) return;
			_selectedItems.Value
				.Where(o => !o.Selection.IsEmpty)
				.ForEach(rtb =>
				{
					object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
					TextDecorationCollection decs = obj as TextDecorationCollection;
					if (decs == null) return;
					// Freezable Clone copies deeply, so replacing pens on these decorations leaves
					// the selection's collection untouched.
					decs = decs.Clone();

					foreach (TextDecoration decoration in decs)
					{
						if (decoration.Location == TextDecorationLocation.Underline)
						{
							// The new pen only sets a brush, so its thickness is Pen's default.
							var newPen = new Pen();
							newPen.Brush = new SolidColorBrush(selectedColor.GetColor(rtb.TopicNode.Map.ColorSet));
							decoration.Pen = newPen;
						}
					}

					using (rtb.DeclareChangeBlock())
					{
						rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decs);

						foreach (var run in rtb.GetTextSelectionRuns())
						{
							var nmattributes = NMTextAttributes.GetNMAttributes(run);
							var nmattributes2 = nmattributes.Clone();
							UndoManager.Add(preUndoManager, () => run.Tag = nmattributes2.Clone());
							nmattributes.UnderlineColor = selectedColor.StringValue;
						}
					}
				});
		}

		void UnderlineColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_selectedItems.Value.IsEmpty() && _selectedItems.Value.FirstOrDefault().Topic != null;
			if (!e.CanExecute) return;
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
		}

		/// <summary>
		/// Same as UnderlineColorHandler for strikethrough, except that the parameter is checked
		/// before the preview opens and boxes without a Topic are skipped.
		/// </summary>
		void StrikethroughColorHandler(object sender, ExecutedRoutedEventArgs e)
		{
			NMColor selectedColor = MineTro.Wpf.CommandTool.GetParameter(e) as NMColor;
			if (selectedColor == null) return;
			OnPreviewOpen(e);
			_selectedItems.Value.ForEach(rtb =>
			{
				if (rtb.Selection.IsEmpty) return;
				if (rtb.Topic == null) return;

				object obj = rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
				TextDecorationCollection decs = obj as TextDecorationCollection;
				if (decs == null) return;
				decs = decs.Clone();

				foreach (TextDecoration decoration in decs)
				{
					if (decoration.Location == TextDecorationLocation.Strikethrough)
					{
						var newPen = new Pen();
						newPen.Brush = new SolidColorBrush(selectedColor.GetColor(rtb.TopicNode.Map.ColorSet));
						decoration.Pen = newPen;
					}
				}

				using (rtb.DeclareChangeBlock())
				{
					rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decs);

					foreach (var run in rtb.GetTextSelectionRuns())
					{
						var nmattributes = NMTextAttributes.GetNMAttributes(run);
						var nmattributes2 = nmattributes.Clone();
						UndoManager.Add(preUndoManager, () => run.Tag = nmattributes2.Clone());
						nmattributes.StrikeThroughColor = selectedColor.StringValue;
					}
				}
			});
		}

		void StrikethroughColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_selectedItems.Value.IsEmpty() && _selectedItems.Value.FirstOrDefault().Topic != null;
			if (!e.CanExecute) return;
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
		}

		/// <summary>
		/// A disabled box is enabled only around the built-in command and disabled again
		/// afterwards. Alignment changes update no NM attributes and are not saved here.
		/// </summary>
		void CenterHandler(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var rtb in _selectedItems.Value)
			{
				bool lastEnabled = rtb.IsEnabled;
				if (!lastEnabled) rtb.IsEnabled = true;
				using (rtb.DeclareChangeBlock())
				{
					var oldCommand = commandBindings[EditingCommands.AlignCenter];
					rtb.CommandBindings.Remove(oldCommand);
					EditingCommands.AlignCenter.Execute(null, rtb);
					rtb.CommandBindings.Add(oldCommand);
				}

				if (!lastEnabled) rtb.IsEnabled = false;
			}
		}

		/// <summary>
		/// Same pattern as CenterHandler, using AlignJustify.
		/// </summary>
		void JustifyHandler(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var rtb in _selectedItems.Value)
			{
				bool lastEnabled = rtb.IsEnabled;
				if (!lastEnabled) rtb.IsEnabled = true;
				using (rtb.DeclareChangeBlock())
				{
					var oldCommand = commandBindings[EditingCommands.AlignJustify];
					rtb.CommandBindings.Remove(oldCommand);
					EditingCommands.AlignJustify.Execute(null, rtb);
					rtb.CommandBindings.Add(oldCommand);
				}

				if (!lastEnabled) rtb.IsEnabled = false;
			}
		}

		/// <summary>
		/// Same pattern as CenterHandler, using AlignLeft.
		/// </summary>
		void AlignLeftHandler(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var rtb in _selectedItems.Value)
			{
				bool lastEnabled = rtb.IsEnabled;
				if (!lastEnabled) rtb.IsEnabled = true;
				using (rtb.DeclareChangeBlock())
				{
					var oldCommand = commandBindings[EditingCommands.AlignLeft];
					rtb.CommandBindings.Remove(oldCommand);
					EditingCommands.AlignLeft.Execute(null, rtb);
					rtb.CommandBindings.Add(oldCommand);
				}

				if (!lastEnabled) rtb.IsEnabled = false;
			}
		}

		/// <summary>
		/// Same pattern as CenterHandler, using AlignRight.
		/// </summary>
		void AlignRightHandler(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var rtb in _selectedItems.Value)
			{
				bool lastEnabled = rtb.IsEnabled;
				if (!lastEnabled) rtb.IsEnabled = true;
				using (rtb.DeclareChangeBlock())
				{
					var oldCommand = commandBindings[EditingCommands.AlignRight];
					rtb.CommandBindings.Remove(oldCommand);
					EditingCommands.AlignRight.Execute(null, rtb);
					rtb.CommandBindings.Add(oldCommand);
				}

				if (!lastEnabled) rtb.IsEnabled = false;
			}
		}

		void DecreaseFontSizeHandler(object sender, ExecutedRoutedEventArgs e)
		{
			_selectedItems.Value.ForEach(DecreaseFontSize);
		}

		void IncreaseFontSizeHandler(object sender, ExecutedRoutedEventArgs e)
		{
			_selectedItems.Value.ForEach(IncreaseFontSize);
		}

		void DecreaseIndentationHandler(object sender, ExecutedRoutedEventArgs e)
		{
			_selectedItems.Value.ForEach(DecreaseIndentation);
		}

		void IncreaseIndentationHandler(object sender, ExecutedRoutedEventArgs e)
		{
			_selectedItems.Value.ForEach(IncreaseIndentation);
		}

		/// <summary>
		/// The built-in command changes the size. Each run's resulting WPF FontSize is then copied
		/// into its NM FontSize so the stored attributes follow the step. No undo entry is recorded
		/// and nothing is saved.
		/// </summary>
		void DecreaseFontSize(NMRichTextBox rtb)
		{
			bool lastEnabled = rtb.IsEnabled;
			if (!lastEnabled) rtb.IsEnabled = true;
			using (rtb.DeclareChangeBlock())
			{
				var oldCommand = commandBindings[EditingCommands.DecreaseFontSize];
				rtb.CommandBindings.Remove(oldCommand);
				EditingCommands.DecreaseFontSize.Execute(null, rtb);
				rtb.CommandBindings.Add(oldCommand);

				foreach (var run in rtb.GetTextSelectionRuns())
				{
					var nmattributes = NMTextAttributes.GetNMAttributes(run);
					nmattributes.FontSize = XmlHelper.GetStringValue(run.FontSize);
				}
			}

			if (!lastEnabled) rtb.IsEnabled = false;
		}

		/// <summary>
		/// Same as DecreaseFontSize, using the built-in IncreaseFontSize step.
		/// </summary>
		void IncreaseFontSize(NMRichTextBox rtb)
		{
			bool lastEnabled = rtb.IsEnabled;
			if (!lastEnabled) rtb.IsEnabled = true;
			using (rtb.DeclareChangeBlock())
			{
				var oldCommand = commandBindings[EditingCommands.IncreaseFontSize];
				rtb.CommandBindings.Remove(oldCommand);
				EditingCommands.IncreaseFontSize.Execute(null, rtb);
				rtb.CommandBindings.Add(oldCommand);

				foreach (var run in rtb.GetTextSelectionRuns())
				{
					var nmattributes = NMTextAttributes.GetNMAttributes(run);
					nmattributes.FontSize = XmlHelper.GetStringValue(run.FontSize);
				}
			}

			if (!lastEnabled) rtb.IsEnabled = false;
		}

		/// <summary>
		/// The box is not re-enabled here. A disabled box is saved afterwards, and no NM attributes
		/// are touched.
		/// </summary>
		void IncreaseIndentation(NMRichTextBox rtb)
		{
			using (rtb.DeclareChangeBlock())
			{
				var oldCommand = commandBindings[EditingCommands.IncreaseIndentation];
				rtb.CommandBindings.Remove(oldCommand);
				EditingCommands.IncreaseIndentation.Execute(null, rtb);
				rtb.CommandBindings.Add(oldCommand);
			}

			if (!rtb.IsEnabled) rtb.SaveToTopic();
		}

		/// <summary>
		/// Same as IncreaseIndentation, using DecreaseIndentation.
		/// </summary>
		void DecreaseIndentation(NMRichTextBox rtb)
		{
			using (rtb.DeclareChangeBlock())
			{
				var oldCommand = commandBindings[EditingCommands.DecreaseIndentation];
				rtb.CommandBindings.Remove(oldCommand);
				EditingCommands.DecreaseIndentation.Execute(null, rtb);
				rtb.CommandBindings.Add(oldCommand);
			}

			if (!rtb.IsEnabled) rtb.SaveToTopic();
		}

		/// <summary>
		/// One brush, resolved through the first box's map ColorSet, is used for every box. A run
		/// with no font colour of its own is marked "$Automatic" when the topic style's font colour
		/// is automatic. Every automatic run makes the automatic foreground be applied again to the
		/// whole selection after the background change.
		/// </summary>
		void BackgroundColorHandler(object sender, ExecutedRoutedEventArgs e)
		{
			NMColor param = MineTro.Wpf.CommandTool.GetParameter(e) as NMColor;
			if (param == null) return;

			OnPreviewOpen(e);
			var colorSet = _selectedItems.Value.FirstOrDefault().TopicNode.Map.ColorSet;
			var brush = new SolidColorBrush(param.GetColor(colorSet));
			_selectedItems.Value.ForEach(rtb =>
			{
				// Worked out per box from that box's topic style, not per run.
				var isAutomatic = rtb.TopicNode.View.TopicNodeStyle.TextStyle.FontColor.StringValue.Equals("$Automatic", StringComparison.OrdinalIgnoreCase);

				using (rtb.DeclareChangeBlock())
				{
					rtb.Selection.ApplyPropertyValue(Inline.BackgroundProperty, brush);
					foreach (var run in rtb.GetTextSelectionRuns())
					{
						var attributes = NMTextAttributes.GetNMAttributes(run);
						var attributes2 = attributes.Clone();
						UndoManager.Add(preUndoManager, () => run.Tag = attributes2.Clone());
						attributes.BackgroundColor = param.StringValue;
						if (string.IsNullOrEmpty(attributes.FontColor))
						{
							if (isAutomatic)
								attributes.FontColor = "$Automatic";
						}

						if (!string.IsNullOrEmpty(attributes.FontColor) && attributes.FontColor.Equals("$Automatic", StringComparison.OrdinalIgnoreCase))
						{
							var automaticBrush = rtb.AutomaticColorResolver.GetAutomaticColor();
							rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, automaticBrush);
						}
					}
				}
			});
		}

		/// <summary>
		/// The value is cleared first and set only when every non-empty selection reports the same
		/// BackgroundColor string. Example: "A" and "A" shows A, while "A" and "B" shows nothing. A
		/// null BackgroundColor leaves the candidate unset, so the next box's colour becomes the
		/// candidate. Null attributes stop the scan and keep any candidate found so far.
		/// </summary>
		void BackgroundColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var rtb = _selectedItems.Value.FirstOrDefault();
			e.CanExecute = rtb != null && !rtb.DisableRichtextCommands && rtb.Topic != null;
			if (!e.CanExecute) return;
			MineTro.Wpf.CommandTool.SetUndoSource(e, preUndoManager);
			MineTro.Wpf.CommandTool.SetValue(e, null);

			string selectedBgString = null;
			foreach (var rtb2 in _selectedItems.Value)
			{
				if (rtb2.Selection.IsEmpty) continue;
				var attribs = NMTextAttributes.GetNMAttributes(rtb2.Selection);
				if (attribs == null) break;

				if (selectedBgString == null) selectedBgString = attribs.BackgroundColor;
				else if (!selectedBgString.Equals(attribs.BackgroundColor))
				{
					selectedBgString = null;
					break;
				}
			}

			if (selectedBgString == null) return;

			NMColor nmBg = new NMColor(selectedBgString);
			MineTro.Wpf.CommandTool.SetValue(e, nmBg);
		}

		/// <summary>
		/// Needs exactly one selected box, and that box must be enabled.
		/// </summary>
		void AddHyperlink_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _selectedItems.Value.Count() == 1 && _selectedItems.Value.First().IsEnabled;
		}

		/// <summary>
		/// A disabled box ends the loop for all remaining boxes. A selection with only one end
		/// inside a hyperlink is skipped. A hyperlink found around the caret or selection is
		/// edited: an empty URL unwraps it and keeps its text. Otherwise a non-empty selection
		/// becomes a new link.
		/// </summary>
		void AddHyperlinkHandler(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var rtb in _selectedItems.Value)
			{
				if (!rtb.IsEnabled) return;

				bool isInHyperlink = IsInHyperlink(rtb);
				if (isInHyperlink) continue;

				//If it is already a hyperlink, we will edit the existing one
				NMHyperlink hyperlink = GetHyperlink(rtb);

				HyperlinkWindow hyperlinkForm = new HyperlinkWindow();
				// The dialog is owned by the main window and takes its icon. Its context is the
				// main window when that window implements IApplicationContext, and null otherwise.
				hyperlinkForm.Owner = Application.Current.MainWindow;
				hyperlinkForm.Icon = hyperlinkForm.Owner.Icon;
				hyperlinkForm.ApplicationContext = hyperlinkForm.Owner as IApplicationContext;

				if (hyperlink != null)
				{
					TextRange range = new TextRange(hyperlink.ElementStart, hyperlink.ElementEnd);
					hyperlinkForm.DisplayName = range.Text;
					hyperlinkForm.Url = NMRichTextConverter.GetNMAttributes(hyperlink).Hyperlink;
					bool? result = hyperlinkForm.ShowDialog();
					// Only a dialog result of true applies changes; false or null leaves the link
					// as it was.
					if (result.GetValueOrDefault() && result.HasValue)
					{
						var newAttributes = new NMTextAttributes();
						newAttributes.Hyperlink = hyperlinkForm.Url;
						var attributes2 = newAttributes;

						if (!string.IsNullOrEmpty(attributes2.Hyperlink))
						{
							NMRichTextConverter.GetNMAttributes(hyperlink).Hyperlink = attributes2.Hyperlink;
							hyperlink.Uri = attributes2.Hyperlink;
						}
						else
						{
							RemoveHyperlink(hyperlink);
						}
					}

					// Collapses the selection to its end so the edited link is no longer selected.
					if (!rtb.Selection.IsEmpty)
					{
						rtb.Selection.Select(rtb.Selection.End, rtb.Selection.End);
					}

					continue;
				}

				if (rtb.Selection.IsEmpty) continue;
				hyperlinkForm.DisplayName = rtb.Selection.Text;
				bool? result2 = hyperlinkForm.ShowDialog();
				if (!result2.GetValueOrDefault() || !result2.HasValue) continue;

				var newAttributes2 = new NMTextAttributes() { Hyperlink = hyperlinkForm.Url };
				var attributes = newAttributes2;

				TextPointer start = rtb.Selection.Start;
				TextPointer end = rtb.Selection.End;
				string selectedText = rtb.Selection.Text;
				// Only trailing spaces are trimmed. Example: "link  " has length 6 and trimmed
				// length 4, so the loop runs for i = 4 and 5 and moves the end back two insertion
				// positions. An all-space selection has length 0 and is linked as it stands.
				int length = selectedText.TrimEnd(' ').Length;
				if (length > 0)
				{
					for (int i = length; i < selectedText.Length; i++)
					{
						var prev = end.GetNextInsertionPosition(LogicalDirection.Backward);
						if (prev == null) break;
						end = prev;
					}
				}

				//Create the hyperlink, set the URL, then set the cursor to previous selection end			
				hyperlink = new NMHyperlink(start, end);
				// The caret goes to the end of the new link.
				rtb.Selection.Select(end, end);

				// Tag holds the NM attributes with the URL; HyperlinkGotoPageHandler reads it back
				// from there.
				hyperlink.Tag = attributes;
				hyperlink.Uri = attributes.Hyperlink;
			}
		}

		/// <summary>
		/// Unwraps a hyperlink while keeping its content. Each child is inserted before the
		/// hyperlink in order, so children [A, B] give A, H, then A, B, H, and the hyperlink is
		/// then removed. ToArray takes a snapshot because Inlines changes inside the loop.
		/// </summary>
		void RemoveHyperlink(NMHyperlink e)
		{
			var p = e.Inlines.ToArray();
			for (int x = 0; x < p.Length; x++)
			{
				var child = p[x];
				e.Inlines.Remove(child);
				e.SiblingInlines.InsertBefore(e, child);
			}

			e.SiblingInlines.Remove(e);
		}

		/// <summary>
		/// Uses the caret when nothing is selected, and searches only the top-level inlines of the
		/// start's paragraph. Returns the first NMHyperlink that lies inside the range or contains
		/// it. Example: a caret inside a link fails the first test but passes the containment
		/// checks.
		/// </summary>
		NMHyperlink GetHyperlink(NMRichTextBox e)
		{
			var start = e.Selection.IsEmpty ? e.CaretPosition : e.Selection.Start;
			var end = e.Selection.IsEmpty ? e.CaretPosition : e.Selection.End;

			var parent = start.Paragraph;
			if (parent == null) return null;
			var inlines = parent.Inlines.ToArray();

			for (int x = 0; x < inlines.Length; x++)
			{
				var inline = inlines[x];
				if (inline is NMHyperlink == false) continue;

				var nmhyp = inline as NMHyperlink;

				if (nmhyp.ElementStart.CompareTo(start) >= 0 && nmhyp.ElementEnd.CompareTo(end) <= 0) return nmhyp;
				if (start.CompareTo(nmhyp.ElementStart) < 0) continue;
				if (end.CompareTo(nmhyp.ElementEnd) > 0) continue;
				return nmhyp;
			}

			return null;
		}

		/// <summary>
		/// True only when exactly one end of the selection lies inside a Hyperlink of any kind.
		/// Both ends inside one link gives false, so AddHyperlinkHandler edits it. The first link
		/// holding either end decides, and only the top-level inlines of the start's paragraph are
		/// searched.
		/// </summary>
		bool IsInHyperlink(NMRichTextBox e)
		{
			if (e.Selection.IsEmpty) return false;
			var start = e.Selection.Start;
			var end = e.Selection.End;

			var parent = start.Paragraph;
			if (parent == null) return false;
			var inlines = parent.Inlines.ToArray();

			for (int x = 0; x < inlines.Length; x++)
			{
				var inline = inlines[x];
				var att = inline as Hyperlink;
				if (att == null) continue;

				bool s = start.CompareTo(att.ElementStart) >= 0 && start.CompareTo(att.ElementEnd) <= 0;
				bool e2 = end.CompareTo(att.ElementStart) >= 0 && end.CompareTo(att.ElementEnd) <= 0;

				if (s && e2) return false; //Fully in a hyperlink
				if (s || e2) return true; //At least part of selection is in a hyperlink
			}

			return false;
		}

		void HyperlinkGotoPageHandler(object sender, ExecutedRoutedEventArgs e)
		{
			// Runs only when Ctrl is the sole modifier held, so Ctrl+Shift does nothing.
			if (Keyboard.Modifiers != ModifierKeys.Control) return;
			var hps = e.Parameter as NMHyperlink;

			if (hps == null) return;
			var att = hps.Tag as NMTextAttributes;
			if (att == null) return;
			NMLink link = new NMLink();
			link.Url = att.Hyperlink;
			// The link is resolved against the sender's TopicNode, so the sender is read as an
			// NMRichTextBox.
			NMLinkHelper.NavigateToLink(link, (sender as NMRichTextBox).TopicNode, Application.Current.MainWindow as IApplicationContext);
		}
	}
}
