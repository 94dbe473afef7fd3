/*
 * Registers command bindings on a UI element that apply formatting, alignment, hyperlink and
 * undo/redo commands to the selected edit targets, re-reading the selection provider on each call.
 * A target with an open RichTextBox is changed through that box's selection, and the
 * NMTextAttributes of each affected Run are updated to match. A target without one gets a copy of
 * its NMText XML edited and written back. Many run-level edits push restoring actions onto a
 * lazily created local UndoManager, which CanExecute handlers publish as the undo source. Preview
 * executions open an undo group and attach a one-shot PreviewMode binding that later commits or
 * reverts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Documents;
using System.Windows.Controls;
using MineTro.Gui.Controls;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Wpf;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Xml.XPath;
using MineTro.Extensibility;
using NMHyperlink = MineTro.Gui.Controls.NMHyperlink;

namespace MineTro.Gui.View.NodeParts
{
    /// <summary>
    /// Created by AddCommandBindings. The element holds the registered bindings, and their
    /// delegates keep the instance and its state alive for as long as the element holds them: the
    /// selection provider, preview flag, undo group and local undo manager.
    /// </summary>
    public class RichTextEditBoxCommandBinding
    {
        /// <summary>
        /// Read through Value on every handler call, so each command acts on the selection current
        /// at that moment. Several handlers enumerate it more than once within one call.
        /// </summary>
        IValueProvider<IEnumerable<INMTextFormatEditTarget>> selectedItems;
        /// <summary>
        /// Built once by AddInnerCommands. Handlers look up their own binding here so they can take
        /// it off a RichTextBox, run the built-in editing command on that box, and put it back.
        /// </summary>
        Dictionary<RoutedCommand, CommandBinding> bindings;
        /// <summary>
        /// PreviewMode binding. PrepareForPreview attaches it whenever it gets past its early
        /// return, whether or not the call is a preview, and PreviewModeCommandBinding_Executed
        /// detaches it each time it runs.
        /// </summary>
        CommandBinding previewCommandBinding;
        /// <summary>
        /// Backing field of LocalUndoManager; null until first use.
        /// </summary>
        UndoManager manager;
        /// <summary>
        /// Undo group opened on the first target's TopicNode when a preview starts. The null check
        /// keeps it across further preview calls. PreviewModeCommandBinding_Executed disposes, ends
        /// or drops it once preview mode ends.
        /// </summary>
        UndoManagerGroup grp;

        /// <summary>
        /// Element the bindings were added to; the preview binding is added to and removed from its
        /// CommandBindings.
        /// </summary>
        UIElement target;
        /// <summary>
        /// Set by PrepareForPreview: false after a preview call and true after a normal call. The
        /// preview handler reads it to choose between committing and reverting.
        /// </summary>
        private bool isPreviewing;

        /// <summary>
        /// Entry point. A new instance per call gives each element its own binding dictionary,
        /// preview state and undo manager. The preview binding is built here but not attached until
        /// a command calls PrepareForPreview.
        /// </summary>
        public static void AddCommandBindings(UIElement target, IValueProvider<IEnumerable<INMTextFormatEditTarget>> selectedItems)
        {
            RichTextEditBoxCommandBinding instance = new RichTextEditBoxCommandBinding { selectedItems = selectedItems, TargetElement = target };
            instance.previewCommandBinding = new CommandBinding(CommandPreview.PreviewMode, instance.PreviewModeCommandBinding_Executed);
            instance.AddCommands(target);
        }

        /// <summary>
        /// The five bindings added here have CanExecute handlers that compute enabled state, values
        /// and undo sources from the selection. The remaining commands are registered by
        /// AddInnerCommands.
        /// </summary>
        private void AddCommands(UIElement e)
        {
            e.CommandBindings.Add(new CommandBinding(GuiCommands.FontFamily,
                                    FontFamilyCommandBinding_Executed,
                                    FontFamilyCommandBinding_CanExecute));

            e.CommandBindings.Add(new CommandBinding(GuiCommands.FontSize,
                                    FontSizeCommandBinding_Executed,
                                    FontSizeCommandBinding_CanExecute));
            e.CommandBindings.Add(new CommandBinding(GuiCommands.SetTextColor,
                                    SetTextColor_Executed,
                                    SetTextColor_CanExecute));

            e.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
                                    Undo_Executed,
                                    Undo_CanExecute));
            e.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
                                    Redo_Executed,
                                    Redo_CanExecute));
            
            AddInnerCommands(e);
        }

        /// <summary>
        /// The null check makes this run once per instance: a second call adds nothing, even for
        /// another element. Several bindings built here have no CanExecute handler of their own.
        /// </summary>
        private void AddInnerCommands(UIElement e)
        {
            if (bindings == null)
            {
                bindings = new Dictionary<RoutedCommand, CommandBinding>();

                bindings[EditingCommands.ToggleBold] = new CommandBinding(EditingCommands.ToggleBold, ToggleBold_Executed);
                bindings[EditingCommands.ToggleItalic] = new CommandBinding(EditingCommands.ToggleItalic, ToggleItalic_Executed);
                bindings[EditingCommands.ToggleUnderline] = new CommandBinding(EditingCommands.ToggleUnderline, ToggleUnderline_Executed, ToggleUnderline_CanExecute);
                bindings[GuiCommands.ToggleStrikeThrough] = new CommandBinding(GuiCommands.ToggleStrikeThrough, ToggleStrikeThrough_Executed, ToggleStrikeThrough_CanExecute);
                bindings[GuiCommands.SetUnderlineColor] = new CommandBinding(GuiCommands.SetUnderlineColor, SetUnderlineColor_Executed, SetUnderlineColor_CanExecute);
                bindings[GuiCommands.SetStrikethroughColor] = new CommandBinding(GuiCommands.SetStrikethroughColor, SetStrikethroughColor_Executed, SetStrikethroughColor_CanExecute);
                bindings[EditingCommands.AlignCenter] = new CommandBinding(EditingCommands.AlignCenter, AlignCenter_Executed);
                bindings[EditingCommands.AlignJustify] = new CommandBinding(EditingCommands.AlignJustify, AlignJustify_Executed);
                bindings[EditingCommands.AlignLeft] = new CommandBinding(EditingCommands.AlignLeft, AlignLeft_Executed);
                bindings[EditingCommands.AlignRight] = new CommandBinding(EditingCommands.AlignRight, AlignRight_Executed);
                bindings[EditingCommands.DecreaseFontSize] = new CommandBinding(EditingCommands.DecreaseFontSize, DecreaseFontSize_Executed);
                bindings[EditingCommands.IncreaseFontSize] = new CommandBinding(EditingCommands.IncreaseFontSize, IncreaseFontSize_Executed);
                bindings[EditingCommands.DecreaseIndentation] = new CommandBinding(EditingCommands.DecreaseIndentation, DecreaseIndentation_Executed);
                bindings[EditingCommands.IncreaseIndentation] = new CommandBinding(EditingCommands.IncreaseIndentation, IncreaseIndentation_Executed);

                bindings[GuiCommands.SetTextBackground] = new CommandBinding(GuiCommands.SetTextBackground, SetTextBackground_Executed, SetTextBackground_CanExecute);
                bindings[GuiCommands.AddHyperlink] = new CommandBinding(GuiCommands.AddHyperlink, AddHyperlink_Executed, AddHyperlink_CanExecute);

                // Link navigation: the parameter must be an NMHyperlink whose Tag holds
                // NMTextAttributes. The link is resolved relative to the first selected topic node
                // of the main window's application context.
                bindings[NavigationCommands.GoToPage] = new CommandBinding(NavigationCommands.GoToPage, 
                    (object sender, ExecutedRoutedEventArgs args) =>
                        { 
                            // Compares the whole modifier set, so Ctrl alone passes, but
                            // Ctrl+Shift or no modifier returns without navigating.
                            if (Keyboard.Modifiers != ModifierKeys.Control)
                                return;
                            NMHyperlink hyperlink = args.Parameter as NMHyperlink;
                            if (hyperlink == null)
                                return;
                            NMTextAttributes tb = hyperlink.Tag as NMTextAttributes;
                            if (tb == null)
                                return;
                            string link = tb.Hyperlink;
                            IApplicationContext context = System.Windows.Application.Current.MainWindow as IApplicationContext;
                            // Only the URL string from the run attributes is carried into the
                            // NMLink used for navigation.
                            NMLink nmLink = new NMLink { Url = link };
                            NMLinkHelper.NavigateToLink(nmLink, context.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode, context);
                        } );
                
                // Every dictionary entry is attached to the element. Later handlers rely on
                // finding these same CommandBinding objects in the dictionary when they detach
                // them from a text box.
                foreach (var cBind in bindings)
                {
                    e.CommandBindings.Add(cBind.Value);
                }
            }
        }

        /// <summary>
        /// Redoes through the first selected item's Topic, not through the local undo manager. It
        /// acts only when that item has an open edit box and its topic's UndoManager reports
        /// CanRedo.
        /// </summary>
        void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.First();
            if (topicNode.EditTextBox == null ||
                !topicNode.TopicNode.Topic.UndoManager.CanRedo) return;

            topicNode.TopicNode.Topic.Redo();
        }

        void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when any selected item has an open edit box, is available for editing and
            // has a topic UndoManager. Redo_Executed still acts on the first item only, whichever
            // item satisfied this test.
            e.CanExecute = this.selectedItems.Value.Any(
                tn => tn.EditTextBox != null && tn.IsAvailableForTextEditing && tn.TopicNode.Topic.UndoManager != null);
        }

        /// <summary>
        /// Undoes through the first selected item's Topic, only when that item has an open edit box
        /// and its topic's UndoManager reports CanUndo.
        /// </summary>
        void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.First();
            if (topicNode.EditTextBox == null ||
                !topicNode.TopicNode.Topic.UndoManager.CanUndo) return;

            topicNode.TopicNode.Topic.Undo();
        }

        void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike Redo_CanExecute, this does not require IsAvailableForTextEditing; it needs
            // only an open edit box, a Topic and its UndoManager.
            e.CanExecute = this.selectedItems.Value.Any(
                tn => tn.EditTextBox != null && tn.TopicNode.Topic != null && tn.TopicNode.Topic.UndoManager != null);
        }

        UIElement TargetElement
        {
            get { return target; }
            set { target = value; }
        }

        bool Previewing
        {
            get { return isPreviewing; }
            set { isPreviewing = value; }
        }

        /// <summary>
        /// Created on first access and then reused. Run-level undo actions and SetNMTextWithUndo
        /// calls in this class record into it, and CanExecute handlers hand it to command sources
        /// as their undo source.
        /// </summary>
        UndoManager LocalUndoManager
        {
            get
            {
                if (manager == null) manager = new UndoManager();
                return manager;
            }
        }

        /// <summary>
        /// Called by preview-capable commands before they apply changes. For a preview call it
        /// opens grp once on the first target's TopicNode. It returns early, touching neither the
        /// binding nor the flag, when there is no available first target. It then attaches
        /// previewCommandBinding if absent and sets Previewing to the negation of the preview flag.
        /// </summary>
        void PrepareForPreview(ExecutedRoutedEventArgs args)
        {
            bool previewing = CommandTool.GetIsPreviewing(args);
            if (previewing)
            {
                var topicNode = selectedItems.Value.FirstOrDefault();
                if (topicNode == null || !topicNode.IsAvailableForTextEditing)
                    return;
                if (grp == null) 
                    grp = UndoManager.BeginGroup(topicNode.TopicNode);
            }
            if (!TargetElement.CommandBindings.Contains(previewCommandBinding))
            {
                TargetElement.CommandBindings.Add(previewCommandBinding);
            }
            // Example: a preview call leaves Previewing false. A following normal call sets it
            // true, so when PreviewMode then arrives with preview off, the handler saves instead
            // of undoing.
            Previewing = !previewing;
        }

        /// <summary>
        /// Ends or continues preview mode. It captures the preview flag and Previewing before
        /// changing anything and detaches its own binding, so it fires once per attachment. When
        /// the flag is off, it commits each available target if Previewing was true (Save, or
        /// ForceUpdate without a box); otherwise it undoes one step in each open box.
        /// </summary>
        void PreviewModeCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            bool previewing = CommandTool.GetIsPreviewing(e);
            bool preview = Previewing;

            // The target changes below happen inside an undo group opened on the first selected
            // node's TopicNode, or on null when nothing is selected.
            using (UndoManager.BeginGroup(topicNode != null ? topicNode.TopicNode : null))
            {
                TargetElement.CommandBindings.Remove(previewCommandBinding);
                if (!previewing)
                {
                    var textBoxes = selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing);
                    foreach (INMTextFormatEditTarget item in textBoxes)
                    {
                        if (item.EditTextBox != null)
                        {
                            if (Previewing)
                                item.Save();
                            else
                            {
                                // This is one RichTextBox undo step. The apply methods wrap their
                                // edits in DeclareChangeBlock, which the box records as a single
                                // undo unit.
                                if (item.EditTextBox.CanUndo)
                                    item.EditTextBox.Undo();
                            }
                        }
                        else
                        {
                            if (Previewing)
                                item.ForceUpdate();
                        }
                    }
                    Previewing = false;
                }
            }
            // While still previewing, grp stays open for the next preview call and is not cleared.
            if (previewing)
                return;

            // preview holds Previewing as it was on entry, because the loop above resets the
            // field. When it is true, the change is committed by disposing the group.
            if (preview)
            {
                if (grp != null) grp.Dispose();
            }
            else
            {
                // Revert path on the first node's TopicNode undo manager: the loops end
                // GroupingLevel − 1 groups, roll back, open as many new groups, and end the last
                // one. Example: with GroupingLevel 3 it ends two groups, rolls back, opens two new
                // groups and ends the second of them.
                var topicNodeView = this.selectedItems.Value.FirstOrDefault();
                if (topicNodeView != null)
                {
                    UndoManager mgr = topicNodeView.TopicNode.UndoManager;
                    int lvl = mgr.GroupingLevel;
                    for (int i = 1; i < lvl; i++)
                        mgr.EndGroup(grp);
                    topicNodeView.TopicNode.UndoManager.Rollback();
                    for (int i = 1; i < lvl; i++)
                        grp = mgr.BeginGroup();
                    mgr.EndGroup(grp);
                }
            }
            // Cleared in every non-preview outcome, so the next preview opens a fresh group.
            grp = null;
        }

        /// <summary>
        /// Lazily yields the Runs the selection touches. First comes the Run containing the
        /// selection start, if the start lies inside one. Then come the Runs whose start tag is met
        /// while walking context positions up to the selection end. Example: a selection from the
        /// middle of run A through run B into run C yields A, B, C. An empty selection yields
        /// nothing.
        /// </summary>
        public IEnumerable<Run> GetTextSelectionRuns(RichTextBox textBox)
        {
            if (textBox.Selection.IsEmpty) yield break;
            TextPointer position = textBox.Selection.Start;
            if (position.Parent is Run)
                yield return position.Parent as Run;
            // A Run starting exactly at Selection.End is not yielded, because the walk stops once
            // position reaches the end.
            for (;
                 position.CompareTo(textBox.Selection.End) < 0;
                 position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementStart)
                {
                    Run adjacentRun = position.GetAdjacentElement(LogicalDirection.Forward) as Run;
                    if (adjacentRun != null)
                        yield return adjacentRun;
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when the attribute is absent; otherwise it converts the attribute
        /// text to T with XmlHelper.ReadSimpleValue. Callers use T = double? with a null default to
        /// tell "absent" from a value, and T = double with the target's default size.
        /// </summary>
        internal static T GetAttribute<T>(XElement run, string attributeName, T defaultValue)
        {
            if (run.Attribute(attributeName) == null)
                return defaultValue;
            else
                return (T)XmlHelper.ReadSimpleValue(typeof(T), run.Attribute(attributeName).Value);
        }

        /// <summary>
        /// Returns the value the attribute has on the elements chosen by the XPath from resource
        /// 27657, or null when the values differ. Comparison ignores case, and the first spelling
        /// seen is returned. Elements before the first one carrying the attribute are skipped, but
        /// once a value is held, an element lacking it gives null. Example: 'A','a' → 'A'; 'A','B'
        /// → null; none,'A' → 'A'; 'A',none → null; absent everywhere → null.
        /// </summary>
        private static string GetSingleAttribute(XElement parent, string attributeName)
        {
            string value = null;
            foreach (XElement ele in parent.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                XAttribute attr = ele.Attribute(attributeName);
                if (attr == null)
                {
                    if (value == null)
                        continue;
                    return null;
                }
                // Equals(null) is false, so the first attribute seen always enters this branch and
                // is stored.
                if (!attr.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null)
                        return null;
                    value = attr.Value;
                }
            }
            return value;
        }

        /// <summary>
        /// A null value removes the attribute or leaves it absent; any other value adds or
        /// overwrites it. Calls with a literal null bind to this string overload, which is how
        /// NormalizeFontAttributes removes attributes.
        /// </summary>
        private static void SetAttribute(XElement newRoot, string attributeName, string value)
        {
            XAttribute attr = newRoot.Attribute(attributeName);
            if (attr == null)
            {
                if (value != null)
                    newRoot.Add(new XAttribute(attributeName, value));
                return;
            }
            if (value == null)
                attr.Remove();
            else
                attr.Value = value;
        }

        /// <summary>
        /// Always writes: it converts value with XmlHelper.GetStringValue and adds or overwrites
        /// the attribute, never removing it. Callers cast numbers to object, e.g. (object)size, to
        /// reach this overload rather than the string one.
        /// </summary>
        private static void SetAttribute(XElement newRoot, string attributeName, object value)
        {
            string s = XmlHelper.GetStringValue(value);

            XAttribute attr = newRoot.Attribute(attributeName);
            if (attr == null)
            {
                attr = new XAttribute(attributeName, s);
                newRoot.Add(attr);
            }
            else
                attr.Value = s;
        }

        /// <summary>
        /// Gives the same attribute value to every XPath-selected element of a deep copy of the
        /// topic's NMText, then stores the copy. With mgr null the copy is assigned straight to the
        /// Topic; otherwise SetNMTextWithUndo records it in mgr. value must not be null, since
        /// XAttribute rejects a null value.
        /// </summary>
        private static void SetSingleAttribute(string attributeName, string value, INMTextFormatEditTarget topicNodeView, UndoManager mgr = null)
        {
            // Edits a copy, so the Topic's NMText is replaced in one assignment rather than
            // changed element by element in place.
            XElement _newRoot = new XElement(topicNodeView.TopicNode.Topic.NMText);
            foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                XAttribute attr = ele.Attribute(attributeName);
                if (attr == null)
                    ele.Add(new XAttribute(attributeName, value));
                else
                    attr.Value = value;
            }

            if (mgr == null)
                topicNodeView.TopicNode.Topic.NMText = _newRoot;
            else topicNodeView.SetNMTextWithUndo(mgr, _newRoot);
        }


        /// <summary>
        /// Strips six attribute names from one element after ApplyFontToTopic writes its font
        /// attributes. Each call passes a null string, which the string overload of SetAttribute
        /// turns into removal.
        /// </summary>
        private void NormalizeFontAttributes(XElement newRoot)
        {
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27700), null);
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27684), null);
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27734), null);
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27712), null);
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27770), null);
            SetAttribute(newRoot, ResourceStrings.GetDecodedString(27754), null);
        }

        /// <summary>
        /// Splits the selection into pieces and moves box.Selection onto each piece before yielding
        /// it, so callers format box.Selection. The pieces are: the stretch from the start to the
        /// first Run start (if non-empty); each Run ending before the selection end; and a last
        /// piece from the first insertion position of the final Run reaching the end, up to the
        /// end. Nothing is yielded when the selection contains no Run start.
        /// </summary>
        private IEnumerable<TextSelection> EachSubSelection(RichTextBox box)
        {
            TextPointer start = box.Selection.Start,
                end = box.Selection.End,
                pointer = start;
            Run lastRun = null;
            bool anyRun = false;
            // The change block stays open across the yields, so the caller's formatting of every
            // piece falls inside it. It closes when enumeration finishes or the foreach disposes
            // the iterator. The restoring Select at the bottom runs only if enumeration reaches
            // the end.
            using (box.DeclareChangeBlock())
            {
                while (pointer.CompareTo(end) < 0)
                {
                    if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementStart)
                    {
                        Run nextRun = pointer.GetAdjacentElement(LogicalDirection.Forward) as Run;
                        if (nextRun != null)
                        {
                            if (!anyRun)
                            {
                                anyRun = true;
                                // Emitted once, for the text between the selection start and the
                                // first Run start, when that stretch is not empty.
                                if (start.CompareTo(pointer) < 0)
                                {
                                    box.Selection.Select(start, pointer);
                                    yield return box.Selection;
                                }
                            }
                            // Runs ending in another document are skipped. A Run ending before the
                            // selection end is yielded whole. One ending at or after the end is
                            // remembered as lastRun, and only the last such Run is kept.
                            if (nextRun.ElementEnd.IsInSameDocument(end))
                            {
                                if (nextRun.ElementEnd.CompareTo(end) < 0)
                                {
                                    box.Selection.Select(nextRun.ElementStart, nextRun.ElementEnd);
                                    yield return box.Selection;
                                }
                                else
                                    lastRun = nextRun;
                            }
                        }
                    }

                    pointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
                }

                if (lastRun != null)
                {
                    // Starts the final piece at the first insertion position inside lastRun, so it
                    // covers text only, and ends it at the original selection end.
                    TextPointer insertionPosition = lastRun.ElementStart.GetInsertionPosition(LogicalDirection.Forward);
                    box.Selection.Select(insertionPosition, end);
                    yield return box.Selection;
                }

                // Puts back the selection the caller started with once all pieces have been
                // handled.
                box.Selection.Select(start, end);
            }
        }

        /// <summary>
        /// Needs an NMFont parameter; anything else returns before preview handling. Every
        /// available target then gets the font, through its edit box selection or through its
        /// NMText.
        /// </summary>
        void FontFamilyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var font = CommandTool.GetParameter(e) as NMFont;
            if (font == null) return;
            PrepareForPreview(e);

            foreach (var node in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                ApplyFontFamily(node, font);
            }
        }

        /// <summary>
        /// Enabled from the first selected item only. It also reports that item's font, as the
        /// map's display name of GetSelectedFont's result, and the local undo manager to the
        /// command source.
        /// </summary>
        void FontFamilyCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            NMFont fontFamily = this.GetSelectedFont(topicNode);
            if (fontFamily != null)
                CommandTool.SetValue(e, fontFamily.GetDisplayName(topicNode.TopicNode.Map));
            
            CommandTool.SetUndoSource(e, this.LocalUndoManager);
        }

        /// <summary>
        /// Starts from the topic style's font and replaces it with the font named by the text, if
        /// any. With an open box it reads the selection's attributes, where a theme font wins over
        /// a Windows font name. Without a box it walks the NMText elements; when two elements name
        /// different fonts of the same kind, it returns an NMFont built from topicNode.FontFamily.
        /// </summary>
        NMFont GetSelectedFont(INMTextFormatEditTarget topicNode)
        {
            XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);

            NMFont selectedItem = topicNode.TopicNode.View.TopicNodeStyle.TextStyle.NMFont;

            bool themeFont = false;
            string fontName = null;

            if (topicNode.EditTextBox != null)
            {
                NMTextAttributes attr = NMTextAttributes.GetNMAttributes(topicNode.EditTextBox.Selection);
                if (attr != null)
                {
                    if (!string.IsNullOrEmpty(attr.ThemeFont))
                    {
                        themeFont = true;
                        fontName = attr.ThemeFont;
                    }
                    else if (!string.IsNullOrEmpty(attr.WinFontName))
                    {
                        themeFont = false;
                        fontName = attr.WinFontName;
                    }
                }
            }
            else foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                if (ele.Attribute(ResourceStrings.GetDecodedString(27797)) != null)
                {
                    if (themeFont == false && fontName != null && fontName != ele.Attribute(ResourceStrings.GetDecodedString(27797)).Value)
                        return new NMFont(topicNode.FontFamily);
                    fontName = ele.Attribute(ResourceStrings.GetDecodedString(27797)).Value;
                    themeFont = false;
                }
                if (ele.Attribute(ResourceStrings.GetDecodedString(27787)) != null)
                {
                    if (themeFont == true && fontName != null && fontName != ele.Attribute(ResourceStrings.GetDecodedString(27787)).Value)
                        return new NMFont(topicNode.FontFamily);
                    fontName = ele.Attribute(ResourceStrings.GetDecodedString(27787)).Value;
                    themeFont = true;
                }
            }

            // Theme names become NMFont(name); Windows names are wrapped in a WPF FontFamily
            // first.
            if (fontName != null)
            {
                if (themeFont)
                    selectedItem = new NMFont(fontName);
                else
                    selectedItem = new NMFont(new System.Windows.Media.FontFamily(fontName));
            }

            return selectedItem;
        }

        /// <summary>
        /// Without an edit box, the XML path ApplyFontToTopic is used. Otherwise the WPF family
        /// resolved from the map's font set is applied to the selection. Each touched Run's
        /// attributes are then rewritten so theme and Windows font attributes are not both set, and
        /// its Mac font attributes are cleared.
        /// </summary>
        internal void ApplyFontFamily(INMTextFormatEditTarget topicNode, NMFont newFontFamily)
        {
            if (topicNode.EditTextBox == null)
            {
                ApplyFontToTopic(topicNode, newFontFamily);
                return;
            }

            using (topicNode.EditTextBox.DeclareChangeBlock())
            {
                var fontFamily = newFontFamily.GetFontFamily(topicNode.TopicNode.Map.FontSet);

                topicNode.EditTextBox.Selection.ApplyPropertyValue(
                    TextElement.FontFamilyProperty,
                    fontFamily);

                NMFont defaultFont = topicNode.TopicNode.View.TopicNodeStyle.TextStyle.NMFont;

                foreach (var run in GetTextSelectionRuns(topicNode.EditTextBox))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                    NMTextAttributes undo = attributes.Clone();
                    // Each Run gets an undo action in the local manager that puts back a copy of
                    // its attributes from before this change. The action does so only if the
                    // target still has an edit box when it runs.
                    UndoManager.Add(this.LocalUndoManager, () =>
                    {
                        if (topicNode.EditTextBox != null)
                            run.Tag = undo.Clone();
                    });

                    if (newFontFamily.IsThemeFont)
                    {
                        attributes.WinFontName = null;
                        attributes.WinFontWeight = null;

                        // A theme font whose name equals the style default's name is stored as
                        // null rather than named.
                        attributes.ThemeFont = newFontFamily.Name.Equals(defaultFont.Name) ? null : newFontFamily.Name;
                    }
                    else
                    {
                        attributes.ThemeFont = null;
                        attributes.WinFontName = newFontFamily.GetWindowsFontName();
                        attributes.WinFontWeight = XmlHelper.GetStringValue(newFontFamily.GetWindowsFontWeight());
                    }

                    attributes.UnsetMacFonts();
                }
            }
        }

        /// <summary>
        /// XML counterpart of ApplyFontFamily. On each selected element of an NMText copy, a theme
        /// font writes 27787 and clears the Windows name (27797) and weight (27835); a Windows font
        /// does the reverse. Each element is then normalized, and the copy is stored through the
        /// local undo manager.
        /// </summary>
        internal void ApplyFontToTopic(INMTextFormatEditTarget topicNode, NMFont newFontFamily)
        {
            XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);

            NMFont defaultFont = topicNode.TopicNode.View.TopicNodeStyle.TextStyle.NMFont;

            foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                if (newFontFamily.IsThemeFont)
                {
                    SetAttribute(ele, ResourceStrings.GetDecodedString(27797), null);
                    SetAttribute(ele, ResourceStrings.GetDecodedString(27835), null);

                    // As in ApplyFontFamily, a theme font matching the default's name removes the
                    // attribute instead of writing it.
                    SetAttribute(ele, ResourceStrings.GetDecodedString(27787), newFontFamily.Name.Equals(defaultFont.Name) ? null : newFontFamily.Name);
                }
                else
                {
                    SetAttribute(ele, ResourceStrings.GetDecodedString(27797), newFontFamily.GetWindowsFontName());
                    SetAttribute(ele, ResourceStrings.GetDecodedString(27835), XmlHelper.GetStringValue(newFontFamily.GetWindowsFontWeight()));

                    SetAttribute(ele, ResourceStrings.GetDecodedString(27787), null);
                }

                this.NormalizeFontAttributes(ele);
            }

            topicNode.SetNMTextWithUndo(this.LocalUndoManager, _newRoot);
        }

        /// <summary>
        /// The parameter is either an NMColor or a string. A string equal, ignoring case, to
        /// resource 25789 selects automatic mode, with color left null. Preview handling comes
        /// before the apply loop, and the preview flag is passed on so nothing is saved or
        /// refreshed while previewing.
        /// </summary>
        void SetTextColor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var color = CommandTool.GetParameter(e) as NMColor;
            var firstTopicNode = this.selectedItems.Value.FirstOrDefault();
            if (firstTopicNode == null || !firstTopicNode.IsAvailableForTextEditing) return;

            bool automatic = false;
            if (color == null)
            {
                string name = CommandTool.GetParameter(e) as string;
                automatic = name != null && string.Equals(ResourceStrings.GetDecodedString(25789), name, StringComparison.OrdinalIgnoreCase);
            }

            PrepareForPreview(e);
            bool previewing = CommandTool.GetIsPreviewing(e);

            foreach (var topicNode in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                ApplyTextColor(topicNode, color, LocalUndoManager, automatic, previewing);
            }
        }

        /// <summary>
        /// Reports the first target's text color as the command value; it is null when the color is
        /// mixed or unset.
        /// </summary>
        void SetTextColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetUndoSource(e, this.LocalUndoManager);

            CommandTool.SetValue(e, GetCurrentTextColor(topicNode));
        }

        /// <summary>
        /// Without an edit box, it edits the font-color attribute (30901) on each element of an
        /// NMText copy, stores it through mgr, and refreshes the target unless previewing. With a
        /// box, it applies a foreground brush to the selection, records undo in mgr, writes
        /// FontColor on the selection's attributes, and saves unless previewing.
        /// </summary>
        internal void ApplyTextColor(INMTextFormatEditTarget topicNode, NMColor color, UndoManager mgr, bool automatic, bool previewing)
        {
            ColorSet cs = topicNode.TopicNode.Map.ColorSet;

            System.Windows.Media.SolidColorBrush brush = null;
            if (color != null)
                brush = new System.Windows.Media.SolidColorBrush(color.GetColor(cs));

            if (topicNode.EditTextBox == null)
            {
                XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);
                foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
                {
                    XAttribute attr = ele.Attribute(ResourceStrings.GetDecodedString(30901));
                    // Automatic mode leaves elements without the attribute untouched and
                    // overwrites existing ones with resource 29996. A concrete color is added or
                    // overwritten with its StringValue.
                    if (attr == null)
                    {
                        if (!automatic)
                        {
                            attr = new XAttribute(ResourceStrings.GetDecodedString(30901), color.StringValue);
                            ele.Add(attr);
                        }
                    }
                    else
                    {
                        if (automatic)
                            attr.Value = ResourceStrings.GetDecodedString(29996);
                        else
                            attr.Value = color.StringValue;
                    }
                }
                topicNode.SetNMTextWithUndo(mgr, _newRoot);
                if (previewing == false)
                    topicNode.ForceUpdate();
                return;
            }

            using (topicNode.EditTextBox.DeclareChangeBlock())
            {
                // In automatic mode the brush comes from the target's resolver. When that is not a
                // SolidColorBrush, or no color was given, the method returns before any change and
                // before the save.
                if (automatic)
                {
                    brush = topicNode.AutomaticColorResolver.GetAutomaticColor() as System.Windows.Media.SolidColorBrush;
                }
                if (brush == null) return;
                topicNode.EditTextBox.Selection.ApplyPropertyValue(
                    TextElement.ForegroundProperty,
                    brush);

                NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(topicNode.EditTextBox.Selection);
                var tmp = attributes.Clone();
                // The Run list is taken now with ToList, so the undo action restores the runs
                // selected at this moment even if the selection later moves. Each of them receives
                // a copy of the single selection-level snapshot tmp.
                var runs = GetTextSelectionRuns(topicNode.EditTextBox).ToList();
                UndoManager.Add(mgr, () =>
                {
                    runs.ForEach(run => run.Tag = tmp.Clone());
                });
                if (attributes != null)
                {
                    if (automatic)
                        attributes.FontColor = ResourceStrings.GetDecodedString(29996);
                    else
                        attributes.FontColor = color.StringValue;
                }
            }

            // Runs after the change block has closed. It is skipped while previewing, so
            // PreviewModeCommandBinding_Executed can still undo or save the change.
            if (previewing == false)
                topicNode.Save();
        }

        /// <summary>
        /// With an edit box, this is the selection's FontColor, or null when that is empty or no
        /// attributes are found. Without a box, it is the font-color value common to all NMText
        /// elements, or null when absent or mixed.
        /// </summary>
        internal NMColor GetCurrentTextColor(INMTextFormatEditTarget e)
        {
            var box = e.EditTextBox;
            if (box != null)
            {
                NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(e.EditTextBox.Selection);
                if (attributes != null)
                {
                    if (!string.IsNullOrEmpty(attributes.FontColor))
                        return new NMColor(attributes.FontColor);
                }
                return null;
            }

            string fontColor = GetSingleAttribute(e.TopicNode.Topic.NMText, ResourceStrings.GetDecodedString(30901));
            if (fontColor == null) return null;

            return new NMColor(fontColor);
        }

        /// <summary>
        /// Returns on an empty selection or an unavailable first item. Otherwise it toggles every
        /// available item inside one undo group opened on the first item's TopicNode.
        /// </summary>
        void ToggleBold_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedItems.Value.IsEmpty()) return;
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;

            using (UndoManager.BeginGroup(topicNode.TopicNode))
            {
                var command = bindings[EditingCommands.ToggleBold];
                foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    EditTopicBoxToggleBold(item, command);
                }
            }
        }

        /// <summary>
        /// Without an edit box, the attribute from resource 27823 is read across all elements and
        /// parsed with bool.Parse. Absent or mixed values count as false, so the toggle writes true
        /// to every element. A stored value bool.Parse rejects throws FormatException. The new text
        /// is assigned directly, without the local undo manager.
        /// </summary>
        private void EditTopicBoxToggleBold(INMTextFormatEditTarget topicNode, CommandBinding cb)
        {

            var feb = topicNode.EditTextBox;
            if (feb == null)
            {
                XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);
                var s = GetSingleAttribute(_newRoot, ResourceStrings.GetDecodedString(27823));
                bool state;
                if (s != null)
                    state = bool.Parse(s);
                else state = false;
                SetSingleAttribute(ResourceStrings.GetDecodedString(27823), XmlHelper.GetStringValue(!state), topicNode);
                return;
            }
            // For a bare caret, the box's built-in ToggleBold handles the command, with this
            // binding taken off the box around the call; no Run attributes are touched here.
            if (topicNode.EditTextBox.Selection.IsEmpty)
            {
                topicNode.EditTextBox.CommandBindings.Remove(cb);
                EditingCommands.ToggleBold.Execute(null, topicNode.EditTextBox);
                // Add puts the binding on the box itself, so after the first call it stays there
                // and the Remove above takes effect on later calls.
                topicNode.EditTextBox.CommandBindings.Add(cb);
                return;
            }

            using (topicNode.EditTextBox.DeclareChangeBlock())
            {
                object wht = topicNode.EditTextBox.Selection.GetPropertyValue(
                    TextElement.FontWeightProperty);
                // A mixed selection returns UnsetValue and counts as not bold, so partly bold text
                // becomes fully bold. Example: one bold and one normal run → Bold is applied to
                // both.
                bool bold = !(wht == DependencyProperty.UnsetValue) &&
                    (FontWeight)wht == FontWeights.Bold;

                topicNode.EditTextBox.Selection.ApplyPropertyValue(
                    TextElement.FontWeightProperty,
                    bold ? FontWeights.Normal : FontWeights.Bold);

                // The attributes follow the weight each Run actually has after the apply: resource
                // 25029 for bold, 24633 otherwise.
                foreach (var run in GetTextSelectionRuns(topicNode.EditTextBox))
                {
                    var attributes = NMTextAttributes.GetNMAttributes(run);
                    attributes.Bold = run.FontWeight == FontWeights.Bold
                        ? ResourceStrings.GetDecodedString(25029)
                        : ResourceStrings.GetDecodedString(24633);
                }
            }
        }

        void ToggleItalic_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedItems.Value.IsEmpty()) return;
            var topicNode = this.selectedItems.Value.FirstOrDefault();

            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;
            using (UndoManager.BeginGroup(topicNode.TopicNode))
            {
                foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    var command = bindings[EditingCommands.ToggleItalic];
                    EditTopicBoxToggleItalic(item, command);
                }
            }
        }

        /// <summary>
        /// Same scheme as EditTopicBoxToggleBold, using the attribute from resource 27856,
        /// FontStyle and Italic.
        /// </summary>
        private void EditTopicBoxToggleItalic(INMTextFormatEditTarget topicNode, CommandBinding cb)
        {

            var feb = topicNode.EditTextBox;
            if (feb == null)
            {
                XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);
                var s = GetSingleAttribute(_newRoot, ResourceStrings.GetDecodedString(27856));
                bool state;
                if (s != null)
                    state = bool.Parse(s);
                else state = false;
                SetSingleAttribute(ResourceStrings.GetDecodedString(27856), XmlHelper.GetStringValue(!state), topicNode);
                return;
            }
            if (topicNode.EditTextBox.Selection.IsEmpty)
            {
                topicNode.EditTextBox.CommandBindings.Remove(cb);
                EditingCommands.ToggleItalic.Execute(null, topicNode.EditTextBox);
                topicNode.EditTextBox.CommandBindings.Add(cb);
                return;
            }

            using (topicNode.EditTextBox.DeclareChangeBlock())
            {
                object wht = topicNode.EditTextBox.Selection.GetPropertyValue(
                    TextElement.FontStyleProperty);
                // The local named bold holds whether the selection is uniformly italic; a mixed
                // selection counts as not italic.
                bool bold = !(wht == DependencyProperty.UnsetValue) &&
                    (FontStyle)wht == FontStyles.Italic;

                topicNode.EditTextBox.Selection.ApplyPropertyValue(
                    TextElement.FontStyleProperty,
                    bold ? FontStyles.Normal : FontStyles.Italic);

                foreach (var run in GetTextSelectionRuns(topicNode.EditTextBox))
                {
                    var attributes = NMTextAttributes.GetNMAttributes(run);
                    // Uses the same two resource strings as the bold toggle.
                    attributes.Italic = run.FontStyle == FontStyles.Italic
                        ? ResourceStrings.GetDecodedString(25029)
                        : ResourceStrings.GetDecodedString(24633);
                }
            }
        }

        /// <summary>
        /// A string parameter is a fixed underline count, parsed with int.Parse, that is applied to
        /// every available item and supports preview. Without one, each item's underline cycles
        /// none → single → double → none. All of it happens inside one undo group on the first
        /// item's TopicNode.
        /// </summary>
        void ToggleUnderline_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;
            using (UndoManager.BeginGroup(topicNode.TopicNode))
            {
                var param = CommandTool.GetParameter(e);
                if (param is string)
                {
                    PrepareForPreview(e);
                    // A non-numeric string parameter throws FormatException here.
                    int value = int.Parse((string)param);
                    foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                    {
                        ToggleUnderline(item, value);
                    }
                    return;
                }

                var texts = selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing);
                foreach (var item in texts)
                {
                    if (item.EditTextBox != null && item.EditTextBox.Selection.IsEmpty)
                    {
                        // Without a selection only the text typed next at the caret is affected:
                        // the original ToggleUnderline command is executed and the attributes of
                        // the run at the caret are updated.
                        var cb = bindings[EditingCommands.ToggleUnderline];
                        item.EditTextBox.CommandBindings.Remove(cb);
                        EditingCommands.ToggleUnderline.Execute(null, item.EditTextBox);
                        item.EditTextBox.CommandBindings.Add(cb);

                        // Check if the current caret position has become the parent of a new Run
                        var run = item.EditTextBox.CaretPosition.Parent as Run;
                        if (run != null)
                        {
                            NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                            // Maps the Run's underline count back to a style (2 Double, 1 Single,
                            // anything else None), keeping its attributes in step with what the
                            // built-in command drew.
                            int underlineType = NMRichTextConverter.GetUnderlineCount(run.TextDecorations);
                            switch (underlineType)
                            {
                                case 2:
                                    attributes.UnderlineStyle = UnderlineStyle.Double;
                                    break;
                                case 1:
                                    attributes.UnderlineStyle = UnderlineStyle.Single;
                                    break;
                                default:
                                    attributes.UnderlineStyle = UnderlineStyle.None;
                                    break;
                            }
                        }
                    }
                    else
                        ToggleUnderline(item);
                }
            }
        }

        /// <summary>
        /// Marks the command checked only for a string parameter, and only when every available
        /// item already has that underline count. NMText items are read with ReadUnderlineCount and
        /// open boxes through the selection's decorations. Example: parameter "1" with one singly
        /// underlined topic and one plain topic leaves it unchecked.
        /// </summary>
        void ToggleUnderline_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetIsChecked(e, false);
            CommandTool.SetUndoSource(e, this.LocalUndoManager);

            var val = CommandTool.GetParameter(e);
            if (val == null) return;
            if (val is string == false) return;

            int value = int.Parse((string)val);

            // connectionsNothing stays true only while every item matches; the first mismatch ends
            // the loop.
            bool connectionsNothing = true;
            foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (item.EditTextBox == null)
                {
                    if (value == ReadUnderlineCount(item.TopicNode.Topic.NMText))
                        continue;

                    connectionsNothing = false;
                    break;
                }
                else
                {
                    var val1 = item.EditTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
                    // A selection with mixed decorations is treated as an empty collection.
                    TextDecorationCollection collection = val1 == DependencyProperty.UnsetValue
                        ? new TextDecorationCollection()
                        : (TextDecorationCollection)val1;

                    int s = NMRichTextConverter.GetUnderlineCount(collection);
                    if (s != value)
                    {
                        connectionsNothing = false;
                        break;
                    }
                }
            }

            CommandTool.SetIsChecked(e, connectionsNothing);
        }

        /// <summary>
        /// Applies an explicit count. Without a box, SetTopicUnderline assigns NMText directly; an
        /// empty selection does nothing. Mixed decorations are split with EachSubSelection and each
        /// piece is done separately, since ApplyUnderlineToSelection returns unchanged on a mixed
        /// selection.
        /// </summary>
        private void ToggleUnderline(INMTextFormatEditTarget item, int line)
        {
            if (item.EditTextBox == null)
            {
                SetTopicUnderline(item.TopicNode.Topic, line);
                return;
            }

            if (item.EditTextBox.Selection.IsEmpty)
                return;

            var val1 = item.EditTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (val1 == DependencyProperty.UnsetValue)
            {
                // The loop variable is not used: each piece is already in the box's Selection when
                // the body runs.
                foreach (var selection in EachSubSelection(item.EditTextBox))
                {
                    ApplyUnderlineToSelection(item.EditTextBox, item.TopicNode.Map, line);
                }
                return;
            }

            ApplyUnderlineToSelection(item.EditTextBox, item.TopicNode.Map, line);
        }

        /// <summary>
        /// Cycles the count with (count + 1) % 3, so 0 → 1, 1 → 2 and 2 → 0. Without a box, the
        /// topic XML is cycled instead.
        /// </summary>
        private void ToggleUnderline(INMTextFormatEditTarget topicNode)
        {
            var feb = topicNode.EditTextBox;
            if (feb == null)
            {
                CycleTopicUnderline(topicNode.TopicNode.Topic);
                return;
            }

            if (feb.Selection.IsEmpty)
                return;

            int expectedDecorations = -1;
            var test = feb.Selection.GetPropertyValue(
                Inline.TextDecorationsProperty);

            if (test == DependencyProperty.UnsetValue)
            {
                foreach (var selection in EachSubSelection(feb))
                {
                    // On mixed text the target count is fixed from the first piece and used for
                    // all pieces, so the result is uniform. Example: a single-underlined first
                    // piece (1) → every piece gets 2; if even the first piece reads as mixed,
                    // every piece gets 1.
                    if (expectedDecorations == -1)
                    {
                        test = feb.Selection.GetPropertyValue(
                            Inline.TextDecorationsProperty);
                        if (test != DependencyProperty.UnsetValue)
                        {
                            expectedDecorations = NMRichTextConverter.GetUnderlineCount((TextDecorationCollection)test);
                            expectedDecorations = (expectedDecorations + 1) % 3;
                        }
                        else expectedDecorations = 1;
                    }
                    ApplyUnderlineToSelection(feb, topicNode.TopicNode.Map, expectedDecorations);
                }
                return;
            }

            expectedDecorations = NMRichTextConverter.GetUnderlineCount((TextDecorationCollection)test);
            expectedDecorations = (expectedDecorations + 1) % 3;
            ApplyUnderlineToSelection(feb, topicNode.TopicNode.Map, expectedDecorations);
        }

        /// <summary>
        /// Maps 1 to Single and 2 to Double; any other number means None. None removes the
        /// attribute from resource 27867 and leaves elements without it alone. Other styles write
        /// XmlHelper's string for the style. The new text is assigned directly to the Topic,
        /// without the local undo manager.
        /// </summary>
        internal void SetTopicUnderline(Topic topic, int num)
        {
            UnderlineStyle connectionsNothing;
            switch (num)
            {
                default:
                    connectionsNothing = UnderlineStyle.None;
                    break;
                case 1:
                    connectionsNothing = UnderlineStyle.Single;
                    break;
                case 2:
                    connectionsNothing = UnderlineStyle.Double;
                    break;
            }
            var newRoot = new XElement(topic.NMText);
            foreach (var ele in newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                var attr = ele.Attribute(ResourceStrings.GetDecodedString(27867));
                if (attr == null)
                {
                    if (connectionsNothing == UnderlineStyle.None)
                        continue;
                    attr = new XAttribute(ResourceStrings.GetDecodedString(27867), XmlHelper.GetStringValue(connectionsNothing));
                    ele.Add(attr);
                }
                else
                {
                    if (connectionsNothing == UnderlineStyle.None)
                    {
                        attr.Remove();
                        continue;
                    }
                    attr.Value = XmlHelper.GetStringValue(connectionsNothing);
                }
            }
            topic.NMText = newRoot;
        }

        /// <summary>
        /// Common value of the underline attribute: absent or mixed gives 0, a value equal
        /// (ignoring case) to resource 27851 gives 1, and any other value gives 2.
        /// </summary>
        private int ReadUnderlineCount(XElement e)
        {
            var attributeValue = GetSingleAttribute(e, ResourceStrings.GetDecodedString(27867));
            if (attributeValue == null)
                return 0;

            if (attributeValue.Equals(ResourceStrings.GetDecodedString(27851), 
                StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Example: mixed underline reads as 0, so every element becomes single; a uniform double
        /// reads as 2 and is removed.
        /// </summary>
        private void CycleTopicUnderline(Topic topic)
        {
            int oldCount = ReadUnderlineCount(topic.NMText);
            int newCount = (oldCount + 1) % 3;
            SetTopicUnderline(topic, newCount);
        }

        /// <summary>
        /// Rewrites only the underline part of the selection's decorations; a mixed selection
        /// returns at once. Underline entries are removed from a clone. AddUnderlineToDecos adds
        /// those for the new style, keeping the underline color of the Run at the selection start,
        /// and the result is applied. Each touched Run then records undo and its new
        /// UnderlineStyle.
        /// </summary>
        private void ApplyUnderlineToSelection(RichTextBox textBox, IColorSetProvider colorSet, int count)
        {
            object value = textBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (value == DependencyProperty.UnsetValue)
                return;

            // Clone gives a modifiable copy, since the collection from GetPropertyValue may be
            // frozen. ToArray snapshots the matches before removing them from the collection being
            // filtered.
            TextDecorationCollection decorations = ((TextDecorationCollection)value).Clone();
            foreach (var dec in decorations.Where(d => d.Location == TextDecorationLocation.Underline).ToArray())
            {
                decorations.Remove(dec);
            }

            using (textBox.DeclareChangeBlock())
            {
                UnderlineStyle style;
                switch (count)
                {
                    case 2:
                        style = UnderlineStyle.Double;
                        break;
                    case 1:
                        style = UnderlineStyle.Single;
                        break;
                    default:
                        style = UnderlineStyle.None;
                        break;
                }

                NMTextAttributes current = NMTextAttributes.GetNMAttributes(textBox.Selection.Start.Parent as Run);
                NMTextAttributes newAttributes = new NMTextAttributes();
                newAttributes.UnderlineColor = current.UnderlineColor;
                newAttributes.UnderlineStyle = style;
                NMRichTextConverter.AddUnderlineToDecos(decorations, newAttributes, colorSet);
                textBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decorations);

                foreach (var run in GetTextSelectionRuns(textBox))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                    var tmp = attributes.Clone();
                    UndoManager.Add(this.LocalUndoManager, () =>
                    {
                        run.Tag = tmp.Clone();
                    });

                    attributes.UnderlineStyle = style;
                }
            }
        }

        /// <summary>
        /// Requires an NMColor. Targets without a box get the strikethrough-color attribute through
        /// the local undo manager. Open boxes with a non-empty, uniformly decorated selection have
        /// each strikethrough decoration re-penned in the new color. Mixed decorations come back as
        /// UnsetValue, which fails the type check and skips the item.
        /// </summary>
        void SetStrikethroughColor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var color = CommandTool.GetParameter(e) as NMColor;
            if (color == null) return;
            PrepareForPreview(e);

            foreach (var topicNode in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (topicNode.TopicNode.Topic == null) continue;

                if (topicNode.EditTextBox == null)
                {
                    SetStrikethroughColorOnTopic(topicNode, color, LocalUndoManager);
                    continue;
                }

                if (topicNode.EditTextBox.Selection.IsEmpty)
                    continue;

                var val = topicNode.EditTextBox.Selection.GetPropertyValue(
                    Inline.TextDecorationsProperty);

                if (val == null || val is TextDecorationCollection == false) continue;
                TextDecorationCollection selectedRun = ((TextDecorationCollection)val).Clone();

                // Each strikethrough decoration gets a new Pen with only Brush set, so its other
                // pen settings return to Pen's defaults. With no strikethrough present nothing
                // visible changes, yet each Run below still records the color.
                foreach (var dec in selectedRun)
                {
                    if (dec.Location == TextDecorationLocation.Strikethrough)
                    {
                        dec.Pen = new System.Windows.Media.Pen
                        {
                            Brush = new System.Windows.Media.SolidColorBrush(
                                color.GetColor(topicNode.TopicNode.Map.ColorSet))
                        };
                    }
                }

                using (topicNode.EditTextBox.DeclareChangeBlock())
                {
                    topicNode.EditTextBox.Selection.ApplyPropertyValue(
                        Inline.TextDecorationsProperty,
                        selectedRun);

                    foreach (var run in GetTextSelectionRuns(topicNode.EditTextBox))
                    {
                        NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                        var tmp = attributes.Clone();
                        UndoManager.Add(this.LocalUndoManager, () =>
                        {
                            run.Tag = tmp.Clone();
                        });

                        attributes.StrikeThroughColor = color.StringValue;
                    }
                }
            }
        }

        void SetStrikethroughColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetUndoSource(e, this.LocalUndoManager);
        }

        /// <summary>
        /// Writes XmlHelper's string for the color to attribute 28438 on all elements, recorded in
        /// mgr.
        /// </summary>
        internal void SetStrikethroughColorOnTopic(INMTextFormatEditTarget topicNode, NMColor color, UndoManager mgr)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(28438), XmlHelper.GetStringValue(color), topicNode, mgr);
        }

        /// <summary>
        /// Same structure as ToggleUnderline_Executed: a string parameter sets a fixed
        /// strikethrough count with preview, and otherwise each item cycles. Items whose box is
        /// disabled are saved right after cycling.
        /// </summary>
        void ToggleStrikeThrough_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;
            using (UndoManager.BeginGroup(topicNode.TopicNode))
            {
                var param = CommandTool.GetParameter(e);
                if (param is string)
                {
                    PrepareForPreview(e);
                    int value = int.Parse((string)param);
                    foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                    {
                        ToggleStrikeThrough(item, value);
                    }
                    return;
                }

                var texts = selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing);
                foreach (var item in texts)
                {
                    ToggleStrikeThrough(item);
                    if (item.EditTextBox != null && !item.EditTextBox.IsEnabled)
                        item.Save();
                }
            }
        }

        /// <summary>
        /// Checked only when a string parameter is given and every available item already has that
        /// strikethrough count. The local named color holds the count read from a box's selection.
        /// </summary>
        void ToggleStrikeThrough_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetUndoSource(e, this.LocalUndoManager);
            CommandTool.SetIsChecked(e, false);

            var val = CommandTool.GetParameter(e);
            if (val == null) return;
            if (val is string == false) return;

            int param = int.Parse((string)val);

            bool isAll = true;
            foreach (var item in selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (item.IsAvailableForTextEditing == false) continue;
                if (item.EditTextBox == null)
                {
                    if (param == ReadStrikeThroughCount(item.TopicNode.Topic.NMText))
                        continue;

                    isAll = false;
                    break;
                }

                var test = item.EditTextBox.Selection.GetPropertyValue(
                    Inline.TextDecorationsProperty);

                TextDecorationCollection tdc =
                        test == DependencyProperty.UnsetValue
                        ? new TextDecorationCollection()
                        : (TextDecorationCollection)test;
                int color = NMRichTextConverter.GetStrikethroughCount(tdc);

                if (param != color)
                {
                    isAll = false;
                    break;
                }
            }

            CommandTool.SetIsChecked(e, isAll);
        }

        /// <summary>
        /// Explicit-count variant, mirroring ToggleUnderline(item, line) with strikethrough
        /// decorations and SetTopicStrikeThrough for targets without a box.
        /// </summary>
        private void ToggleStrikeThrough(INMTextFormatEditTarget topicNode, int line)
        {
            RichTextBox feb = topicNode.EditTextBox;
            if (feb == null)
            {
                SetTopicStrikeThrough(topicNode.TopicNode.Topic, line);
                return;
            }

            if (feb.Selection.IsEmpty)
                return;

            var test = feb.Selection.GetPropertyValue(
                Inline.TextDecorationsProperty);

            if (test == DependencyProperty.UnsetValue)
            {
                foreach (var selection in EachSubSelection(topicNode.EditTextBox))
                {
                    ApplyStrikeToSelection(feb, topicNode.TopicNode.Map, line);
                }
                return;
            }

            ApplyStrikeToSelection(feb, topicNode.TopicNode.Map, line);
        }

        /// <summary>
        /// Cycling variant: the count goes to (n + 1) % 3, fixed from the first piece when
        /// decorations are mixed. Example: uniform double (2) → 0, which removes the strikethrough.
        /// </summary>
        private void ToggleStrikeThrough(INMTextFormatEditTarget topicNode)
        {
            RichTextBox feb = topicNode.EditTextBox;
            if (feb == null)
            {
                CycleTopicStrikeThrough(topicNode.TopicNode.Topic);
                return;
            }

            if (feb.Selection.IsEmpty)
                return;

            int expectation = -1;
            var test = feb.Selection.GetPropertyValue(
                Inline.TextDecorationsProperty);

            if (test == DependencyProperty.UnsetValue)
            {
                foreach (var selection in EachSubSelection(feb))
                {
                    if (expectation == -1)
                    {
                        test = feb.Selection.GetPropertyValue(
                            Inline.TextDecorationsProperty);
                        if (test != DependencyProperty.UnsetValue)
                        {
                            expectation = NMRichTextConverter.GetStrikethroughCount((TextDecorationCollection)test);
                            expectation = (expectation + 1) % 3;
                        }
                        else expectation = 1;
                    }
                    ApplyStrikeToSelection(feb, topicNode.TopicNode.Map, expectation);
                }
                return;
            }

            expectation = NMRichTextConverter.GetStrikethroughCount((TextDecorationCollection)test);
            expectation = (expectation + 1) % 3;
            ApplyStrikeToSelection(feb, topicNode.TopicNode.Map, expectation);
        }

        /// <summary>
        /// Mirrors ApplyUnderlineToSelection for strikethrough. Only strikethrough entries are
        /// replaced, the color is carried over from the Run at the selection start, and each Run
        /// records undo and its new StrikethroughStyle.
        /// </summary>
        private void ApplyStrikeToSelection(RichTextBox textBox, IColorSetProvider colorSet, int count)
        {
            object value = textBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (value == DependencyProperty.UnsetValue)
                return;

            TextDecorationCollection decorations = ((TextDecorationCollection)value).Clone();
            foreach (var dec in decorations.Where(d => d.Location == TextDecorationLocation.Strikethrough).ToArray())
            {
                decorations.Remove(dec);
            }

            using (textBox.DeclareChangeBlock())
            {
                StrikethroughStyle style;
                switch (count)
                {
                    case 2:
                        style = StrikethroughStyle.Double;
                        break;
                    case 1:
                        style = StrikethroughStyle.Single;
                        break;
                    default:
                        style = StrikethroughStyle.None;
                        break;
                }

                NMTextAttributes current = NMTextAttributes.GetNMAttributes(textBox.Selection.Start.Parent as Run);
                NMTextAttributes newAttributes = new NMTextAttributes();
                newAttributes.StrikeThroughColor = current.StrikeThroughColor;
                newAttributes.StrikethroughStyle = style;
                NMRichTextConverter.AddStrikeToDecos(decorations, newAttributes, colorSet);
                textBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decorations);

                foreach (var run in GetTextSelectionRuns(textBox))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                    var tmp = attributes.Clone();
                    UndoManager.Add(this.LocalUndoManager, () =>
                    {
                        run.Tag = tmp.Clone();
                    });

                    attributes.StrikethroughStyle = style;
                }
            }
        }

        /// <summary>
        /// Same mapping as ReadUnderlineCount, on attribute 27874, with the same resource 27851
        /// giving 1.
        /// </summary>
        internal int ReadStrikeThroughCount(XElement e)
        {
            var attributeValue = GetSingleAttribute(e, ResourceStrings.GetDecodedString(27874));
            if (attributeValue == null)
                return 0;

            if (attributeValue.Equals(ResourceStrings.GetDecodedString(27851), 
                StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Same number mapping and write rules as SetTopicUnderline, on attribute 27874, assigned
        /// directly to the Topic.
        /// </summary>
        internal void SetTopicStrikeThrough(Topic topic, int line)
        {
            StrikethroughStyle style;
            switch (line)
            {
                default:
                    style = StrikethroughStyle.None;
                    break;
                case 1:
                    style = StrikethroughStyle.Single;
                    break;
                case 2:
                    style = StrikethroughStyle.Double;
                    break;
            }

            XElement newRoot = new XElement(topic.NMText);
            foreach (XElement element in newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                var attr = element.Attribute(ResourceStrings.GetDecodedString(27874));
                if (attr == null)
                {
                    if (style != StrikethroughStyle.None)
                    {
                        attr = new XAttribute(ResourceStrings.GetDecodedString(27874), XmlHelper.GetStringValue(style));
                        element.Add(attr);
                    }
                }
                else
                {
                    if (style == StrikethroughStyle.None)
                        attr.Remove();
                    else attr.Value = XmlHelper.GetStringValue(style);
                }
            }
            topic.NMText = newRoot;
        }

        /// <summary>
        /// Example: absent → 1, single → 2, any other value (2) → 0, which removes the attribute.
        /// </summary>
        internal void CycleTopicStrikeThrough(Topic topic)
        {
            int expectation = ReadStrikeThroughCount(topic.NMText);
            expectation = (expectation + 1) % 3;

            SetTopicStrikeThrough(topic, expectation);
        }

        /// <summary>
        /// Enabled from the first selected item; when enabled, it hands the local undo manager to
        /// the command source.
        /// </summary>
        void SetUnderlineColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;

            if (!e.CanExecute) return;

            CommandTool.SetUndoSource(e, this.LocalUndoManager);
        }

        /// <summary>
        /// Needs an NMColor. The brush comes from the first target's map color set and is reused
        /// for every target. x records whether a target's style font color equals resource 25789,
        /// the string SetTextColor treats as automatic. It decides whether runs without a color are
        /// switched to the automatic value 29996.
        /// </summary>
        void SetTextBackground_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var color = CommandTool.GetParameter(e) as NMColor;
            if (color == null) return;
            PrepareForPreview(e);

            var topicNode = this.selectedItems.Value.FirstOrDefault();
            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;
            var map = topicNode.TopicNode.Map;

            var brush = new System.Windows.Media.SolidColorBrush(color.GetColor(map.ColorSet));
            foreach (var face in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                var x = face.TopicNode.View.TopicNodeStyle.TextStyle.FontColor.StringValue.Equals(ResourceStrings.GetDecodedString(25789), 
                    StringComparison.OrdinalIgnoreCase);
                if (face.EditTextBox == null)
                {
                    ApplyBackgroundToTarget(face, color, LocalUndoManager, x);
                    continue;
                }

                using (face.EditTextBox.DeclareChangeBlock())
                {
                    // The background is applied to the whole selection before the per-Run loop
                    // updates attributes.
                    face.EditTextBox.Selection.ApplyPropertyValue(TextElement.BackgroundProperty, brush);
                    foreach (var run in GetTextSelectionRuns(face.EditTextBox))
                    {
                        NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                        var tmp = attributes.Clone();
                        UndoManager.Add(this.LocalUndoManager, () =>
                        {
                            run.Tag = tmp.Clone();
                        });

                        attributes.BackgroundColor = color.StringValue;
                        if (string.IsNullOrEmpty(attributes.FontColor))
                        {
                            if (x)
                                attributes.FontColor = ResourceStrings.GetDecodedString(29996);
                        }
                        // Runs whose color is automatic get the foreground re-resolved after the
                        // background change. The brush is applied to the whole selection, once for
                        // each such Run.
                        if (!string.IsNullOrEmpty(attributes.FontColor) &&
                            attributes.FontColor.Equals(ResourceStrings.GetDecodedString(29996), 
                            StringComparison.OrdinalIgnoreCase))
                        {
                            var automaticBrush = face.AutomaticColorResolver.GetAutomaticColor();
                            face.EditTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, automaticBrush);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the background color shared by all available items, or no value. NMText items
        /// supply their common background and clear the result when they have none or a different
        /// one. Boxes with an empty selection are skipped, and a box with no readable attributes
        /// stops the scan, keeping the value so far. Example: two topics with background X → X; X
        /// and none → null.
        /// </summary>
        void SetTextBackground_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing).FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetUndoSource(e, this.LocalUndoManager);
            CommandTool.SetValue(e, null);

            string newColor = null;
            foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (item.EditTextBox == null)
                {
                    var color = ReadBackgroundColor(item.TopicNode.Topic.NMText);
                    if (newColor == null && color != null)
                    {
                        newColor = color.StringValue;
                        continue;
                    }
                    if (color == null)
                    {
                        newColor = null;
                        break;
                    }
                    // This plain string comparison is case-sensitive, unlike the comparison in
                    // GetSingleAttribute.
                    if (newColor != color.StringValue)
                    {
                        newColor = null;
                        break;
                    }
                    continue;
                }

                if (item.EditTextBox.Selection.IsEmpty) continue;
                else
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(item.EditTextBox.Selection);
                    if (attributes == null)
                        break;
                    if (newColor == null)
                        newColor = attributes.BackgroundColor;
                    else if (newColor.Equals(attributes.BackgroundColor) == false)
                    {
                        newColor = null;
                        break;
                    }
                }
            }

            if (newColor != null)
            {
                NMColor color = new NMColor(newColor);
                CommandTool.SetValue(e, color);
            }
        }

        /// <summary>
        /// Background value common to all NMText elements (attribute 28478), or null when absent or
        /// mixed.
        /// </summary>
        internal NMColor ReadBackgroundColor(XElement e)
        {
            string backgroundColor = GetSingleAttribute(e, ResourceStrings.GetDecodedString(28478));
            if (backgroundColor == null) return null;

            return new NMColor(backgroundColor);
        }

        /// <summary>
        /// Sets the background attribute on every element of an NMText copy and stores it through
        /// mgr. When automatic is true and the topic has no single font color, existing font-color
        /// attributes are switched to 29996. Elements without one are left alone.
        /// </summary>
        internal void ApplyBackgroundToTarget(INMTextFormatEditTarget topicNode, NMColor color, UndoManager mgr, bool automatic)
        {
            XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);

            foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                XAttribute attr = ele.Attribute(ResourceStrings.GetDecodedString(28478));
                if (attr == null)
                {
                    attr = new XAttribute(ResourceStrings.GetDecodedString(28478), XmlHelper.GetStringValue(color));
                    ele.Add(attr);
                }
                else
                {
                    attr.Value = color.StringValue;
                }
                // ReadTopicColor reads the unmodified topic text, so this test gives the same
                // answer for every element.
                if (ReadTopicColor(topicNode.TopicNode.Topic.NMText) != null || !automatic)
                    continue;

                XAttribute fontColorAttr = ele.Attribute(ResourceStrings.GetDecodedString(30901));
                if (fontColorAttr != null)
                    fontColorAttr.Value = ResourceStrings.GetDecodedString(29996);
            }

            topicNode.SetNMTextWithUndo(mgr, _newRoot);
        }

        /// <summary>
        /// Font-color value common to all NMText elements, or null when absent or mixed.
        /// </summary>
        internal NMColor ReadTopicColor(XElement e)
        {
            string FontColor = GetSingleAttribute(e, ResourceStrings.GetDecodedString(30901));
            if (FontColor == null) return null;

            return new NMColor(FontColor);
        }

        /// <summary>
        /// Enabled only when exactly one available item has an open edit box.
        /// </summary>
        void AddHyperlink_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var elems = selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing && tn.EditTextBox != null);
            e.CanExecute = elems.Count() == 1;
        }

        /// <summary>
        /// Adds or edits a link in each open, enabled box inside an undo group named by resource
        /// 28463; a disabled box ends the whole command. A selection crossing one edge of a link
        /// does nothing. An existing link opens the dialog pre-filled: a non-empty URL updates it
        /// and an empty one unwraps it. Otherwise an accepted dialog wraps a non-empty selection in
        /// a new NMHyperlink; cancelling changes nothing.
        /// </summary>
        void AddHyperlink_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var face in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (face.EditTextBox == null) continue;
                if (!face.EditTextBox.IsEnabled) return;

                using (UndoManager.BeginGroup(face.TopicNode, ResourceStrings.GetDecodedString(28463)))
                {
                    if (!RichTextBoxAddHyperlink(face.EditTextBox))
                    {
                        NMHyperlink hyperLink = RichTextBoxFindHyperLink(face.EditTextBox);

                        HyperlinkWindow linkWindow = new HyperlinkWindow
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            Icon = System.Windows.Application.Current.MainWindow.Icon,
                            ApplicationContext = System.Windows.Application.Current.MainWindow as IApplicationContext,
                            LinkOwner = face.TopicNode,
                        };

                        if (hyperLink != null)
                        {
                            var text = new TextRange(hyperLink.ElementStart, hyperLink.ElementEnd);
                            linkWindow.DisplayName = text.Text;
                            linkWindow.Url = NMRichTextConverter.GetNMAttributes(hyperLink).Hyperlink;

                            var dialogResult = linkWindow.ShowDialog();
                            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                            {
                                NMTextAttributes attributes = new NMTextAttributes();
                                attributes.Hyperlink = linkWindow.Url;

                                if (!string.IsNullOrEmpty(attributes.Hyperlink))
                                {
                                    NMRichTextConverter.GetNMAttributes(hyperLink).Hyperlink = attributes.Hyperlink;
                                    hyperLink.Uri = attributes.Hyperlink;
                                }
                                else
                                {
                                    RichTextBoxRemoveLink(hyperLink);
                                }

                                face.Save();
                            }
                            // Collapses any remaining selection to its end after the dialog.
                            if (!(face.EditTextBox.Selection.IsEmpty))
                                face.EditTextBox.Selection.Select(face.EditTextBox.Selection.End, face.EditTextBox.Selection.End);
                            continue;
                        }
                        if (!face.EditTextBox.Selection.IsEmpty)
                        {
                            linkWindow.DisplayName = face.EditTextBox.Selection.Text;
                            var dialogResult = linkWindow.ShowDialog();
                            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                            {
                                // Creates the link
                                NMTextAttributes attributes = new NMTextAttributes();
                                attributes.Hyperlink = linkWindow.Url;

                                var startPointer = face.EditTextBox.Selection.Start;
                                var endPointer = face.EditTextBox.Selection.End;

                                hyperLink = new NMHyperlink(startPointer, endPointer);

                                // The caret is placed after the new link before it is tagged and
                                // saved.
                                face.EditTextBox.Selection.Select(endPointer, endPointer);
                                hyperLink.Tag = attributes;
                                hyperLink.Uri = attributes.Hyperlink;

                                face.Save();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unwraps a link: each child inline moves, in order, in front of the link in its parent
        /// collection, and then the empty link is removed. ToArray snapshots the children because
        /// the loop removes them.
        /// </summary>
        void RichTextBoxRemoveLink(NMHyperlink element)
        {
            foreach (var item in element.Inlines.ToArray())
            {
                element.Inlines.Remove(item);
                element.SiblingInlines.InsertBefore(element, item);
            }

            element.SiblingInlines.Remove(element);
        }

        /// <summary>
        /// Looks only at the direct inlines of the start's paragraph, so links nested inside other
        /// inlines are not found. Returns the first NMHyperlink that lies wholly inside the range
        /// or wholly contains it. Example: for a caret inside a link, the first test fails, start ≥
        /// link start passes, and end ≤ link end returns the link.
        /// </summary>
        NMHyperlink RichTextBoxFindHyperLink(RichTextBox rtb)
        {
            TextPointer start = rtb.Selection.IsEmpty ? rtb.CaretPosition : rtb.Selection.Start;
            TextPointer end = rtb.Selection.IsEmpty ? rtb.CaretPosition : rtb.Selection.End;

            Paragraph paragraph = start.Paragraph;
            if (paragraph == null)
                return null;

            foreach (Inline search in paragraph.Inlines.ToArray())
            {
                NMHyperlink link = search as NMHyperlink;
                if (link == null)
                    continue;

                if (link.ElementStart.CompareTo(start) >= 0 && link.ElementEnd.CompareTo(end) <= 0)
                    return link;
                if (start.CompareTo(link.ElementStart) < 0)
                    continue;
                if (end.CompareTo(link.ElementEnd) <= 0)
                    return link;
            }
            return null;
        }

        /// <summary>
        /// Adds nothing to the document. It returns true when the selection has exactly one end
        /// within a link of the start's paragraph, which makes AddHyperlink_Executed skip the item.
        /// </summary>
        bool RichTextBoxAddHyperlink(RichTextBox rtb)
        {
            if (rtb.Selection.IsEmpty)
                return false;

            TextPointer start = rtb.Selection.Start;
            TextPointer end = rtb.Selection.End;

            Paragraph paragraph = start.Paragraph;
            if (paragraph == null)
                return false;

            foreach (Inline search in paragraph.Inlines.ToArray())
            {
                NMHyperlink link = search as NMHyperlink;
                if (link == null)
                    continue;

                // Bounds are inclusive, so an end exactly on a link edge counts as inside.
                // Example: start inside a link and end after it → true; both inside → false; a
                // selection enclosing a whole link → neither inside, and the search goes on.
                bool startIn = start.CompareTo(link.ElementStart) >= 0 &&
                    start.CompareTo(link.ElementEnd) <= 0;
                bool endIn = end.CompareTo(link.ElementStart) >= 0 &&
                    end.CompareTo(link.ElementEnd) <= 0;
                if (startIn && endIn)
                    return false;
                if (startIn || endIn)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only targets with an open box are indented, through the box's built-in command with this
        /// binding taken off around it; no undo group is opened. Disabled boxes are saved
        /// afterwards.
        /// </summary>
        void IncreaseIndentation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var face in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (face.EditTextBox == null) continue;
                using (face.EditTextBox.DeclareChangeBlock())
                {
                    var command = bindings[EditingCommands.IncreaseIndentation];
                    face.EditTextBox.CommandBindings.Remove(command);
                    EditingCommands.IncreaseIndentation.Execute(null, face.EditTextBox);
                    face.EditTextBox.CommandBindings.Add(command);
                }
                if (!face.EditTextBox.IsEnabled)
                    face.Save();
            }
        }

        /// <summary>
        /// Mirror of IncreaseIndentation_Executed for the decrease command.
        /// </summary>
        void DecreaseIndentation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var face in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
            {
                if (face.EditTextBox == null) continue;
                using (face.EditTextBox.DeclareChangeBlock())
                {
                    var command = bindings[EditingCommands.DecreaseIndentation];
                    face.EditTextBox.CommandBindings.Remove(command);
                    EditingCommands.DecreaseIndentation.Execute(null, face.EditTextBox);
                    face.EditTextBox.CommandBindings.Add(command);
                }
                if (!face.EditTextBox.IsEnabled)
                    face.Save();
            }
        }

        /// <summary>
        /// Preview handling runs before the color check, so a non-NMColor parameter still attaches
        /// the preview binding. Targets without a box get the underline-color attribute through the
        /// local undo manager. Boxes with a uniform, non-empty selection get their underline
        /// decorations re-penned with a new Pen carrying only the brush.
        /// </summary>
        void SetUnderlineColor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var topicNode = selectedItems.Value.FirstOrDefault();
            if (topicNode == null || !topicNode.IsAvailableForTextEditing) return;

            PrepareForPreview(e);
            var color = CommandTool.GetParameter(e) as NMColor;
            if (color == null) return;

            var texts = selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing);
            foreach (var item in texts)
            {
                if (item.TopicNode.Topic == null) continue;

                if (item.EditTextBox == null) SetUnderlineColor(item, color, LocalUndoManager);
                else if (!(item.EditTextBox.Selection.IsEmpty))
                {
                    var val = item.EditTextBox.Selection.GetPropertyValue(
                        Inline.TextDecorationsProperty);
                    if (val != null && val is TextDecorationCollection)
                    {
                        TextDecorationCollection selectedRun = ((TextDecorationCollection)val).Clone();
                        foreach (var dec in selectedRun)
                        {
                            if (dec.Location == TextDecorationLocation.Underline)
                            {
                                dec.Pen = new System.Windows.Media.Pen
                                {
                                    Brush = new System.Windows.Media.SolidColorBrush(
                                        color.GetColor(item.TopicNode.Map.ColorSet))
                                };
                            }
                        }

                        using (item.EditTextBox.DeclareChangeBlock())
                        {
                            item.EditTextBox.Selection.ApplyPropertyValue(
                                Inline.TextDecorationsProperty,
                                selectedRun);

                            foreach (var run in GetTextSelectionRuns(item.EditTextBox))
                            {
                                NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                                var tmp = attributes.Clone();
                                UndoManager.Add(this.LocalUndoManager, () =>
                                {
                                    run.Tag = tmp.Clone();
                                });

                                attributes.UnderlineColor = color.StringValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attribute 27890 receives color.StringValue on all elements, recorded in mgr.
        /// </summary>
        void SetUnderlineColor(INMTextFormatEditTarget topicNode, NMColor color, UndoManager mgr)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(27890), color.StringValue, topicNode, mgr);
        }

        /// <summary>
        /// Opens the undo group on the first selected item even if that item is not available.
        /// Targets without a box get the alignment attribute in NMText; open boxes run the built-in
        /// command.
        /// </summary>
        void AlignCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    if (item.EditTextBox == null)
                    {
                        AlignCenterOnTarget(item);
                        continue;
                    }

                    using (item.EditTextBox.DeclareChangeBlock())
                    {
                        var command = bindings[EditingCommands.AlignCenter];
                        item.EditTextBox.CommandBindings.Remove(command);
                        EditingCommands.AlignCenter.Execute(null, item.EditTextBox);
                        item.EditTextBox.CommandBindings.Add(command);
                    }
                }
            }
        }

        void AlignJustify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    if (item.EditTextBox == null)
                    {
                        AlignJustifyOnTarget(item);
                        continue;
                    }

                    using (item.EditTextBox.DeclareChangeBlock())
                    {
                        var command = bindings[EditingCommands.AlignJustify];
                        item.EditTextBox.CommandBindings.Remove(command);
                        EditingCommands.AlignJustify.Execute(null, item.EditTextBox);
                        item.EditTextBox.CommandBindings.Add(command);
                    }
                }
            }
        }

        void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    if (item.EditTextBox == null)
                    {
                        AlignLeftOnTarget(item);
                        continue;
                    }

                    // twisted keeps the box's original IsEnabled. A disabled box is enabled for
                    // the built-in command and disabled again afterwards; among the align
                    // handlers, only AlignLeft does this.
                    bool twisted = item.EditTextBox.IsEnabled;
                    if (!twisted) item.EditTextBox.IsEnabled = true;
                    using (item.EditTextBox.DeclareChangeBlock())
                    {
                        var command = bindings[EditingCommands.AlignLeft];
                        item.EditTextBox.CommandBindings.Remove(command);
                        EditingCommands.AlignLeft.Execute(null, item.EditTextBox);
                        item.EditTextBox.CommandBindings.Add(command);
                    }

                    if (!twisted) item.EditTextBox.IsEnabled = false;
                }
            }
        }

        void AlignRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                {
                    if (item.EditTextBox == null)
                    {
                        AlignRightOnTarget(item);
                        continue;
                    }

                    using (item.EditTextBox.DeclareChangeBlock())
                    {
                        var command = bindings[EditingCommands.AlignRight];
                        item.EditTextBox.CommandBindings.Remove(command);
                        EditingCommands.AlignRight.Execute(null, item.EditTextBox);
                        item.EditTextBox.CommandBindings.Add(command);
                    }
                }
            }
        }

        /// <summary>
        /// Attribute 28426 gets XmlHelper's string for the alignment on every element, assigned
        /// directly without the local undo manager.
        /// </summary>
        internal void AlignCenterOnTarget(INMTextFormatEditTarget topicNode)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(28426),
                XmlHelper.GetStringValue(TextAlignment.Center),
                topicNode);
        }

        internal void AlignRightOnTarget(INMTextFormatEditTarget topicNode)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(28426),
                XmlHelper.GetStringValue(TextAlignment.Right),
                topicNode);
        }

        internal void AlignLeftOnTarget(INMTextFormatEditTarget topicNode)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(28426),
                XmlHelper.GetStringValue(TextAlignment.Left),
                topicNode);
        }

        /// <summary>
        /// Justify writes resource 25038 instead of an XmlHelper-formatted TextAlignment.
        /// </summary>
        internal void AlignJustifyOnTarget(INMTextFormatEditTarget topicNode)
        {
            SetSingleAttribute(ResourceStrings.GetDecodedString(28426),
                ResourceStrings.GetDecodedString(25038),
                topicNode);
        }

        /// <summary>
        /// Acts only when the parameter is a boxed float; a double or a string returns before
        /// preview handling.
        /// </summary>
        void FontSizeCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object fontSize = CommandTool.GetParameter(e);
            if (!(fontSize is float))
                return;

            PrepareForPreview(e);
            float f = (float)fontSize;
            foreach (var item in this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing))
                EditTopicBoxSetFontSize(item, f);
        }

        /// <summary>
        /// Enabled from the first item, reporting GetCurrentFontSize for it and the local undo
        /// manager.
        /// </summary>
        void FontSizeCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var topicNode = this.selectedItems.Value.FirstOrDefault();
            e.CanExecute = topicNode == null ? false : topicNode.IsAvailableForTextEditing;
            if (!e.CanExecute) return;

            CommandTool.SetValue(e, GetCurrentFontSize(topicNode));

            CommandTool.SetUndoSource(e, this.LocalUndoManager);
        }

        /// <summary>
        /// With a box, this is the selection's size, or null when mixed (UnsetValue is not a
        /// double). Without one, it is the size common to all elements, and a second, different
        /// size returns null. Example: 12,12 → 12; 12,14 → null; absent,12 → 12; 12,absent → null.
        /// With no size anywhere, it returns the target's FontSize.
        /// </summary>
        internal double? GetCurrentFontSize(INMTextFormatEditTarget e)
        {
            RichTextBox feb = e.EditTextBox;

            if (feb != null)
                return feb.Selection.GetPropertyValue(TextElement.FontSizeProperty) as double?;

            XElement _newRoot = new XElement(e.TopicNode.Topic.NMText);
            double? x = null;
            foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                double? s = GetAttribute(ele, ResourceStrings.GetDecodedString(28464), (double?)null);
                if (x != s)
                {
                    if (!x.HasValue)
                        x = s;
                    else
                        return null;
                }
            }

            if (x.HasValue)
                return x;

            return e.FontSize;
        }

        /// <summary>
        /// Without a box, the float is written to the size attribute (28464) of every element and
        /// stored through the local undo manager. With one, the size is applied to the selection as
        /// a double, and each Run records undo and its FontSize string.
        /// </summary>
        private void EditTopicBoxSetFontSize(INMTextFormatEditTarget topicNode, float size)
        {
            if (topicNode.EditTextBox == null)
            {
                XElement _newRoot = new XElement(topicNode.TopicNode.Topic.NMText);

                foreach (XElement ele in _newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
                    SetAttribute(ele, ResourceStrings.GetDecodedString(28464), (object)size);

                topicNode.SetNMTextWithUndo(this.LocalUndoManager, _newRoot);
                return;
            }

            using (topicNode.EditTextBox.DeclareChangeBlock())
            {
                topicNode.EditTextBox.Selection.ApplyPropertyValue(
                    TextElement.FontSizeProperty,
                    (double)size);


                foreach (var run in GetTextSelectionRuns(topicNode.EditTextBox))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);

                    NMTextAttributes undo = attributes.Clone();
                    UndoManager.Add(this.LocalUndoManager, () =>
                    {
                        run.Tag = undo.Clone();
                    });

                    attributes.FontSize = XmlHelper.GetStringValue(size);
                }
            }
        }

        /// <summary>
        /// Both step commands group their changes under the first item's TopicNode and process
        /// every available item.
        /// </summary>
        void DecreaseFontSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing).ForEach(DecreaseFontSize);
            }
        }


        void IncreaseFontSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.selectedItems.Value.IsEmpty()) return;
            using (UndoManager.BeginGroup(this.selectedItems.Value.First().TopicNode))
            {
                this.selectedItems.Value.Where(tn => tn.IsAvailableForTextEditing).ForEach(IncreaseFontSize);
            }
        }

        /// <summary>
        /// In a box, the built-in command picks the new size; afterwards each Run's FontSize
        /// attribute is rewritten from the size the Run actually has. No undo actions are added to
        /// the local manager here.
        /// </summary>
        private void DecreaseFontSize(INMTextFormatEditTarget topicNode)
        {
            var feb = topicNode.EditTextBox;
            if (feb == null)
            {
                DecreaseFontSizeOnTarget(topicNode);
                return;
            }

            using (feb.DeclareChangeBlock())
            {
                var command = bindings[EditingCommands.DecreaseFontSize];
                feb.CommandBindings.Remove(command);
                EditingCommands.DecreaseFontSize.Execute(null, feb);
                feb.CommandBindings.Add(command);

                foreach (var run in GetTextSelectionRuns(feb))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                    attributes.FontSize = XmlHelper.GetStringValue(run.FontSize);
                }
            }
        }

        private void IncreaseFontSize(INMTextFormatEditTarget topicNode)
        {
            var feb = topicNode.EditTextBox;
            if (feb == null)
            {
                IncreaseFontSizeOnTarget(topicNode);
                return;
            }

            using (feb.DeclareChangeBlock())
            {
                var command = bindings[EditingCommands.IncreaseFontSize];
                feb.CommandBindings.Remove(command);
                EditingCommands.IncreaseFontSize.Execute(null, feb);
                feb.CommandBindings.Add(command);

                foreach (var run in GetTextSelectionRuns(feb))
                {
                    NMTextAttributes attributes = NMTextAttributes.GetNMAttributes(run);
                    attributes.FontSize = XmlHelper.GetStringValue(run.FontSize);
                }
            }
        }

        /// <summary>
        /// Steps every element down by 1 from its own size, using the target's FontSize where an
        /// element has none.
        /// </summary>
        internal void DecreaseFontSizeOnTarget(INMTextFormatEditTarget topicNode)
        {
            IncreaseFontSize(topicNode.TopicNode, -1d, topicNode.FontSize);
        }

        internal void IncreaseFontSizeOnTarget(INMTextFormatEditTarget topicNode)
        {
            IncreaseFontSize(topicNode.TopicNode, 1d, topicNode.FontSize);
        }

        /// <summary>
        /// Each element is shifted from its own size, so differences between elements are kept.
        /// Example: with step 1 and default 10, an element without the attribute becomes 11 and one
        /// at 14 becomes 15. The new text is assigned directly to the Topic.
        /// </summary>
        public static void IncreaseFontSize(TopicNode topicNode, double step, double currentDefaultSize)
        {
            XElement newRoot = new XElement(topicNode.Topic.NMText);
            foreach (XElement element in newRoot.XPathSelectElements(ResourceStrings.GetDecodedString(27657)))
            {
                double oldSize = GetAttribute(element, ResourceStrings.GetDecodedString(28464), currentDefaultSize);
                SetAttribute(element, ResourceStrings.GetDecodedString(28464), (object)(oldSize + step));
            }
            topicNode.Topic.NMText = newRoot;
        }
    }
}
