using System;
using System.Windows.Forms;
using WinFormsApplication = System.Windows.Forms.Application;
using DataFormats = System.Windows.Forms.DataFormats;
using Environment = System.Environment;
using MessageBox = System.Windows.Forms.MessageBox;
using WinFormsUserControl = System.Windows.Forms.UserControl;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using MineTro.Utils;
using MineTro.Data;
using MineTro.GUI.ImportExports;
using Orientation = System.Windows.Controls.Orientation;
using System.Windows.Media;

using SD = System.Drawing;
using Color = System.Windows.Media.Color;
using PowerGui.Text;
using MineTro.Wpf;
using MineTro.Data.Graphics;
using NScribe;


namespace MineTro.GUI
{
	public partial class NMMapUI : IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
	{
		#region CommandBinding handler: Writing Direction

		private void SetWritingDirectionLTR(object sender, CanExecuteRoutedEventArgs e)
		{
			bool anyTextArea;
			BidiLevel val;
			bool isAll = CollectionHelper<NMGraphic>.AreAllSameValue(AllSelectedTextArea,
																											gr => gr is NMTextArea,
																											out anyTextArea,
																											gr => ((NMTextArea)gr).Text.BidiLevel,
																											out val);

			e.CanExecute = anyTextArea;

			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Map);
				CommandTool.SetIsChecked(e, isAll && val == BidiLevel.LeftToRight);
			}
		}

		private void SetWritingDirectionRTL(object sender, ExecutedRoutedEventArgs e)
		{
			using (UndoManager.BeginGroup(Map))
			{
				foreach (NMGraphic branch in AllSelectedTextArea)
				{
					if (branch is NMTextArea)
					{
						var textArea = branch as NMTextArea;
						textArea.Text.BidiLevel = BidiLevel.RightToLeft;
					}
				}
			}
		}


		private void SetWritingDirectionRTL(object sender, CanExecuteRoutedEventArgs e)
		{
			bool anyTextArea;
			BidiLevel val;
			bool isAll = CollectionHelper<NMGraphic>.AreAllSameValue(AllSelectedTextArea,
																											gr => gr is NMTextArea,
																											out anyTextArea,
																											gr => ((NMTextArea)gr).Text.BidiLevel,
																											out val);

			e.CanExecute = anyTextArea;

			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Map);
				CommandTool.SetIsChecked(e, isAll && val == BidiLevel.RightToLeft);
			}
		}
		#endregion CommandBinding handler: Writing Direction

        #region CommandBinding handler: Text Indicator
        private void IncreaseFontSize(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.IncreaseFontSize();
                    }
                }
            }
        }

        private void DecreaseFontSize(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.DecreaseFontSize();
                    }
                }
            }
        }

        #endregion
        #region CommandBinding handler: Tweak Text Indicator - 2013/11/05

        private void Kerning(object sender, ExecutedRoutedEventArgs e)
        {
            object newValue = CommandTool.GetParameter(e);

            if (newValue == null) { return; }

            float NewValue = NumericConverter.ConvertTo<float>(newValue);

            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.Kerning = NewValue;
                    }
                }
            }
        }

        private void Kerning(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                object Newvalue = CommandTool.GetParameter(e);
                if (Newvalue == null) { return; }

                float newValue = NumericConverter.ConvertTo<float>(Newvalue);

                float val;
                bool isAll = AllTextSame(ta => ta.Text.Kerning, out val);

                CommandTool.SetValue(e, isAll ? val : 0);
                CommandTool.SetIsChecked(e, isAll && Math.Abs(val - newValue) < 0.1f);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void Baseline(object sender, ExecutedRoutedEventArgs e)
        {
            object newValue = CommandTool.GetParameter(e);

            if (newValue == null) { return; }

            float NewValue = NumericConverter.ConvertTo<float>(newValue);

            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.Baseline = NewValue;
                    }
                }
            }
        }

        private void Baseline(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                object Newvalue = CommandTool.GetParameter(e);
                if (Newvalue == null) { return; }

                float newValue = NumericConverter.ConvertTo<float>(Newvalue);

                float val;
                bool isAll = AllTextSame(ta => ta.Text.Baseline, out val);

                CommandTool.SetValue(e, isAll ? val : 0);
                CommandTool.SetIsChecked(e, isAll && Math.Abs(val - newValue) < 0.1f);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void cmd_FontFamily(object sender, ExecutedRoutedEventArgs e)
        {
            string newValue = CommandTool.GetParameter(e) as string;

            if (newValue == null) { return; }

            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.FontFamily = newValue;
                    }
                }
            }
        }

        private void cmd_FontFamily(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                string newValue = CommandTool.GetParameter(e) as string;
                
                string val;
                bool isAll = AllTextSame(ta => ta.Text.FontFamily, out val);

                CommandTool.SetValue(e, isAll ? val : new PowerGui.Text.TextStyle().ActualFamily.Name);
                CommandTool.SetIsChecked(e, isAll && newValue == val);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void cmd_FontSize(object sender, ExecutedRoutedEventArgs e)
        {
            object newValue = CommandTool.GetParameter(e);

            if (!(newValue is float)) { return; }
            float NewValue = (float)newValue;

            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic branch in AllSelectedTextArea)
                {
                    if (branch is NMTextArea)
                    {
                        var textArea = branch as NMTextArea;
                        textArea.Text.FontSize = NewValue;
                    }
                }
            }
        }

        private void cmd_FontSize(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                float val;
                bool isAll = AllTextSame(ta => ta.Text.FontSize, (f0, f1) => Math.Abs(f0 - f1) < 0.1f ? 0 : 1, out val);

                CommandTool.SetValue(e, isAll ? val : 12);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        #endregion CommandBinding handler:Tweak Text Indicator

        #region CommandBinding handler: Z-ordering

        private void BringToFront(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic gra in LogicalSelectedGraphics)
                {
                    if (gra.CanAdjustZOrder)
                        gra.BringToFront();
                }
            }
        }

        private void SendToBack(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic gra in LogicalSelectedGraphics)
                {
                    if (gra.CanAdjustZOrder)
                        gra.SendToBack();
                }
            }
        }

        private void BringForward(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic gra in LogicalSelectedGraphics)
                {
                    if (gra.CanAdjustZOrder)
                        gra.BringForward();
                }
            }
        }

        private void SendBackward(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic gra in LogicalSelectedGraphics)
                {
                    if (gra.CanAdjustZOrder)
                        gra.SendBackward();
                }
            }
        }

        #endregion

        #region CommandBinding handler: Color

        private void command_SetFillColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object obj = CommandTool.GetParameter(e);
            if (!(obj is Color))
                return;

            Color col = (Color)obj;
            SD.Color winColor = SD.Color.FromArgb(col.A,col.R,col.G,col.B);

            using (UndoManager.BeginGroup())
            {
                foreach (var gr in LogicalSelectedGraphics)
                {
                    if (gr.CanDrawFill())
                        gr.FillColor = winColor;
                }
            }
        }

        private void command_SetFillColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            NMGraphic[] selectedGraphics = Array.FindAll(LogicalSelectedGraphics, gr => gr.IsVisible() && gr.CanDrawFill());

            var cpara = e.Parameter as CommandCanExecuteParameter;

            if (cpara != null)
            {
                SD.Color fillColor;
                if (!CollectionHelper<NMGraphic>.AreAllSameValue(selectedGraphics, gr => gr.InheritedFillColor(), out fillColor))
                    fillColor = Map.DefaultFillColor;
                cpara.ReturnValue = Color.FromArgb(fillColor.A, fillColor.R, fillColor.G, fillColor.B);
            }

            e.CanExecute = (selectedGraphics.Length > 0);

        }

        private void command_SetOutlineColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object obj = CommandTool.GetParameter(e);
            if (!(obj is Color))
                return;

            Color col = (Color)obj;
            SD.Color winColor = SD.Color.FromArgb(col.A, col.R, col.G, col.B);

            using (UndoManager.BeginGroup())
            {
                foreach (var gr in LogicalSelectedGraphics)
                {
                    if (gr.CanDrawStroke())
                        gr.StrokeColor = winColor;
                }
            }
        }

        private void command_SetOutlineColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            NMGraphic[] selectedGraphics = Array.FindAll(LogicalSelectedGraphics, gr => gr.IsVisible() && gr.CanDrawStroke());

            var cpara = e.Parameter as CommandCanExecuteParameter;

            if (cpara != null)
            {
                SD.Color outlineColor;
                if (!CollectionHelper<NMGraphic>.AreAllSameValue(selectedGraphics, gr => gr.InheritedStrokeColor(), out outlineColor))
                    outlineColor = Map.DefaultStrokeColor;
                cpara.ReturnValue = Color.FromArgb(outlineColor.A, outlineColor.R, outlineColor.G, outlineColor.B);
            }

            e.CanExecute = (selectedGraphics.Length > 0);
        }

        #endregion

        #region CommandBinding handler: ZoomAmount

        EventHandler zoomToFitEvent;
        public event EventHandler ZoomToFitEvent
        {
            add { zoomToFitEvent += value; }
            remove { zoomToFitEvent -= value; }
        }

        private void command_Zoom_exec(object sender, ExecutedRoutedEventArgs e)
        {
            var param = CommandTool.GetParameter(e);
            if (param is IConvertible)
            {
                Map.ZoomAmount = NumericConverter.ConvertTo<float>(param);
            }
            else if (zoomToFitEvent != null)
                zoomToFitEvent(this, EventArgs.Empty);
        }

        private void command_Zoom_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);

            if (e.CanExecute)
            {
                CommandTool.SetValue(e, Map.ZoomAmount);

                CommandTool.SetMinMax(e, 20, 500);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        #endregion

        EventHandler scaleToFitEvent;
        public event EventHandler ScaleToFitEvent
        {
            add { scaleToFitEvent += value; }
            remove { scaleToFitEvent -= value; }
        }

        public void command_Scale(object sender, ExecutedRoutedEventArgs e)
        {
            var param = CommandTool.GetParameter(e);
            if (param is IConvertible)
            {
                Map.ScaleAmount = NumericConverter.ConvertTo<float>(param);
            }
            else if (scaleToFitEvent != null)
                scaleToFitEvent(this, EventArgs.Empty);
        }

        public void command_Scale(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);

            if (e.CanExecute)
            {
                CommandTool.SetValue(e, Map.ScaleAmount);

                CommandTool.SetMinMax(e, 20, 500);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        #region handler: Picture

        private void command_SetShapePicture(object sender, ExecutedRoutedEventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = string.Format(MsgStr.OpenImageFileDialogFilter, MsgStr.file_AllFiles);
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;

                if (dlg.ShowDialog() != DialogResult.OK)
                    return;

                string fileName = dlg.FileName;
                SD.Image image = MineTro.Data.Utils.ImageUtil.GetImage(fileName);

                if (image != null)
                {
                    SD.SizeF imageSize = MineTro.Data.Utils.ImageUtil.GetPointSize(image);
                    if (imageSize.Width > 120 || imageSize.Height > 120)
                    {
                        float max2 = (imageSize.Width > imageSize.Height ? imageSize.Width : imageSize.Height);
                        imageSize.Width = imageSize.Width * 120.0f / max2;
                        imageSize.Height = imageSize.Height * 120.0f / max2;
                    }

                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        var img = new MineTro.Data.Graphics.NMImage();
                        img.Image = image;
                        img.Size = imageSize;
                        br.EnclosedImage = img;
                    }

                    foreach (NMGraphic gr in SelectedGraphics)
                    {
                        if (!gr.IsBranchGraphic && gr.CanHavePicture && gr is MineTro.Data.Graphics.NMImage)
                        {
                            MineTro.Data.Graphics.NMImage img = gr as MineTro.Data.Graphics.NMImage;
                            img.Image = image;
                            img.Size = imageSize;
                        }
                    }
                }
            }
        }

        private void command_RemoveShapePicture_exec(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMMapBranch br in SelectedBranches)
                {
                    br.EnclosedImage = null;
                }
            }
        }

        private void command_RemoveShapePicture_can(object sender, CanExecuteRoutedEventArgs e)
        {
            NMMapBranch br = Array.Find(SelectedBranches,
                br2 => br2.EnclosedImage != null && (br2.EnclosedImage as MineTro.Data.Graphics.NMImage).ImageFilename != null);
            e.CanExecute = (br != null);
            CommandTool.SetUndoSource(e, Map);
        }
        #endregion handler: Picture

        #region doc --> viewer

        private void CopyAsPng(object sender, ExecutedRoutedEventArgs e)
        {
            System.Drawing.Bitmap bmp = Map2Image.ToBitmap(Map);
            System.Windows.Forms.Clipboard.SetData(DataFormats.Bitmap, bmp);
        }

        private void CopyAsRtf(object sender, ExecutedRoutedEventArgs e)
        {
            const MineTro.Data.TX_INCL includeFlag = MineTro.Data.TX_INCL.LONG_TEXT | MineTro.Data.TX_INCL.SW_SCRIPT
                                        | MineTro.Data.TX_INCL.ATTACHED_GR_TEXT | MineTro.Data.TX_INCL.HIDDEN | MineTro.Data.TX_INCL.BR_TEXT;
            string rtf = RtfExports.ToRtf(Map, includeFlag);
            System.Windows.Forms.Clipboard.SetData(DataFormats.Rtf, rtf);
        }
        #endregion doc --> viewer

        #region  cmd_ToggleCheckboxVisibility
        private void ToggleCheckBoxVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowCheckboxes = !Map.ShowCheckboxes;
            }
        }

        private void ToggleCheckBoxVisibility(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowCheckboxes);
                CommandTool.SetIsChecked(e, Map.ShowCheckboxes);
            }
        }

        #endregion

        #region  cmd_ToggleBranchNotesIndicatorVisibility

        private void cmd_ToggleBranchNotesIndicatorVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowBranchNotesIndicators = !Map.ShowBranchNotesIndicators;
            }
        }

        private void cmd_ToggleBranchNotesIndicatorVisibility(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowBranchNotesIndicators);
                CommandTool.SetIsChecked(e, Map.ShowBranchNotesIndicators);
            }
        }

        #endregion

        #region  cmd_ToggleBranchNotesIndicatorVisibility

        private void command_ToggleScreenwritingTextIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowScreenwritingTextIndicators);
                CommandTool.SetIsChecked(e, Map.ShowScreenwritingTextIndicators);
            }
        }

        private void command_ToggleScreenwritingTextIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowScreenwritingTextIndicators = !Map.ShowScreenwritingTextIndicators;
            }
        }

        #endregion

        #region  cmd_ToggleAllocatedResourcesIndicatorVisibility

        private void command_ToggleAllocatedResourcesIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowResourcesAllocated = !Map.ShowResourcesAllocated;
            }
        }

        #endregion

        #region command_TogglePrintScreenScript

        private void command_TogglePrintScreenScript_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object val = CommandTool.GetParameter(e);

            using (UndoManager.BeginGroup(Map))
            {
                foreach (NMMapBranch br in SelectedBranches)
                {
                    br.PrintScreenWriterText = val is bool ? (bool)val : !br.PrintScreenWriterText;
                }
            }
        }

        private void command_TogglePrintScreenScript_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedBranches.Length > 0;

            bool isVal;
            bool isAll = CollectionHelper<NMMapBranch>.AreAllSameValue(SelectedBranches, b => b.PrintScreenWriterText, out isVal);

            CommandTool.SetUndoSource(e, Map);
            CommandTool.SetIsChecked(e, isAll && isVal);
            CommandTool.SetValue(e, isAll && isVal);
        }
        #endregion

        #region  cmd_ToggleAllocatedResourcesIndicatorVisibility

        private void command_ToggleAllocatedResourcesIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowResourcesAllocated);
                CommandTool.SetIsChecked(e, Map.ShowResourcesAllocated);
            }
        }

        #endregion

        #region  command_TogglePercentageCompleteIndicatorVisibility

        private void command_TogglePercentageCompleteIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowPercentageComplete);
                CommandTool.SetIsChecked(e, Map.ShowPercentageComplete);
            }
        }

        private void command_TogglePercentageCompleteIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowPercentageComplete = !Map.ShowPercentageComplete;
            }
        }

        #endregion

        #region command_TogglePriorityIndicatorVisibility

        private void command_TogglePriorityIndicatorVisibility_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Map != null);
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowPriorities);
                CommandTool.SetIsChecked(e, Map.ShowPriorities);
            }
        }

        private void command_TogglePriorityIndicatorVisibility_exec(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowPriorities = !Map.ShowPriorities;
            }
        }
        #endregion
    }
}
