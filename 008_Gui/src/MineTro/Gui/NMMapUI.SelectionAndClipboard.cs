namespace MineTro.GUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using MineTro.Data;
    using MineTro.Data.Graphics;
    using MineTro.Data.Utils;
    using MineTro.Utils;

    using Clipboard = System.Windows.Forms.Clipboard;
    using DataObject = System.Windows.Forms.DataObject;
    using Document = PowerGui.Text.Document;
    using IDataObject = System.Windows.Forms.IDataObject;

    /// <summary>
    /// An expansion of the class <see cref="NMMap" /> to hold methods and properties relevant to the GUI.
    /// </summary>
    public partial class NMMapUI : IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
    {
        #region Visualisation

        /// <summary>
        /// Handles the "Create Linked Image" command.
        /// </summary>
        public void CreateLinkedImage()
        {
            if (this.Map == null)
            {
                return;
            }

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.RestoreDirectory = true;
                ofd.Filter = ImageUtil.ImageFilter;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                Image image = ImageUtil.GetImage(ofd.FileName);
                SizeF imageSize = ImageUtil.GetPointSize(image);
                float imageWidth = imageSize.Width;
                float imageHeight = imageSize.Height;
                image.Dispose();

                byte[] imageData = File.ReadAllBytes(ofd.FileName);

                using (MineTro.Utils.UndoManager.BeginGroup(this.Map, MsgStr.CreateLinkedGraphics))
                {
                    this.Map.Document.AttachedGraphicClassIdentifier = MineTro.Data.GRAPHIC_CLASS.IMAGE;

                    List<NMGraphic> graphics = new List<NMGraphic>();
                    foreach (NMMapBranch branch in this.SelectedBranches)
                    {
                        RectangleF graphicBounds = branch.BranchBounds;
                        graphicBounds.Location = new PointF(
                                                            graphicBounds.Location.X
                                                            - (imageWidth - graphicBounds.Size.Width) / 2,
                                                            graphicBounds.Location.Y
                                                            - (imageHeight - graphicBounds.Size.Height) / 2);
                        graphicBounds.Size = new SizeF(imageWidth, imageHeight);
                        graphics.Add(
                                     branch.CreateLinkedGraphic(
                                                                MineTro.Data.GRAPHIC_CLASS.IMAGE,
                                                                graphicBounds,
                                                                imageData));
                    }

                    this.GraphicsSelection.SelectExclusive(graphics);
                }
            }
        }

        #endregion Visualisation

        #region Selection

        /// <summary>
        /// Selects the descendants of currently selected branches.
        /// </summary>
        public void SelectDescendants()
        {
            this.GraphicsSelection.BeginSuspendChangedEvents();
            try
            {
                foreach (NMMapBranch branch in this.SelectedBranches)
                {
                    this.SelectDescendants(branch.Children);
                }
            }
            finally
            {
                this.GraphicsSelection.EndSuspendChangedEvents();
            }
        }

        /// <summary>
        /// Selects the specified branches' descendants recursively.
        /// </summary>
        /// <param name="branches"> The branches. </param>
        public void SelectDescendants(IEnumerable<NMMapBranch> branches)
        {
            if (branches == null)
            {
                return;
            }

            this.GraphicsSelection.BeginSuspendChangedEvents();
            try
            {
                foreach (NMMapBranch branch in branches)
                {
                    this.GraphicsSelection.Select(new NMGraphic[] { branch.EnclosedTextArea });
                    this.SelectDescendants(branch.Children);
                }
            }
            finally
            {
                this.GraphicsSelection.EndSuspendChangedEvents();
            }
        }

        /// <summary>
        /// Selects the siblings of currently selected branches.
        /// </summary>
        public void SelectSiblings()
        {
            this.SelectSiblings(this.SelectedBranches);
        }

        /// <summary>
        /// Selects the siblings of all of the specified branches.
        /// </summary>
        /// <param name="branches"> The branches. </param>
        public void SelectSiblings(IEnumerable<NMMapBranch> branches)
        {
            if (branches == null)
            {
                return;
            }

            this.GraphicsSelection.BeginSuspendChangedEvents();
            try
            {
                foreach (NMMapBranch branch in branches)
                {
                    if (branch.Parent != null)
                    {
                        foreach (NMMapBranch b in branch.Parent.Children)
                        {
                            this.GraphicsSelection.Select(new NMGraphic[] { b.EnclosedTextArea });
                        }    
                    }
                    
                }
            }
            finally
            {
                this.GraphicsSelection.EndSuspendChangedEvents();
            }
        }

        #endregion Selection

        /// <summary>
        /// The temp link line representing the link that is being dragged to its destination.
        /// </summary>
        public TempLinkLine TempLinkLine
        {
            get
            {
                return this._tempLinkLine;
            }

            set
            {
                if (this._tempLinkLine == value)
                {
                    return;
                }

                if (this._tempLinkLine != null)
                {
                    this._tempLinkLine.Dispose();
                }

                this._tempLinkLine = value;
            }
        }

        #region Clipboard

        /// <summary>
        /// Handles the "Cut" command.
        /// </summary>
        public void Cut()
        {
            if (this.Map == null)
            {
                return;
            }

            if (this.SelectedGraphics.Length != 1)
            {
                return;
            }

            using (this.Map.UndoManager.BeginGroup(MsgStr.Cut))
            {
                this.Copy();
                this.DeleteSelectedGraphics();
            }
        }

        /// <summary>
        /// Handles the "Copy" command.
        /// </summary>
        public void Copy()
        {
            ICollection<NMGraphic> selectedGraphics = this.SelectedGraphics;
            if (selectedGraphics == null || selectedGraphics.Count != 1)
            {
                return;
            }

            NMGraphic copyTarget = null;
            foreach (NMGraphic selectedGraphic in selectedGraphics)
            {
                copyTarget = selectedGraphic;
            }

            IDataObject io = new DataObject();

            if (copyTarget.Branch.AttachedGraphics.Contains(copyTarget))
            {
                // its a graphic
                io.SetData(NMDataTypes.XmlGraphic, copyTarget.XmlCopy());
            }
            else
            {
                // its a branch
                io.SetData(NMDataTypes.XmlMapBranch, copyTarget.Branch.XmlCopy());

                MineTro.Data.TX_INCL teo = MineTro.Data.TX_INCL.BR_TEXT;
                teo |= MineTro.Data.TX_INCL.LONG_TEXT;
                teo |= MineTro.Data.TX_INCL.ATTACHED_GR_TEXT;
                teo |= MineTro.Data.TX_INCL.SW_SCRIPT;
                teo |= MineTro.Data.TX_INCL.HIDDEN;
                Document doc = copyTarget.Branch.ToTextDocument(new TextExportOption(teo));
                PowerGui.Text.DocExchange.GetData(io, doc);
            }


            Clipboard.SetDataObject(io);
        }

        /// <summary>
        /// Determines whether this instance is able to copy.
        /// </summary>
        /// <returns>
        ///     <c> true </c> if this instance can copy; otherwise, <c> false </c> .
        /// </returns>
        public Boolean CanCopy()
        {
            if (this.GraphicsSelection.Count != 1)
            {
                return false;
            }

            return true;
        }

        #endregion Clipboard

        public Boolean IsEditing
        {
            get 
            {
                return this.EditingTextArea != null;
            }
        }

        public Boolean HasBranchSelection
        {
            get
            {
                return this.SelectedBranches.Length > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ds the root is selected.
        /// </summary>
        /// <value> <c>true</c> if the map root is selected; otherwise, <c>false</c>. </value>
        public Boolean IsRootSelected
        {
            get
            {
                foreach (NMMapBranch selectedBranch in this.SelectedBranches)
                {
                    if (selectedBranch.IsRoot)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public Boolean HasGraphicSelection
        {
            get
            {
                return this.GraphicsSelection.Count > 0;
            }
        }
    }
}
