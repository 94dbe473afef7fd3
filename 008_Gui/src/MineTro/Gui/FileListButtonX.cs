/*
 * A drop-down button that collects file paths from an open-file dialog and stores each path in the
 * Tag of its own sub-item. When the button holds no items, a click opens the dialog. After the
 * first batch, the drop-down lists a "select more" command, a "remove all" command and then one
 * item per file. Each file item has a nested remove command. Every change to the list goes through
 * OnFileNamesChanged, which shows a file count in the caption and raises FileNamesChanged with the
 * paths read back from the Tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using MineTro.Common;
using System.IO;
using DevComponents.DotNetBar.Controls;
using System.Windows;
using MineTro.Utils;

namespace MineTro.GUI
{
    public class FileListButtonX :
        ButtonX
    {
        /// <summary>
        /// Caption saved before it is replaced by the file count, so it can be put back when the
        /// list becomes empty.
        /// </summary>
        private string _text;

        public FileListButtonX()
        {
            InitializeComponent();
            // Clicking does not open the drop-down by itself; OnClick decides whether to show the
            // dialog.
            AutoExpandOnClick = false;
        }

        public FileListButtonX(IContainer container)
        {
            // Required for Windows.Forms Class Composition Designer support
            container.Add(this);

            InitializeComponent();
        }

        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            // The dialog opens only while the button holds no items; once files exist, a click
            // leaves the drop-down to the base button.
            if (SubItems.Count == 0)
            {
                SelectFiles();
            }
        }

        private void SelectFiles()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.RestoreDirectory = true;
                dlg.ValidateNames = true;
                dlg.CheckFileExists = true;
                // Several files can be picked at once, and each must exist.
                dlg.Multiselect = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Cancelling the dialog leaves the list as it was and raises no change event.
                    this.SelectFileNames(dlg.FileNames);
                }
            }
        }

        private void SelectFileNames(string[] fileNames)
        {
            List<ButtonItem> items = new List<ButtonItem>();
            foreach (string fileName in fileNames)
            {
                ButtonItem item = new ButtonItem();
                item.Tag = fileName;
                string shortName = Path.GetFileName(fileName);
                // A name longer than 15 characters keeps its first 12 and gains "...", so a
                // 20-character name shows as 15 characters; the full path stays in Tag.
                if (shortName.Length > 15)
                {
                    shortName = shortName.Substring(0, 12) + "...";
                }
                item.Text = shortName;
                ButtonItem removeItem = new ButtonItem();
                removeItem.Text = MsgStr.Remove;
                removeItem.Click += new EventHandler(removeButton_Click);
                // The remove command is nested under its file item; removeButton_Click uses this
                // nesting to find which file to drop.
                item.SubItems.Add(removeItem);
                items.Add(item);
            }
            if (items.Count > 0)
            {
                // The two commands are added only on the first batch, so they always sit at
                // positions 0 and 1, ahead of every file item.
                if (SubItems.Count == 0)
                {
                    ButtonItem selectItem = new ButtonItem();
                    selectItem.Text = MsgStr.SelectFiles;
                    selectItem.Click += new EventHandler(selectMore_Click);
                    SubItems.Add(selectItem);
                    ButtonItem removeItem = new ButtonItem();
                    removeItem.Text = MsgStr.RemoveAll;
                    removeItem.Click += new EventHandler(removeAll_Click);
                    SubItems.Add(removeItem);
                }
                // Each new batch starts with a separator line in the drop-down.
                items[0].BeginGroup = true;                
                SubItems.AddRange(items.ToArray());
            }
            // This runs even when no items were added, so the setter with an empty array still
            // clears the list and raises the event.
            RecalcLayout();
            OnFileNamesChanged();
        }

        void removeAll_Click(object sender, EventArgs e)
        {
            // The two commands are cleared too, so the next click opens the dialog again.
            SubItems.Clear();
            RecalcLayout();
            OnFileNamesChanged();
        }

        void selectMore_Click(object sender, EventArgs e)
        {
            SelectFiles();
        }

        void removeButton_Click(object sender, EventArgs e)
        {
            if (sender is ButtonItem)
            {
                ButtonItem t = (sender as ButtonItem);
                if (t.Parent != null && t.Parent.Parent != null)
                {
                    // The sender's parent is the file item, and that item's parent is the
                    // container that holds it.
                    BaseItem parent = t.Parent.Parent;
                    parent.SubItems.Remove(t.Parent);
                    // A count of 2 means only the two commands remain, so they are cleared as
                    // well.
                    if (SubItems.Count == 2) // last entry removed; remove more and remove all
                    {
                        SubItems.Clear();
                    }
                    RecalcLayout();
                    OnFileNamesChanged();
                }
            }
        }

        public string[] FileNames
        {
            get
            {
                List<string> fileNames = new List<string>();
                foreach (BaseItem item in SubItems)
                {
                    // The commands have no Tag, so only file items add paths. A file picked twice
                    // appears twice.
                    if (item.Tag != null && item.Tag is string)
                    {
                        string fileName = item.Tag as string;
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            fileNames.Add(fileName);
                        }
                    }
                }
                return fileNames.ToArray();
            }
            set
            {
                // Any existing items are cleared before the new paths are added, so this replaces
                // the list rather than appending to it.
                this.SubItems.Clear();
                SelectFileNames(value);
            }
        }

        public event EventHandler<GenericEventArgs<string[]>> FileNamesChanged;

        protected virtual void OnFileNamesChanged()
        {
            if (FileNames.Length > 0)
            {
                if (string.IsNullOrEmpty(_text))
                {
                    _text = this.Text;
                }
                // For example, with 3 files the caption becomes MsgStr.XFiles formatted with 3.
                this.Text = string.Format(MsgStr.XFiles, FileNames.Length);
            }
            else if (_text != null)
            {
                this.Text = _text;
            }

            if (FileNamesChanged != null)
            {
                FileNamesChanged(this, new GenericEventArgs<string[]>(FileNames));
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
