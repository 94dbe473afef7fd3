/*
 * Turns a document of the older format (the tar.gz package that NMDocumentImport reads into an
 * NMMapsDoc) into a current document. Each older map becomes a map whose topics follow the older
 * branches, with their texts and notes, and the result is saved as a current package. The window
 * runs it when a file it opens needs an upgrade, and after an import that wrote the older format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Extensibility;

namespace MineTro.MainApplication.ImportExport
{
    /// <summary>
    /// Converts a file of the older format to a .minetro file.
    /// </summary>
    public class UpgradeConverter : IFileConverter
    {
        private volatile bool _cancelled;

        /// <summary>
        /// Event triggered when a map has been converted.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <inheritdoc select="summary"/>
        public string Title
        {
            get { return LocalizeStringExtension.Localize("upgrade_format_title"); }
        }

        /// <inheritdoc select="summary"/>
        public string Description
        {
            get { return LocalizeStringExtension.Localize("upgrade_format_description"); }
        }

        /// <inheritdoc select="summary"/>
        public UIElement CreateIcon()
        {
            return null;
        }

        /// <inheritdoc select="summary"/>
        public string FriendlyFileFormatName
        {
            get { return "MineTro (older format)"; }
        }

        /// <summary>
        /// None: older documents carry the document's own extension and reach this converter
        /// through the window's upgrade check, not through an extension.
        /// </summary>
        public IEnumerable<string> FileExtensions
        {
            get { return new string[0]; }
        }

        /// <inheritdoc select="summary"/>
        public bool IsAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Stops the conversion after the map being converted; nothing is written then.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
        }

        /// <inheritdoc select="summary"/>
        public void Convert(string input, string output)
        {
            _cancelled = false;
            var document = new Document();
            using (NMMapsDoc older = new NMDocumentImport().ImportDocument(input))
            {
                int count = older.Maps.Count;
                for (int i = 0; i < count; i++)
                {
                    if (_cancelled)
                    {
                        return;
                    }

                    NMMap olderMap = older.Maps[i];
                    var map = new Map(ToTopicNode(olderMap.Root));
                    if (!string.IsNullOrEmpty(olderMap.MapName))
                    {
                        map.Name = olderMap.MapName;
                    }

                    document.AddMap(map);
                    ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100 * (i + 1) / count, null));
                }
            }

            using (FileStream stream = File.Create(output))
            {
                document.SaveDocument(stream);
            }
        }

        /// <summary>
        /// A topic node with the branch's text and notes, and one sub-topic for each child branch.
        /// </summary>
        private static TopicNode ToTopicNode(NMMapBranch branch)
        {
            var topic = new Topic(branch.EnclosedTextArea.Text.String);
            string[] notes = branch.BranchNotes.Select(note => note.Text.String).Where(text => !string.IsNullOrEmpty(text)).ToArray();
            if (notes.Length > 0)
            {
                topic.Notes = ToNotes(string.Join("\n", notes).Split('\n').Select(line => line.TrimEnd('\r')).ToList());
            }

            var node = new TopicNode(topic);
            foreach (NMMapBranch child in branch.Children)
            {
                node.AddTopicNode(ToTopicNode(child));
            }

            return node;
        }

        /// <summary>
        /// Notes as the notes editor writes them: one paragraph a line, each but the last closed
        /// by a line break.
        /// </summary>
        private static XElement ToNotes(List<string> lines)
        {
            List<XElement> paragraphs = lines.Select(line => new XElement("Para", line)).ToList();
            paragraphs.Take(paragraphs.Count - 1).ToList().ForEach(paragraph => paragraph.Add(new XElement("crlf")));
            return new XElement(Topic.NotesProperty.XmlElementName,
                new XElement("Paragraphs", new XAttribute(XNamespace.Xml + "space", "preserve"), paragraphs));
        }
    }
}
