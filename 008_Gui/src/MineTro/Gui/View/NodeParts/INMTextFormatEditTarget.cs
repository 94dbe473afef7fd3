/*
 * Describes a target for editing a topic node's text: it exposes a rich text box, an automatic
 * color resolver and its font family, size, weight and style, and takes replacement text as an
 * XElement together with an undo manager.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MineTro.Data;
using System.Windows.Controls;
using System.Xml.Linq;
using MineTro.Utils;

namespace MineTro.Gui.View.NodeParts
{
    public interface INMTextFormatEditTarget
    {
        System.Windows.Controls.RichTextBox EditTextBox { get; }
        IAutomaticColorResolver AutomaticColorResolver { get; }

        bool IsAvailableForTextEditing { get; }
        TopicNode TopicNode { get; }

        void SetNMTextWithUndo(UndoManager undoManager, XElement nmText);
        void ForceUpdate();
        void Save();

        FontFamily FontFamily { get;}
        Double FontSize { get;}
        FontWeight FontWeight { get;}
        FontStyle FontStyle { get; }

    }
}
