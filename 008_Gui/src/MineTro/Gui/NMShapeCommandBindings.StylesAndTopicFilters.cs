using System;
using System.Linq;
using MineTro.Gui.View;
using MineTro.Gui.LinkLines;
using MineTro.Utils;
using MineTro.Data;
using MineTro.Wpf;
using System.Windows.Input;

namespace MineTro.Gui
{
    public partial class NMShapeCommandBindings
    {
    private void CanExecuteIfTopicSelected(object sender,System.Windows.Input.CanExecuteRoutedEventArgs args)
    {
      var context = SelectedLinkLines.FirstOrDefault<MineTro.Data.TopicNode>();
      if (context == null)
      {
        args.CanExecute = false;
      }
      else
      {
        args.CanExecute = true;
      }
    }

    private void ApplyTerminatorPairToTopics(object sender,System.Windows.Input.ExecutedRoutedEventArgs args)
    {
      var pair = CommandTool.GetParameter(args) as MineTro.Gui.LinkLines.TerminatorPair;
      if (pair == null)
      {
        return;
      }
      
      using(var undo = UndoManager.BeginGroup(this.Document))
      {
        foreach (var linkLine in SelectedLinkLines)
        {
          linkLine.LinkLineData.StartTerminator.Type = pair.StartTerminator.TerminatorName;
          linkLine.LinkLineData.EndTerminator.Type = pair.EndTerminator.TerminatorName;
        }
      }
    }

    private void CanExecuteWithTopicUndoSource(object sender,System.Windows.Input.CanExecuteRoutedEventArgs args)
    {
      var context = SelectedLinkLines.FirstOrDefault<MineTro.Data.TopicNode>();
      if (context == null)
      {
        args.CanExecute = false;
      }
      else
      {
        CommandTool.SetUndoSource(args, context.UndoManager);
        args.CanExecute = true;
      }
    }

    private void ApplyStyleToTopics(object sender,System.Windows.Input.ExecutedRoutedEventArgs args)
    {
      using(UndoManager.BeginGroup(this.Document))
      {
        var parameter = CommandTool.GetParameter(args);
        if (parameter is MineTro.Data.IApplicationStyle)
        {
          var style = parameter as MineTro.Data.IApplicationStyle;
          var context = SelectedTopicNodes.FirstOrDefault<MineTro.Data.TopicNode>();
          using(UndoManager.BeginGroup(context, global::ResourceStrings.GetDecodedString(25249).FormatWith(new object[] { style.Name })))
          {
            foreach (var node in SelectedTopicNodes)
            {
              if (style.CanApply(node))
              {
                style.Apply(node);
              }
            }
          }
        }
      }
    }

    private void CanExecuteStyleApplication(object sender,System.Windows.Input.CanExecuteRoutedEventArgs args)
    {
      args.CanExecute = false;
      var parameter = CommandTool.GetParameter(args);
      if (parameter is MineTro.Data.IApplicationStyle)
      {
        var style = parameter as MineTro.Data.IApplicationStyle;
        args.CanExecute = SelectedTopicNodes.Any<MineTro.Data.TopicNode>(new System.Func<MineTro.Data.TopicNode,bool>(input => style.CanApply(input)));
      }
      else
      {
        CommandTool.SetUndoSource(args, SelectedTopicNodes.FirstOrDefault<MineTro.Data.TopicNode>());
      }
    }

    private void ResetTopicStyles(object sender,System.Windows.Input.ExecutedRoutedEventArgs args)
    {
      using(UndoManager.BeginGroup(this.Document))
      {
        var parameter = CommandTool.GetParameter(args);
        if (parameter is string)
        {
          using(UndoManager.BeginGroup(this.Document, global::ResourceStrings.GetDecodedString(25302)))
          {
            var style = parameter as string;
            if (string.Equals(global::ResourceStrings.GetDecodedString(25282), style, System.StringComparison.OrdinalIgnoreCase))
            {
              this.Document.BackgroundStyle.Reset();
            }
            else
            {
              foreach (var node in SelectedTopicNodes)
              {
                node.View.TopicNodeStyle.ResetEnclosedStyle(style);
              }
            }
          }
        }
      }
    }

    private void CanExecuteTextPrefixMatch(object sender,System.Windows.Input.CanExecuteRoutedEventArgs args)
    {
      args.CanExecute = false;
      var parameter = CommandTool.GetParameter(args) as string;
      if (SelectedTopicNodes.IsEmpty<MineTro.Data.TopicNode>())
      {
        if (parameter != null && parameter.StartsWith(global::ResourceStrings.GetDecodedString(25293)))
        {
          args.CanExecute = true;
        }
      }
      else
      {
        args.CanExecute = true;
      }
      CommandTool.SetUndoSource(args, this.Document);
    }

    private void ResetVisualStylesOnTopics(object sender,System.Windows.Input.ExecutedRoutedEventArgs args)
    {
      var parameter = CommandTool.GetParameter(args) as string;
      if (parameter == global::ResourceStrings.GetDecodedString(25293))
      {
        this.Document.ResetStyles();
        return;
      }
      using(var undo = UndoManager.BeginGroup(this.Document))
      {
        foreach (var node in SelectedTopicNodes)
        {
          node.View.TopicNodeStyle.ResetVisualStyles();
        }
      }
    }

    private void CanExecuteTextPrefixFilter(object sender,System.Windows.Input.CanExecuteRoutedEventArgs args)
    {
      args.CanExecute = false;
      var parameter = CommandTool.GetParameter(args) as string;
      if (SelectedTopicNodes.IsEmpty<MineTro.Data.TopicNode>())
      {
        if (parameter != null && parameter.StartsWith(global::ResourceStrings.GetDecodedString(25293)))
        {
          args.CanExecute = true;
        }
      }
      else
      {
        args.CanExecute = true;
      }
      CommandTool.SetUndoSource(args, this.Document);
    }

    private static bool IsNotLinkLineTopic(MineTro.Data.TopicNode node)
    {
      return !node.IsLinkLine;
    }

    private static bool IsLinkLineTopic(MineTro.Data.TopicNode node)
    {
      return node.IsLinkLine;
    }

    private static bool FillHasTexture(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.FillStyle.HasTextureImage;
    }

    private static bool FillHasTextureImage(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.FillStyle.HasTextureImage;
    }

    private static bool FillTextureOnlyFilter(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.FillStyle.HasTextureImage;
    }

    private static bool FillTextureCheck(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.FillStyle.HasTextureImage;
    }

    private static bool IsMovedOrOffset(MineTro.Data.TopicNode node)
    {
      return node.View.LayoutState.HasBeenMoved || (node.View.LayoutState.Offset.Length > 0.0);
    }

    private static bool IsMovedOrOffsetCheck(MineTro.Data.TopicNode node)
    {
      return node.View.LayoutState.HasBeenMoved || (node.View.LayoutState.Offset.Length > 0.0);
    }

    private static bool HasChildNodes(MineTro.Data.TopicNode node)
    {
      return node.HasChildren;
    }

    private static bool HasChildNodesCheck(MineTro.Data.TopicNode node)
    {
      return node.HasChildren;
    }

    private static bool IsInShapeTypeGroupA(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ShapeStyle.ShapeType.IsEqualToAny<ShapeType>(ShapeType.RoundedRectangle, ShapeType.ChamferedRectangle);
    }

    private static bool IsRectangleOrSpecialBoundary(MineTro.Data.TopicNode node)
    {
      return (node.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Cloud) || node.View.TopicNodeStyle.ShapeStyle.BoundaryShapeStyle.BoundaryType == BoundaryType.Path;
    }

    private static bool IsNonBoundaryShapeFour(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Cloud;
    }

    private static bool IsPathBoundary(MineTro.Data.TopicNode node)
    {
      return node.IsBoundary && node.View.TopicNodeStyle.ShapeStyle.BoundaryShapeStyle.BoundaryType == BoundaryType.Path;
    }

    private static bool IsPathBoundaryAlt(MineTro.Data.TopicNode node)
    {
      return node.IsBoundary && node.View.TopicNodeStyle.ShapeStyle.BoundaryShapeStyle.BoundaryType == BoundaryType.Path;
    }

    private static bool IsShapeTypeTwelve(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Rectangle;
    }

    private static bool IsShapeTypeTwelveAlt(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Rectangle;
    }

    private static bool IsRectangleShape(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Rectangle;
    }

    private static bool IsRectangleShapeAlt(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Rectangle;
    }

    private static bool IsNotLinkLineAlt(MineTro.Data.TopicNode node)
    {
      return !node.IsLinkLine;
    }

    private static bool HasGradientOrPatternFill(MineTro.Data.TopicNode node)
    {
      if (node.IsLinkLine)
      {
        return false;
      }
      return node.View.TopicNodeStyle.FillStyle.FillMode.IsEqualToAny(new[] {
        FillMode.Gradient,
        FillMode.Pattern
      });
    }

    private static bool HasGradientOrPatternFillAlt(MineTro.Data.TopicNode node)
    {
      if (node.IsLinkLine)
      {
        return false;
      }
      return node.View.TopicNodeStyle.FillStyle.FillMode.IsEqualToAny(new[] {
        FillMode.Gradient,
        FillMode.Pattern
      });
    }

    private static bool IsNotLinkLineCheck(MineTro.Data.TopicNode node)
    {
      return !node.IsLinkLine;
    }

    private static bool IsNotBoundary(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary;
    }

    private static bool IsNotBoundaryCheck(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary;
    }

    private static bool IsBoundaryNode(MineTro.Data.TopicNode node)
    {
      return node.IsBoundary;
    }

    private static bool IsBoundaryNodeCheck(MineTro.Data.TopicNode node)
    {
      return node.IsBoundary;
    }

    private static bool IsBoundaryTypeInSet(MineTro.Data.TopicNode node)
    {
      if (!node.IsBoundary)
      {
        return false;
      }
      return node.View.TopicNodeStyle.ShapeStyle.BoundaryType.IsEqualToAny<BoundaryType>(BoundaryType.RoundedBox, BoundaryType.Box, BoundaryType.Ellipse, BoundaryType.Diamond);
    }

    private static bool IsBoundaryFlag(MineTro.Data.TopicNode node)
    {
      return node.IsBoundary;
    }

    private static bool DrawsShadow(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow;
    }

    private static bool IsNotBoundaryThird(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary;
    }

    private static bool IsNotBoundaryFourth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary;
    }

    private static bool IsNotBoundaryNorRectangle(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !(node.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Rectangle);
    }

    private static bool ReflectionEnabledFirst(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledSecond(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledThird(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledFourth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledFifth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledSixth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledSeventh(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool ReflectionEnabledEighth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.EffectStyle.Reflection.DrawReflection;
    }

    private static bool CanAddShapeNode(MineTro.Data.TopicNode node)
    {
      return node.CanAddShape;
    }

    private static bool CanAddShapeNodeAlt(MineTro.Data.TopicNode node)
    {
      return node.CanAddShape;
    }

    private void BringTopicShapeToFront(MineTro.Data.TopicNode node)
    {
      BringShapeToFront(node);
    }

    private void SendTopicShapeToBack(MineTro.Data.TopicNode node)
    {
      SendShapeToBack(node);
    }

    private static bool IsShapeNode(MineTro.Data.TopicNode node)
    {
      return node.IsShape;
    }

    private static bool IsAtOrAboveShapeFrontZ(MineTro.Data.TopicNode node)
    {
      return node.View.ZIndex >= MapVisual.ZIndexShapeFrontStart;
    }

    private static bool IsBelowShapeBackZ(MineTro.Data.TopicNode node)
    {
      return node.View.ZIndex < MapVisual.ZIndexShapeBackEnd;
    }

    private static bool UsesMixedColoringMode(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.IsEqualToAny<ColoringMode>(ColoringMode.Mixed);
    }

    private static bool UsesMixedColoringModeAlt(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.IsEqualToAny<ColoringMode>(ColoringMode.Mixed);
    }

    private static bool UsesMixedColoringModeThird(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.IsEqualToAny<ColoringMode>(ColoringMode.Mixed);
    }

    private static bool UsesMixedColoringModeFourth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.IsEqualToAny<ColoringMode>(ColoringMode.Mixed);
    }

    private static bool UsesMixedColoringModeFifth(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.IsEqualToAny<ColoringMode>(ColoringMode.Mixed);
    }

    private static bool IsPlainTopic(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicAlt(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicThird(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainNonLinkTopic(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && (!node.IsLinkLine && !node.IsShape);
    }

    private static bool IsPlainTopicFourth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicFifth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsChildOutlineNumberingEnabled(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && (!node.IsShape && node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering);
    }

    private static bool IsPlainTopicSixth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicSeventh(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicEighth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicNinth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool IsPlainTopicTenth(MineTro.Data.TopicNode node)
    {
      return !node.IsBoundary && !node.IsShape;
    }

    private static bool ResetsChildrenNumbering(MineTro.Data.TopicNode node)
    {
      return node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.ResetChildrenNumbering;
    }
    }
}
