/*
 * Runs the map-level WPF commands for the maps selected in one document. The commands cover
 * background colour and image settings, display toggles, layout mode, graphic colouring, style
 * application, undo/redo and clipboard copies. SetupCommandBinding registers an execute and a
 * can-execute handler for each command on a UI element. Can-execute handlers set availability,
 * mostly from how many maps are selected or whether any has a background image, and pass a value
 * or checked state that sums up the selection through CommandTool. Execute handlers write the new
 * value to each selected map, usually inside one UndoManager group for the Document. Document and
 * SelectedMaps are the shared state, and every change to either makes WPF query the commands
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.GUI.ImportExports;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Utils.IO;
using MineTro.Wpf;
using Color=System.Drawing.Color;
using Geometry=MineTro.Utils.Geometry;
using Size=System.Drawing.Size;
using Style=MineTro.Data.Styles.Style;
using Theme=MineTro.Data.Styles.Theme;

namespace MineTro.GUI
{
	/// <summary>
	/// Holds the document and map selection that every command handler below reads, and raises
	/// PropertyChanged when either one is replaced.
	/// </summary>
	public class NMMapsDocUI :INotifyPropertyChanged
	{
		/// <summary>
		/// Starts as an empty array so handlers can read Count and enumerate without null checks;
		/// the setter keeps it non-null.
		/// </summary>
		private IList<NMMap> _selectedMaps = new NMMap[0];
		private NMMapsDoc _document;

		public NMMapsDocUI()
		{
		}

		public IList<NMMap> SelectedMaps
		{
			get { return _selectedMaps; }
			set
			{
				// Null becomes a new empty array, so assigning null raises SelectedMaps even when
				// the selection was already empty, because the new array is a different instance.
				if (value == null) value = new NMMap[0];
				// This compares references only, so assigning the same list instance again after
				// its contents changed raises no event.
				if (_selectedMaps == value) return;
				_selectedMaps = value;
				OnPropertyChanged("SelectedMaps");
			}
		}

		public NMMapsDoc Document
		{
			get { return _document; }
			set
			{
				if (_document == value) return;
				// Moves the Changed subscription so the previous document's undo manager stops
				// calling this object. A non-null document must have a non-null UndoManager,
				// because it is dereferenced here.
				if (_document != null) _document.UndoManager.Changed -= UndoManager_Changed;
				_document = value;
				if (_document != null) _document.UndoManager.Changed += UndoManager_Changed;
				// Clears the selection through its setter because the old maps belong to the
				// previous document; SelectedMaps therefore changes before Document is announced.
				SelectedMaps = null;
				OnPropertyChanged("Document");
			}
		}

		private void UndoManager_Changed(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Raises PropertyChanged for the given name, then makes WPF re-run every CanExecute
		/// handler so menus and buttons reflect the new document or selection.
		/// </summary>
		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
			CommandManager.InvalidateRequerySuggested();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Adds one CommandBinding per command; handlers that share a name are picked by the
		/// delegate type each constructor argument expects. A null element is ignored. Calling this
		/// twice on the same element adds every binding a second time. It also resets IsPreviewing
		/// to false.
		/// </summary>
		public void SetupCommandBinding(UIElement element)
		{
			if (element == null) return;
			IsPreviewing = false;
			element.CommandBindings.Add(new CommandBinding(CommandPreview.PreviewMode, command_PreviewMode, command_PreviewMode));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundColor, command_SetBackgroundColor_exec, command_SetBackgroundColor_can));
			// These background commands share command_Background as their can-execute handler, so
			// they only need a selection, not an existing image.
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.EmptyBackground, command_EmptyBackground_exec, command_Background));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.NoBackgroundColor, command_NoBackgroundColor, command_Background));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.NoBackgroundImage, command_NoBackgroundImage, command_Background));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImage, command_SetBackgroundImage, command_Background));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImageOpacity, command_SetBackgroundImageOpacity, command_SetBackgroundImageOpacity));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImageTilingMode, command_SetBackgroundImageTilingMode, command_SetBackgroundImageTilingMode));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImageOffsetX, command_SetBackgroundImageOffsetX, command_SetBackgroundImageOffsetX));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImageOffsetY, command_SetBackgroundImageOffsetY, command_SetBackgroundImageOffsetY));

			// The standard Undo and Redo commands are sent to the current Document's UndoManager.
			element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, command_Undo_exec, command_Undo_can));
			element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, command_Redo_exec, command_Redo_can));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ApplyStyle, command_ApplyStyle_exec, command_ApplyStyle_can));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ChangeLayoutMode, command_ChangeLayoutMode, command_ChangeLayoutMode));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.CopyAsPng, CopyAsPng, CopyAsPng));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.CopyAsRtf, CopyAsRtf, CopyAsRtf));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetBackgroundImageSize, cmdSetBackgroundImageSize, cmdSetBackgroundImageSize));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ResetBackgroundImageSize, cmdResetBackgroundImageSize, cmdResetBackgroundImageSize));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetRainbowColorAngle, cmdSetRainbowColorAngle, cmdSetRainbowColorAngle));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetRainbowSaturation, cmdSetRainbowSaturation, cmdSetRainbowSaturation));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetGraphicColoringMode, cmdSetGraphicColoringMode, cmdSetGraphicColoringMode));

			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleCheckBoxVisibility, cmd_ToggleCheckBoxVisibility, cmd_ToggleCheckBoxVisibility));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleAttachedGraphicsVisibility, cmd_ToggleAttachedGraphicsVisibility, cmd_ToggleAttachedGraphicsVisibility));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleLinkLinesVisibility, cmd_ToggleLinkLinesVisibility, cmd_ToggleLinkLinesVisibility));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleBoundaryVisibility, cmd_ToggleBoundaryVisibility, cmd_ToggleBoundaryVisibility));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleBranchNotesIndicatorVisibility, cmd_ToggleBranchNotesIndicatorVisibility, cmd_ToggleBranchNotesIndicatorVisibility));
            element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleOutlineNumbersVisibility, command_ToggleOutlineNumbersVisibility_exec, command_ToggleOutlineNumbersVisibility_can));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleAllocatedResourcesIndicatorVisibility, command_ToggleAllocatedResourcesIndicatorVisibility_exec, command_ToggleAllocatedResourcesIndicatorVisibility_can));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.TogglePriorityIndicatorVisibility, command_TogglePriorityIndicatorVisibility_exec, command_TogglePriorityIndicatorVisibility_can));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.TogglePercentageCompleteIndicatorVisibility, command_TogglePercentageCompleteIndicatorVisibility_exec, command_TogglePercentageCompleteIndicatorVisibility_can));
			element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ToggleScreenwritingTextIndicatorVisibility, command_ToggleScreenwritingTextIndicatorVisibility_exec, command_ToggleScreenwritingTextIndicatorVisibility_can));
            element.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.TogglePagesViewMode, command_TogglePagesViewMode_exec, command_TogglePagesViewMode_can));
		}

        /// <summary>
        /// Unlike the other toggles, this computes the checked state even when nothing is selected;
        /// it is checked only when both results from AreAllSameValue are true.
        /// </summary>
        private void command_TogglePagesViewMode_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedMaps.Count > 0;
            bool set_all;
            bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.PageViewMode, out set_all);
            CommandTool.SetIsChecked(e, set_all && all_same);
        }

        /// <summary>
        /// Each map flips its own PageViewMode, so a mixed selection stays mixed.
        /// </summary>
        private void command_TogglePagesViewMode_exec(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (NMMap map in SelectedMaps)
            {
                map.PageViewMode = !map.PageViewMode;
            }
        }

		/// <summary>
		/// Set from the PreviewMode command parameter and reset to false by SetupCommandBinding.
		/// </summary>
		public bool IsPreviewing { get; private set; }

		private void command_PreviewMode(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter must be a boxed bool; any other type, or null, makes the unboxing cast
			// throw.
			IsPreviewing = (bool)CommandTool.GetParameter(e);
		}

		/// <summary>
		/// Always executable; passes the element that raised the query back as the command value.
		/// </summary>
		private void command_PreviewMode(object sender, CanExecuteRoutedEventArgs e)
		{
			CommandTool.SetCanExecute(e, true);
			CommandTool.SetValue(e, e.Source as IInputElement);
		}

		/// <summary>
		/// Lazily yields the selected maps as objects, so each enumeration reads the current
		/// SelectedMaps.
		/// </summary>
		private IEnumerable<object> StyleTargets
		{
			get { foreach (NMMap map in SelectedMaps) yield return map; }
		}

		/// <summary>
		/// Applies an IApplyable parameter to every selected map inside one undo group, so one Undo
		/// reverts the whole application. When not previewing, it records the applied style, or
		/// each shape style of an applied theme, as last used. Any other parameter is ignored.
		/// </summary>
		private void command_ApplyStyle_exec(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is IApplyable)
			{
				IApplyable ap = param as IApplyable;
				// The using block closes the undo group even if ApplyStyle throws.
				using (UndoManager.BeginGroup(Document))
				{
					ap.ApplyStyle(StyleTargets);
					bool isPreviewing = CommandTool.GetIsPreviewing(e);
					if (!isPreviewing && ap is Style)
					{
						DataProvider.AddToLastUsedStyles((Style)ap);
					}
					else if (!isPreviewing && ap is Theme)
					{
						// Copies the contained styles into an array before reversing, so the
						// theme's own sequence is left as it was. For styles A, B, C, they are
						// added in the order C, B, A.
						Style[] z = new List<Style>(((Theme)ap).ContainedShapeStyles).ToArray();
						Array.Reverse(z);
						foreach (Style x in z)
						{
							DataProvider.AddToLastUsedStyles(x);
						}
					}
				}
			}
		}

		/// <summary>
		/// The parameter may come wrapped in a CommandCanExecuteParameter. In that case the
		/// Document is handed back through ReturnValue and the inner parameter is tested. With no
		/// IApplyable found, CanExecute keeps its default of false.
		/// </summary>
		private void command_ApplyStyle_can(object sender, CanExecuteRoutedEventArgs e)
		{
			object obj = CommandTool.GetParameter(e);
			IApplyable ap = obj as IApplyable;
			if (obj is CommandCanExecuteParameter)
			{
				CommandCanExecuteParameter prm = (CommandCanExecuteParameter)obj;
				prm.ReturnValue = Document;
				ap = prm.Parameter as IApplyable;
			}
			if (ap != null) e.CanExecute = ap.CanApply(StyleTargets);
		}

		/// <summary>
		/// Executable only when at least one map is selected.
		/// </summary>
		private void command_CanExecuteWhenMapSelected(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
		}

		/// <summary>
		/// Executable whenever a document is set, selected maps or not.
		/// </summary>
		private void command_CanExecuteWhenDocumentIsNotNull(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Document != null;
		}

		/// <summary>
		/// Default form of AllMapSame: object.Equals is turned into a comparison that returns 0 for
		/// equal and 1 otherwise.
		/// </summary>
		private bool AllMapSame<T>(out T setting, Converter<NMMap, T> get)
		{
			return AllMapSame(out setting, get, (t1, t2) => Equals(t1, t2) ? 0: 1);
		}

		
		/// <summary>
		/// The first map's value becomes setting; each later map is compared with it until one
		/// differs, and after that no more comparisons are made. For modes A, A, B the result is
		/// false, yet setting still holds A. An empty selection or a null get returns false with
		/// setting at default(T). With a null cmp, only the first map is read and any non-empty
		/// selection returns true.
		/// </summary>
		private bool AllMapSame<T>(out T setting, Converter<NMMap, T> get, Comparison<T> cmp)
		{
			setting = default(T);
			bool? same_setting = null;
			foreach (NMMap map in SelectedMaps)
			{
				if (same_setting == null && get != null)
				{
					same_setting = true;
					if (get!= null) setting = get(map);
				}
				else if (same_setting == true && cmp != null)
				{
					T map_setting = get(map);
					same_setting = cmp(setting, map_setting) == 0;
				}
			}
			return same_setting != null && (bool)same_setting;
		}

		/// <summary>
		/// Each map flips its own flag, so maps set true, false become false, true. The single undo
		/// group lets one Undo revert every selected map.
		/// </summary>
		private void cmd_ToggleCheckBoxVisibility(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowCheckboxes = !map.ShowCheckboxes;
				}
			}
		}

		/// <summary>
		/// Only with a selection does it also pass the Document as undo source and set the checked
		/// state, which is true only when both results from AreAllSameValue are true.
		/// </summary>
		private void cmd_ToggleCheckBoxVisibility(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowCheckboxes, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Works the same way as the checkbox toggle, flipping ShowAttachedGraphics on each
		/// selected map inside one undo group.
		/// </summary>
		private void cmd_ToggleAttachedGraphicsVisibility(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowAttachedGraphics = !map.ShowAttachedGraphics;
				}
			}
		}

		/// <summary>
		/// Checked only when both results from AreAllSameValue for ShowAttachedGraphics are true.
		/// </summary>
		private void cmd_ToggleAttachedGraphicsVisibility(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowAttachedGraphics, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Flips ShowLinkLines on each selected map inside one undo group.
		/// </summary>
		private void cmd_ToggleLinkLinesVisibility(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowLinkLines = !map.ShowLinkLines;
				}
			}
		}

		private void cmd_ToggleLinkLinesVisibility(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowLinkLines, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Flips ShowBoundaries on each selected map inside one undo group.
		/// </summary>
		private void cmd_ToggleBoundaryVisibility(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowBoundaries = !map.ShowBoundaries;
				}
			}
		}

		private void cmd_ToggleBoundaryVisibility(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowBoundaries, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Flips ShowBranchNotesIndicators on each selected map inside one undo group.
		/// </summary>
		private void cmd_ToggleBranchNotesIndicatorVisibility(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowBranchNotesIndicators = !map.ShowBranchNotesIndicators;
				}
			}
		}

		private void cmd_ToggleBranchNotesIndicatorVisibility(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowBranchNotesIndicators, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Flips DisplayingOutlineNumbers on each selected map inside one undo group.
		/// </summary>
		private void command_ToggleOutlineNumbersVisibility_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.DisplayingOutlineNumbers = !map.DisplayingOutlineNumbers;
				}
			}
		}

		private void command_ToggleOutlineNumbersVisibility_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.DisplayingOutlineNumbers, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		/// <summary>
		/// Flips ShowResourcesAllocated on each selected map inside one undo group.
		/// </summary>
		private void command_ToggleAllocatedResourcesIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowResourcesAllocated = !map.ShowResourcesAllocated;
				}
			}
		}

		private void command_ToggleAllocatedResourcesIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowResourcesAllocated, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}


		/// <summary>
		/// Checked only when both results from AreAllSameValue for ShowPriorities are true.
		/// </summary>
		private void command_TogglePriorityIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowPriorities, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		private void command_TogglePriorityIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowPriorities = !map.ShowPriorities;
				}
			}
		}



		/// <summary>
		/// Checked only when both results from AreAllSameValue for ShowPercentageComplete are true.
		/// </summary>
		private void command_TogglePercentageCompleteIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowPercentageComplete, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}

		private void command_TogglePercentageCompleteIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowPercentageComplete = !map.ShowPercentageComplete;
				}
			}
		}



		/// <summary>
		/// Flips ShowScreenwritingTextIndicators on each selected map inside one undo group.
		/// </summary>
		private void command_ToggleScreenwritingTextIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.ShowScreenwritingTextIndicators = !map.ShowScreenwritingTextIndicators;
				}
			}
		}

		private void command_ToggleScreenwritingTextIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				bool set_all;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.ShowScreenwritingTextIndicators, out set_all);
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetIsChecked(e, set_all && all_same);
			}
		}


		/// <summary>
		/// A string parameter is parsed as a LayoutAssistanceMode member name, and Enum.Parse
		/// throws on a name that matches no member. With no string, each map moves on from its own
		/// current mode through EnumHelper.NextValue, so maps that differed still differ
		/// afterwards.
		/// </summary>
		private void command_ChangeLayoutMode(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is string)
			{
				LayoutAssistanceMode lam = (LayoutAssistanceMode) Enum.Parse(typeof (LayoutAssistanceMode), (string) param);
				foreach (NMMap map in SelectedMaps)
				{
					map.LayoutAssistanceMode = lam;
				}
			}
			else
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.LayoutAssistanceMode = EnumHelper<LayoutAssistanceMode>.NextValue(map.LayoutAssistanceMode);
				}
			}
		}

		/// <summary>
		/// The value, undo source and checked state are set only when every selected map shares one
		/// mode. It is checked when the parameter names that shared mode; for example, all maps on
		/// a mode and a parameter with the same name gives a checked item.
		/// </summary>
		private void command_ChangeLayoutMode(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				LayoutAssistanceMode lam;
				if (AllMapSame<LayoutAssistanceMode>(out lam, map => map.LayoutAssistanceMode))
				{
					CommandTool.SetValue(e, lam.ToString());
					CommandTool.SetUndoSource(e, Document);
					object param = CommandTool.GetParameter(e);
					if (param is string)
					{
						LayoutAssistanceMode th = (LayoutAssistanceMode) Enum.Parse(typeof (LayoutAssistanceMode), (string) param);
						CommandTool.SetIsChecked(e, th == lam);
					}
				}
			}
		}

		/// <summary>
		/// Only a WPF Color parameter is accepted. It is converted to a System.Drawing.Color and
		/// set on every selected map in one undo group; any other parameter type does nothing.
		/// </summary>
		internal void command_SetBackgroundColor_exec(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (!(param is System.Windows.Media.Color)) return;
			Color col = MineTro.Utils.Drawing.ColorHelper.ToColor((System.Windows.Media.Color) param);
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.BackgroundSettings.Color = col;
				}
			}
		}

		/// <summary>
		/// When the parameter is a CommandCanExecuteParameter, returns the selection's shared
		/// colour as a WPF colour. It falls back to white when the maps differ or the shared colour
		/// is Color.Empty, which the other background commands use for no colour.
		/// </summary>
		internal void command_SetBackgroundColor_can(object sender, CanExecuteRoutedEventArgs e)
		{
			CommandCanExecuteParameter p = e.Parameter as CommandCanExecuteParameter;
			if (p != null)
			{
				Color setting;
				bool all_same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, map => map.BackgroundSettings.Color, out setting);
				if (setting.IsEmpty || !all_same) setting = Color.White;
				p.ReturnValue = MineTro.Utils.Drawing.ColorHelper.ToColor(setting);
			}
			e.CanExecute = SelectedMaps.Count > 0;
		}

		/// <summary>
		/// Guards against a missing document or undo manager; the execute handler below relies on
		/// this check having passed.
		/// </summary>
		private void command_Undo_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Document != null && Document.UndoManager != null && Document.UndoManager.CanUndo;
		}


		private void command_Undo_exec(object sender, ExecutedRoutedEventArgs e)
		{
			Document.UndoManager.Undo();
		}

		private void command_Redo_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Document != null && Document.UndoManager != null && Document.UndoManager.CanRedo;
		}


		private void command_Redo_exec(object sender, ExecutedRoutedEventArgs e)
		{
			Document.UndoManager.Redo();
		}

		/// <summary>
		/// Like AllMapSame, but maps without a background image are skipped. hasImage becomes true
		/// if any selected map has an image. For three maps where only the first and third have
		/// images, only those two are compared.
		/// </summary>
		private bool AllSameImageBackgroundSettings<T>(out bool hasImage, out T setting, Converter<NMBackgroundSettings, T> get, Comparison<T> cmp)
		{
			setting = default(T);
			hasImage = false;
			bool? same_setting = null;
			foreach (NMMap map in SelectedMaps)
			{
				if (map.BackgroundSettings.Image != null)
				{
					hasImage = true;
					if (same_setting == null && get != null)
					{
						same_setting = true;
						if (get!= null) setting = get(map.BackgroundSettings);
					}
					else if (same_setting == true && cmp != null)
					{
						T map_setting = get(map.BackgroundSettings);
						same_setting = cmp(setting, map_setting) == 0;
					}
				}
			}
			return same_setting != null && (bool)same_setting;
		}

		/// <summary>
		/// Only a SizeF parameter is applied; maps without a background image keep their settings.
		/// </summary>
		private void cmdSetBackgroundImageSize(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is SizeF)
			{
                foreach (NMMap map in SelectedMaps)
				{
					if (map.BackgroundSettings.Image != null)
						map.BackgroundSettings.ImageSize = (SizeF)param;
				}
			}
		}

		private void cmdSetBackgroundImageSize(object sender, CanExecuteRoutedEventArgs e)
		{
			bool hasImage;
			SizeF setting;
			// Sizes within 1.0 of each other, as judged by Geometry.IsAlmostEquals, count as the
			// same; a mixed selection shows 1000 by 1000.
			bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageSize, (s0, s1) => Geometry.IsAlmostEquals(s0, s1, 1.0f) ? 0 : 1);
			e.CanExecute = hasImage;
			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetValue(e, same ? setting : new SizeF(1000, 1000));
			}
		}

		/// <summary>
		/// Sets each image-bearing map's ImageSize back to the point size that
		/// ImageUtil.GetPointSize reports for its image.
		/// </summary>
		private void cmdResetBackgroundImageSize(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (NMMap map in SelectedMaps)
			{
				if (map.BackgroundSettings.Image != null)
					map.BackgroundSettings.ImageSize = MineTro.Data.Utils.ImageUtil.GetPointSize(map.BackgroundSettings.Image);
			}
		}

		private void cmdResetBackgroundImageSize(object sender, CanExecuteRoutedEventArgs e)
		{
			bool hasImage;
			SizeF setting;
			bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageSize, (s0, s1) => Geometry.IsAlmostEquals(s0, s1, 1.0f) ? 0 : 1);
			e.CanExecute = hasImage;
			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Document);
				CommandTool.SetValue(e, same ? setting : new SizeF(1000, 1000));
			}
		}

		private void command_Background(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			CommandTool.SetUndoSource(e, Document);
		}

		/// <summary>
		/// Clears both the colour, using Color.Empty, and the image on every selected map in one
		/// undo group.
		/// </summary>
		private void command_EmptyBackground_exec(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.BackgroundSettings.Color = Color.Empty;
					map.BackgroundSettings.Image = null;
				}
			}
		}

		/// <summary>
		/// The parameter may be an Image, or a string passed to ImageUtil.GetImage. If no image
		/// results, nothing changes. Every selected map is given the same Image instance.
		/// </summary>
		private void command_SetBackgroundImage(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			System.Drawing.Image image = param as System.Drawing.Image;
			if (param is string) image = MineTro.Data.Utils.ImageUtil.GetImage(param as string);
			if (image == null) return;
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.BackgroundSettings.Image = image;
				}
			}
		}

		private void command_SetBackgroundImageOpacity(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter is a percentage, so 50 becomes an opacity of 0.5; maps without an
			// image are skipped.
			float opaq = NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e)) / 100f;
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					if (map.BackgroundSettings.Image != null)
						map.BackgroundSettings.ImageOpacity = opaq;
				}
			}
		}

		private void command_SetBackgroundImageOpacity(object sender, CanExecuteRoutedEventArgs e)
		{
			NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e));
			bool hasImage;
			float setting;
			// Reads opacity back as a percentage, and values less than one point apart count as
			// equal. For example, 0.5 and 0.505 give 50 and 50.5, so the control shows 50. A mixed
			// selection shows 100.
			bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageOpacity * 100, (f0, f1) => Math.Abs(f0 - f1) < 1 ? 0 : 1);
			e.CanExecute = hasImage;
			CommandTool.SetValue(e, same ? setting : 100f);
			CommandTool.SetUndoSource(e, Document);
		}

		private void command_SetBackgroundImageTilingMode(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter must be a string naming an ImageTileMode member; Enum.Parse throws on
			// null or on an unknown name.
			ImageTileMode mode = (ImageTileMode) Enum.Parse(typeof (ImageTileMode), CommandTool.GetParameter(e) as string);
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					if (map.BackgroundSettings.Image != null)
						map.BackgroundSettings.ImageTileMode = mode;
				}
			}
		}

		private void command_SetBackgroundImageTilingMode(object sender, CanExecuteRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is string)
			{
				ImageTileMode mode = (ImageTileMode) Enum.Parse(typeof (ImageTileMode), param as string);
				bool hasImage;
				ImageTileMode setting;
				// Subtracting two enum values gives their underlying integer difference, which is
				// zero only when the modes are equal.
				bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageTileMode, (t0, t1) => t0 - t1);
				e.CanExecute = hasImage;
				// The value is passed as the member name, falling back to the default member's
				// name when the image-bearing maps differ.
				CommandTool.SetValue(e, (same ? setting : default(ImageTileMode)).ToString());
				CommandTool.SetIsChecked(e, same && setting == mode);
				CommandTool.SetUndoSource(e, Document);
			}
		}

		private void command_SetBackgroundImageOffsetX(object sender, ExecutedRoutedEventArgs e)
		{
			// A new PointF is built because ImageOffset returns a struct copy, and assigning only
			// its X would not compile. Y is kept from each map's current offset.
			float val = NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e));
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					if (map.BackgroundSettings.Image != null)
						map.BackgroundSettings.ImageOffset = new PointF(val, map.BackgroundSettings.ImageOffset.Y);
				}
			}
		}

		private void command_SetBackgroundImageOffsetX(object sender, CanExecuteRoutedEventArgs e)
		{
			NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e));
			bool hasImage;
			float setting;
			// Offsets less than one unit apart count as the same; a mixed selection shows 0.
			bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageOffset.X, (f0, f1) => Math.Abs(f0 - f1) < 1 ? 0 : 1);
			e.CanExecute = hasImage;
			CommandTool.SetValue(e, (same ? setting : 0));
			CommandTool.SetUndoSource(e, Document);
		}

		private void command_SetBackgroundImageOffsetY(object sender, ExecutedRoutedEventArgs e)
		{
			// Mirrors the X handler: X is kept and only Y takes the parameter value.
			float val = NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e));
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					if (map.BackgroundSettings.Image != null)
						map.BackgroundSettings.ImageOffset = new PointF(map.BackgroundSettings.ImageOffset.X, val);
				}
			}
		}

		private void command_SetBackgroundImageOffsetY(object sender, CanExecuteRoutedEventArgs e)
		{
			NumericConverter.ConvertTo<float>(CommandTool.GetParameter(e));
			bool hasImage;
			float setting;
			bool same = AllSameImageBackgroundSettings(out hasImage, out setting, bs => bs.ImageOffset.Y, (f0, f1) => Math.Abs(f0 - f1) < 1 ? 0 : 1);
			e.CanExecute = hasImage;
			CommandTool.SetValue(e, same ? setting : 0);
			CommandTool.SetUndoSource(e, Document);
		}

		/// <summary>
		/// Clears only the colour; any background image stays.
		/// </summary>
		private void command_NoBackgroundColor(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.BackgroundSettings.Color = Color.Empty;
				}
			}
		}

		/// <summary>
		/// Removes only the image; the background colour stays.
		/// </summary>
		private void command_NoBackgroundImage(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.BackgroundSettings.Image = null;
				}
			}
		}

		/// <summary>
		/// Copying as an image needs exactly one selected map.
		/// </summary>
		private void CopyAsPng(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count == 1;
		}

		private void CopyAsPng(object sender, ExecutedRoutedEventArgs e)
		{
			// Renders the single selected map with Map2Image.ToBitmap and places it on the
			// clipboard in the Bitmap format.
			NMMap m = SelectedMaps.Count == 1 ? SelectedMaps[0] : null;
			if (m != null)
			{
				System.Windows.Clipboard.SetData(System.Windows.DataFormats.Bitmap, Map2Image.ToBitmap(m));
			}
		}

		/// <summary>
		/// Unlike most commands, this works on the whole Document rather than the selection, and is
		/// enabled whenever the document has at least one map.
		/// </summary>
		private void CopyAsRtf(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Document != null && Document.Maps.Count > 0;
		}

		private void CopyAsRtf(object sender, ExecutedRoutedEventArgs e)
		{
			if (Document != null)
			{
				string rtf;
				// The combined TX_INCL flags choose which text kinds RtfExports.ToRtf includes;
				// the result goes on the clipboard in the RTF format.
				rtf = RtfExports.ToRtf(Document, MineTro.Data.TX_INCL.BR_TEXT | MineTro.Data.TX_INCL.LONG_TEXT | MineTro.Data.TX_INCL.ATTACHED_GR_TEXT | MineTro.Data.TX_INCL.SW_SCRIPT);
				System.Windows.Clipboard.SetData(System.Windows.DataFormats.Rtf, rtf);
			}
		}

		/// <summary>
		/// The parameter is in degrees and stored in radians, so 90 becomes about 1.5708. Only maps
		/// already in Rainbow colouring mode are changed; the IConvertible check filters out other
		/// parameter types.
		/// </summary>
		private void cmdSetRainbowColorAngle(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is IConvertible && SelectedMaps.Count > 0)
			{
                float angle = (float)Geometry.ToRadians(NumericConverter.ConvertTo<double>(param));
				using (UndoManager.BeginGroup(Document))
				{
					foreach (NMMap map in SelectedMaps)
					{
						if (map.GraphicColoringMode == GraphicColoringMode.Rainbow)
						{
							map.RainbowAngle = angle;
						}
					}
				}
			}
		}

		/// <summary>
		/// Executable only when the setMode output of AreAllSameValue is true. The shown value is
		/// converted back to degrees, with angles within 0.01 radians counting as equal, and it
		/// falls back to 0 when they differ.
		/// </summary>
		private void cmdSetRainbowColorAngle(object sender, CanExecuteRoutedEventArgs e)
		{
            float setting;
            bool setMode;
			bool same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps, 
				map => map.GraphicColoringMode == GraphicColoringMode.Rainbow, 
                out setMode,
				map => map.RainbowAngle,
                (f1, f2) => Geometry.IsAlmostEquals(f1, f2, 0.01f) ? 0 : 1,
                out setting);
			e.CanExecute = setMode;
			if (e.CanExecute)
			{
                CommandTool.SetValue(e, same ? Geometry.ToDegres(setting) : 0);
				CommandTool.SetUndoSource(e, Document);
			}
		}



		private void cmdSetRainbowSaturation(object sender, ExecutedRoutedEventArgs e)
		{
			object param = CommandTool.GetParameter(e);
			if (param is IConvertible && SelectedMaps.Count > 0)
			{
				// The parameter is a percentage, so 75 becomes a saturation of 0.75; only Rainbow
				// maps are changed.
				float rainbow = NumericConverter.ConvertTo<float>(param) / 100f;
				using (UndoManager.BeginGroup(Document))
				{
					foreach (NMMap map in SelectedMaps)
					{
						if (map.GraphicColoringMode == GraphicColoringMode.Rainbow)
						{
							map.RainbowSaturation = rainbow;
						}
					}
				}
			}
		}

		private void cmdSetRainbowSaturation(object sender, CanExecuteRoutedEventArgs e)
		{
			float setting;
			bool setMode;
			bool same = CollectionHelper<NMMap>.AreAllSameValue(SelectedMaps,
				map => map.GraphicColoringMode == GraphicColoringMode.Rainbow,
				out setMode,
				map => map.RainbowSaturation,
				(f1, f2) => Geometry.IsAlmostEquals(f1, f2, 0.01f) ? 0 : 1,
				out setting);
			e.CanExecute = setMode;
			if (e.CanExecute)
			{
				// Shows the shared saturation as a percentage again, or 0 when the rainbow maps
				// differ.
				CommandTool.SetValue(e, same ? setting * 100f : 0);
				CommandTool.SetUndoSource(e, Document);
			}
		}

		/// <summary>
		/// Starts from the selection's shared mode, or Fixed when the maps differ. A
		/// GraphicColoringMode parameter replaces that mode directly; otherwise it moves to the
		/// next member of the two-value set through EnumHelper. Every selected map then gets this
		/// one result, so a mixed selection becomes uniform, unlike the per-map toggles.
		/// </summary>
		private void cmdSetGraphicColoringMode(object sender, ExecutedRoutedEventArgs e)
		{
			GraphicColoringMode setting;
			bool same = AllMapSame(out setting, map => map.GraphicColoringMode);
			if (!same) setting = GraphicColoringMode.Fixed;
			object param = CommandTool.GetParameter(e);
			if (param is GraphicColoringMode)
			{
				setting = (GraphicColoringMode)param;
			}
			else
			{
				setting = EnumHelper<GraphicColoringMode>.NextValueInSet(setting, new GraphicColoringMode[] { GraphicColoringMode.Fixed, GraphicColoringMode.Rainbow });
			}
			using (UndoManager.BeginGroup(Document))
			{
				foreach (NMMap map in SelectedMaps)
				{
					map.GraphicColoringMode = setting;
				}
			}
		}

		/// <summary>
		/// The value is the shared mode, or null when the maps differ. It is checked only when the
		/// parameter equals that shared mode, which with object.Equals requires the parameter to be
		/// a GraphicColoringMode.
		/// </summary>
		private void cmdSetGraphicColoringMode(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedMaps.Count > 0;
			if (e.CanExecute)
			{
				GraphicColoringMode setting;
				bool same = AllMapSame(out setting, map => map.GraphicColoringMode);
				CommandTool.SetValue(e, same ? (object)setting : null);
				CommandTool.SetIsChecked(e, same && Equals(setting, CommandTool.GetParameter(e)));
			}
		}
		
		
	}
}
