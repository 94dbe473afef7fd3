using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Wpf;
using NScribe;
using MouseButtons = System.Windows.Forms.MouseButtons;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using System.Runtime.CompilerServices;
using MineTro.Wpf;

namespace MineTro.GUI
{
    public partial class NMMapUI: IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
    {
        public void InitializeBindings(UIElement element)
        {
            if (element == null) return;
            IsPreviewing = false;
            NMBackgroundUI bgui = new NMBackgroundUI(this);
            bgui.InitializeCommands(element);
            element.CommandBindings.Add(new CommandBinding(CommandPreview.PreviewMode, cmd_PreviewMode, cmd_PreviewMode));
            element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete, CanExecuteWhenGraphicSelected));
            element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut, CanExecuteWhenGraphicSelected));
            element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy, CanExecuteWhenGraphicSelected));
            element.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAll));
            element.CommandBindings.Add(new CommandBinding(Commands.NewBranch, NewBranch, NewBranch));
            element.CommandBindings.Add(new CommandBinding(Commands.NewSiblingBranch, NewSibling, NewSibling));
            element.CommandBindings.Add(new CommandBinding(Commands.AttachGraphic, AttachGraphic, AttachGraphic));
            
            element.CommandBindings.Add(new CommandBinding(Commands.NewBoundary, NewBoundary,CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.SelectAll, SelectAll));

            // bind text editing commands
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, ToggleBold, ToggleBold));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleItalic, ToggleItalic, ToggleItalic));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleUnderline, ToggleUnderline, ToggleUnderline));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleStrikeout, ToggleStrikeout, ToggleStrikeout));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignLeft, AlignLeft, AlignLeft));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignCenter, AlignCenter, AlignCenter));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignRight, AlignRight, AlignRight));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, IncreaseFontSize, CanExecuteTweakText));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, DecreaseFontSize, CanExecuteTweakText));
            element.CommandBindings.Add(new CommandBinding(Commands.Kerning, Kerning, Kerning));
            element.CommandBindings.Add(new CommandBinding(Commands.Baseline, Baseline, Baseline));
            element.CommandBindings.Add(new CommandBinding(Commands.FontFamily, cmd_FontFamily, cmd_FontFamily));
            element.CommandBindings.Add(new CommandBinding(Commands.FontSize, cmd_FontSize, cmd_FontSize));
            element.CommandBindings.Add(new CommandBinding(Commands.WritingDirectionLTR, SetWritingDirectionLTR,
                                                           SetWritingDirectionLTR));
            element.CommandBindings.Add(new CommandBinding(Commands.WritingDirectionRTL, SetWritingDirectionRTL,
                                                           SetWritingDirectionRTL));
            // bind image editing commands
            element.CommandBindings.Add(new CommandBinding(Commands.EditOutlineAppearance, DoNothing, CanEditOutline));
            element.CommandBindings.Add(new CommandBinding(Commands.SetDefaultOutlineColor, cmd_SetDefaultOutline, CanEditOutline));
            element.CommandBindings.Add(new CommandBinding(Commands.SetNoOutline, cmd_SetNoOutline, CanEditOutline));
            element.CommandBindings.Add(new CommandBinding(Commands.SetOutlineWidth, cmd_SetOutlineWidth, cmd_SetOutlineWidth));
            element.CommandBindings.Add(new CommandBinding(Commands.SetLineStyle, cmd_SetLineStyle, cmd_SetLineStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.BranchConnectionLineStyle, cmd_BranchConnectionLineStyle, cmd_BranchConnectionLineStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.SetCornerStyle, cmd_SetCornerStyle, cmd_SetCornerStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.SetCornerAmount, command_SetCornerAmount_exec, command_SetCornerAmount_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetOutlineColor, command_SetOutlineColor_exec, command_SetOutlineColor_can));
            element.CommandBindings.Add(new CommandBinding(Commands.EditFillAppearance, DoNothing, CanEditFill));
            element.CommandBindings.Add(new CommandBinding(Commands.SetDefaultFillColor, SetDefaultFill, CanEditFill));
            element.CommandBindings.Add(new CommandBinding(Commands.SetNoFill, SetNoFill, CanEditFill));
            element.CommandBindings.Add(new CommandBinding(Commands.SetFillColor, command_SetFillColor_exec, command_SetFillColor_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetShapePicture, command_SetShapePicture, CanSetPicture));
            element.CommandBindings.Add(new CommandBinding(Commands.RemoveShapePicture, command_RemoveShapePicture_exec, command_RemoveShapePicture_can));
            element.CommandBindings.Add(new CommandBinding(Commands.AdjustZOrder, DoNothing, CanAdjustZOrder));
            element.CommandBindings.Add(new CommandBinding(Commands.BringToFront, BringToFront, CanAdjustZOrder));
            element.CommandBindings.Add(new CommandBinding(Commands.SendToBack, SendToBack, CanAdjustZOrder));
            element.CommandBindings.Add(new CommandBinding(Commands.BringForward, BringForward, CanAdjustZOrder));
            element.CommandBindings.Add(new CommandBinding(Commands.SendBackward, SendBackward, CanAdjustZOrder));
            
            // binding checkbox editing commands
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleCheckBoxVisibility, ToggleCheckBoxVisibility, ToggleCheckBoxVisibility));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleLinkLinesVisibility, ToggleLinkLinesVisibility, ToggleLinkLinesVisibility));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleAttachedGraphicsVisibility, ToggleAttachedGraphicsVisibility, ToggleAttachedGraphicsVisibility));
            
            // binding layout commands
            element.CommandBindings.Add(new CommandBinding(Commands.ChangeBranchType, ChangeBranchType, ChangeBranchType));
            element.CommandBindings.Add(new CommandBinding(Commands.ChangeLayoutMode, ChangeLayoutMode, ChangeLayoutMode));

            // binding outline commands
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleOutlineNumbering, command_ToggleOutlineNumbering_exec, command_ToggleOutlineNumbering_can));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleOutlineNumbersVisibility, command_ToggleOutlineNumbersVisibility_exec, command_ToggleOutlineNumbersVisibility_can));
            element.CommandBindings.Add(new CommandBinding(Commands.OutlineOrderingNumberOrder, command_OutlineOrderingNumberOrder_exec, command_OutlineOrderingNumberOrder_can));

            // binding boundary editing commands
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleBoundary, ToggleBoundary, CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.BoundaryMargin, cmd_BoundaryMargin, cmd_BoundaryMargin));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleBoundaryVisibility, ToggleBoundaryVisibility, ToggleBoundaryVisibility));

            // binding checkboxes
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleCheckBox, command_ToggleCheckBox_exec, command_ToggleCheckBox_can));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleCheckBoxValue, ToggleCheckBoxValue, CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleCheckBoxForDescendants, ToggleCheckBoxForDescendants, CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleAutomaticCheckBoxes, command_ToggleAutomaticCheckBoxes_exec, command_ToggleAutomaticCheckBoxes_can));

            // binding selection commands
            element.CommandBindings.Add(new CommandBinding(Commands.SelectChildren, SelectSubBranches, CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.SelectAllSubBranches, SelectAllSubBranches,CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.SelectSiblings, SelectSiblings, CanExecuteWhenBranchSelection));
            element.CommandBindings.Add(new CommandBinding(Commands.ResetChildrenOutlineNumbering, command_ResetChildrenOutlineNumbering_execute, command_ResetChildrenOutlineNumbering_can));
            element.CommandBindings.Add(new CommandBinding(Commands.LayoutSelection, LayoutSelection, CanExecuteWhenBranchSelection));

            element.CommandBindings.Add(new CommandBinding(Commands.CopyAsPng, CopyAsPng, CanExport));
            element.CommandBindings.Add(new CommandBinding(Commands.CopyAsRtf, CopyAsRtf, CanExport));
            element.CommandBindings.Add(new CommandBinding(Commands.ApplyStyle, ApplyStyle,CanApplyStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.Zoom, command_Zoom_exec, command_Zoom_can));

            element.CommandBindings.Add(new CommandBinding(Commands.Scale, command_Scale, command_Scale));
            element.CommandBindings.Add(new CommandBinding(Commands.SetUnderlineColor, SetUnderlineColor, CanSetUnderlineColor));
            element.CommandBindings.Add(new CommandBinding(Commands.SetStrikethroughColor, SetStrikethroughColor, CanSetStrikethroughColor));
            element.CommandBindings.Add(new CommandBinding(Commands.SetTextColor, SetTextColor, CanSetTextColor));
            element.CommandBindings.Add(new CommandBinding(Commands.SetBranchTextRelativePosition, command_SetBranchTextRelativePosition, command_SetBranchTextRelativePosition));
           
            element.CommandBindings.Add(new CommandBinding(Commands.SetTextWidthConstrained, command_SetTextWidthConstrained, command_SetTextWidthConstrained));
            element.CommandBindings.Add(new CommandBinding(Commands.SetConstrainedTextMaxWidth, command_SetConstrainedTextMaxWidth, command_SetConstrainedTextMaxWidth));

            element.CommandBindings.Add(new CommandBinding(Commands.ChildrenOutlineNumbersTopDown, command_ChildrenOutlineNumbersTopDown_exec, command_ChildrenOutlineNumbersTopDown_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetOutlineFormat, command_SetOutlineFormat_exec, command_SetOutlineFormat_can));

            element.CommandBindings.Add(new CommandBinding(Commands.AddSuggestion, command_AddPlainTextAsBranch_exec));    
            element.CommandBindings.Add(new CommandBinding(Commands.SetRainbowColorAngle, cmdSetRainbowColorAngle, cmdSetRainbowColorAngle));
            element.CommandBindings.Add(new CommandBinding(Commands.SetRainbowSaturation, cmdSetRainbowSaturation, cmdSetRainbowSaturation));
            element.CommandBindings.Add(new CommandBinding(Commands.SetGraphicColoringMode, cmdSetGraphicColoringMode, cmdSetGraphicColoringMode));

            element.CommandBindings.Add(new CommandBinding(Commands.PageOrientation, cmdPageOrientation, cmdPageOrientation));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleBranchNotesIndicatorVisibility, cmd_ToggleBranchNotesIndicatorVisibility, cmd_ToggleBranchNotesIndicatorVisibility));
            element.CommandBindings.Add(new CommandBinding(Commands.StartArrowStyle, cmd_StartArrowStyle, cmd_StartArrowStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.EndArrowStyle, cmd_EndArrowStyle, cmd_EndArrowStyle));
            element.CommandBindings.Add(new CommandBinding(Commands.EndArrowLength, cmd_EndArrowLength, cmd_EndArrowLength));
            element.CommandBindings.Add(new CommandBinding(Commands.EndArrowWidth, cmd_EndArrowWidth, cmd_EndArrowWidth));   
            element.CommandBindings.Add(new CommandBinding(Commands.StartArrowLength, cmd_StartArrowLength, cmd_StartArrowLength));
            element.CommandBindings.Add(new CommandBinding(Commands.StartArrowWidth, cmd_StartArrowWidth, cmd_StartArrowWidth));
            element.CommandBindings.Add(new CommandBinding(Commands.PageSetup, cmd_PageSetup, cmd_PageSetup));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleAllocatedResourcesIndicatorVisibility, command_ToggleAllocatedResourcesIndicatorVisibility_exec, command_ToggleAllocatedResourcesIndicatorVisibility_can));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleScreenwritingTextIndicatorVisibility, command_ToggleScreenwritingTextIndicatorVisibility_exec, command_ToggleScreenwritingTextIndicatorVisibility_can));
            element.CommandBindings.Add(new CommandBinding(Commands.TogglePrintScreenScript, command_TogglePrintScreenScript_exec, command_TogglePrintScreenScript_can));
            element.CommandBindings.Add(new CommandBinding(Commands.TogglePercentageCompleteIndicatorVisibility, command_TogglePercentageCompleteIndicatorVisibility_exec, command_TogglePercentageCompleteIndicatorVisibility_can));
            element.CommandBindings.Add(new CommandBinding(Commands.TogglePriorityIndicatorVisibility, command_TogglePriorityIndicatorVisibility_exec, command_TogglePriorityIndicatorVisibility_can));
            element.CommandBindings.Add(new CommandBinding(Commands.TogglePagesViewMode, command_TogglePagesViewMode_exec, command_TogglePagesViewMode_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetImageOpacity, command_SetImageOpacity_exec, command_SetImageOpacity_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetReflection, command_SetReflection_exec, command_SetReflection_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetConnectionStyle, command_SetConnectionStyle_exec, command_SetConnectionStyle_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetOverlayType, command_SetOverlayType_exec, command_SetOverlayType_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetEnclosedImageLayoutMode, command_SetEnclosedImageLayoutMode_exec, command_SetEnclosedImageLayoutMode_can));
            element.CommandBindings.Add(new CommandBinding(Commands.EditShapeEffects, command_EditShapeEffects_exec, command_EditShapeEffects_can));
        }

    }
}
