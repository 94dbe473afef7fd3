using System;
using System.Linq;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Gui.LinkLines;
using MineTro.Utils;
using MineTro.Wpf;

namespace MineTro.Gui
{
  public partial class NMShapeCommandBindings
  {
    void SetColorArray(object sender, ExecutedRoutedEventArgs e)
    {
      object param = CommandTool.GetParameter(e);
      if (!(param is NMColor[]))
        return;

      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First(), ResourceStrings.GetDecodedString(25271)))
      {
        foreach (TopicNode node in SelectedTopicNodes)
          node.View.TopicNodeStyle.ColoringModeStyle.ColorArray = param as NMColor[];
      }
    }

    void UpdateColorArrayCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!HasCurrentTopics)
      {
        e.CanExecute = false;
        return;
      }
      foreach (var node in SelectedTopicNodes)
      { 
        if (node.View.TopicNodeStyle.ColoringModeStyle.ColoringMode == ColoringMode.SingleColoring)
        {
          e.CanExecute = true;
          CommandTool.SetValue(e, node.View.TopicNodeStyle.ColoringModeStyle.ColorArray);
          break;
        }
      }

      CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
    }

    private void SetCheckboxVisibility(object sender, ExecutedRoutedEventArgs e)
    {
      bool isChecked = !HasCheckboxNodes();
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode item in SelectedTopicNodes)
        {
          if (item.IsBoundary || item.IsShape)
            continue;

          item.Topic.ShowCheckbox = isChecked;
          item.Topic.IsAutomaticCheck = true;
        }
      }
    }

    private void UpdateCheckboxCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
      CommandTool.SetIsChecked(e, HasCheckboxNodes());
    }

    private bool HasCheckboxNodes()
    {
      bool result = false;

      foreach (var item in SelectedTopicNodes)
        if (!item.IsBoundary && !item.IsShape && !item.IsLinkLine)
          if (item.Topic.ShowCheckbox == true && item.Topic.ShowCheckbox == true)
            result = true;

      return result;
    }

    void ToggleCheckedState(object sender, ExecutedRoutedEventArgs e)
    {
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            node.Topic.CheckedState = CycleThreeState(node.Topic.CheckedState);
            if (node.Topic.ShowCheckbox == false)
              node.Topic.ShowCheckbox = true;
          }
        }
      }
    }

    private ThreeState CycleThreeState(ThreeState state)
    {
      switch (state)
      {
        case ThreeState.Indeterminate:
          return ThreeState.Unchecked;
        case ThreeState.Unchecked:
          return ThreeState.Checked;
        default:
          break;
      }

      return ThreeState.Indeterminate;
    }

    private void UpdateToggleCheckedCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
    }

    void SetCheckedStateFromParameter(object sender, ExecutedRoutedEventArgs e)
    {
      ThreeState param =
        (ThreeState)Enum.Parse(typeof(ThreeState), e.Parameter.ToString());
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            node.Topic.CheckedState = param;
            if (node.Topic.ShowCheckbox == false)
              node.Topic.ShowCheckbox = true;
          }
        }
      }
    }

    void UpdateCheckedStateCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
      ThreeState sp = (ThreeState)Enum.Parse(typeof(ThreeState),
        CommandTool.GetParameter(e).ToString());
      bool result = SelectedTopicNodes.Where(x => x.Topic.CheckedState == sp).Count() == SelectedTopicNodes.Where(x => x.IsShape == false).Count();
      CommandTool.SetIsChecked(
        e,
        result);
    }

    private void SetAutomaticCheck(object sender, ExecutedRoutedEventArgs e)
    {
      bool isEnabled = !HasAutomaticCheckNodes();
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            node.Topic.IsAutomaticCheck = isEnabled;
            if (node.Topic.ShowCheckbox == false)
              node.Topic.ShowCheckbox = true;
          }
        }
      }
    }

    void UpdateAutomaticCheckCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
      CommandTool.SetIsChecked(e, HasAutomaticCheckNodes());
    }

    private bool HasAutomaticCheckNodes()
    {
      bool result = false;

      foreach (var item in SelectedTopicNodes)
        if (!item.IsBoundary && !item.IsShape && !item.IsLinkLine)
          if (item.Topic.ShowCheckbox == true && item.Topic.IsAutomaticCheck)
            result = true;

      return result;
    }

    void SetChildrenOutlineNumbering(object sender, ExecutedRoutedEventArgs e)
    {
      bool isEnabled = !HasChildrenOutlineNumberingNodes();
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering = isEnabled;
          }
        }
      }
    }

    void UpdateChildrenOutlineNumberingCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
      CommandTool.SetIsChecked(e, HasChildrenOutlineNumberingNodes());
    }

    private bool HasChildrenOutlineNumberingNodes()
    {
      return SelectedTopicNodes.Where(x => x.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering == true).Count() > 0;
    }

    void SetOutlineDepth(object sender, ExecutedRoutedEventArgs e)
    {
      bool isEnabled = !HasChildrenOutlineNumberingNodes();
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            int param = Int32.Parse(e.Parameter.ToString());
            if (param == -3)
              node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering = isEnabled;
            else
              node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.Depth = param;
          }
        }
      }
    }

    void UpdateOutlineDepthCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Where(x => x.IsShape == false).Count() > 0;
      int depth;
      if (!(e.Parameter is string))
        depth = Int32.Parse(((CommandCanExecuteParameter)e.Parameter).Parameter.ToString());
      else
        depth = Int32.Parse(e.Parameter.ToString());

      if (depth == -3)
      {
        CommandTool.SetIsChecked(e, HasChildrenOutlineNumberingNodes());
      }
      else
      {
        var shapes = SelectedTopicNodes.Where(x => x.IsShape == false);
        var result = shapes.Where(x => x.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.Depth == depth);

        CommandTool.SetIsChecked(
          e,
          shapes.Count() == result.Count());
      }
    }

    void RemoveChildrenNumbering(object sender, ExecutedRoutedEventArgs e)
    {
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes)
        {
          if (!node.IsBoundary && !node.IsShape)
          {
            node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.RemoveChildrenSettings();
          }
        }
      }
    }

    void UpdateRemoveChildrenCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      var parents =
        from i in SelectedTopicNodes
        where i.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering
        select i;

      e.CanExecute = !SelectedTopicNodes.IsEmpty() && parents.Count() > 0;
    }

    void SetResetChildrenNumbering(object sender, ExecutedRoutedEventArgs e)
    {
      bool isEnabled = !HasResetChildrenNodes();
      using (var group = UndoManager.BeginGroup(SelectedTopicNodes.First()))
      {
        foreach (TopicNode node in SelectedTopicNodes.Where(x => x.IsShape == false))
        {
          node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.ResetChildrenNumbering = isEnabled;
        }
      }
    }

    void UpdateResetChildrenCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      var anyShape = SelectedTopicNodes.Where(x => x.IsShape == false);
      if (anyShape.Count() > 0)
        e.CanExecute = true;
      else
        e.CanExecute = false;
      CommandTool.SetIsChecked(e, HasResetChildrenNodes());
    }

    private bool HasResetChildrenNodes()
    {
      var node = SelectedTopicNodes.Where(x => x.IsShape == false);
      return
        node.Where(
          x => x.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.ResetChildrenNumbering == true).Count() > 0;
    }

    void SetStartTerminatorType(object sender, ExecutedRoutedEventArgs e)
    {
      var provider = e.Parameter as ILineTerminatorProvider;
      using (var group = UndoManager.BeginGroup(Document))
        foreach (var linkLine in SelectedLinkLines)
          linkLine.LinkLineData.StartTerminator.Type = provider.TerminatorName;
    }

    void UpdateStartTerminatorCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      TopicNode link =
        SelectedLinkLines.FirstOrDefault();

      if (link == null)
      {
        e.CanExecute = false;
        return;
      }
      else
        e.CanExecute = true;

      CommandTool.SetUndoSource(e, link.UndoManager); CommandTool.SetValue(e, LineTerminatorManager.Instance.FindTerminatorProvider(link.LinkLineData.StartTerminator.Type));
    }

    void SetEndTerminatorType(object sender, ExecutedRoutedEventArgs e)
    {
      var provider = e.Parameter as ILineTerminatorProvider;
      using (var group = UndoManager.BeginGroup(Document))
        foreach (var linkLine in SelectedLinkLines)
          linkLine.LinkLineData.EndTerminator.Type = provider.TerminatorName;
    }

    void UpdateEndTerminatorCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      TopicNode link =
        SelectedLinkLines.FirstOrDefault();

      if (link == null)
      {
        e.CanExecute = false;
        return;
      }
      else
        e.CanExecute = true;

      CommandTool.SetUndoSource(e, link.UndoManager);
      CommandTool.SetValue(e, LineTerminatorManager.Instance.FindTerminatorProvider(link.LinkLineData.EndTerminator.Type));
    }

    void SetStartTerminatorScale(object sender, ExecutedRoutedEventArgs e)
    {
      var size = Convert.ToDouble(e.Parameter);
      using (var group = UndoManager.BeginGroup(Document))
        foreach (var linkLine in SelectedLinkLines)
          linkLine.LinkLineData.StartTerminator.Scale = size / 100;
    }

    void UpdateStartTerminatorScaleCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      TopicNode link =
        SelectedLinkLines.FirstOrDefault();

      if (link == null)
      {
        e.CanExecute = false;
        CommandTool.SetValue(e, 100);
        return;
      }
      else
        e.CanExecute = true;
      CommandTool.SetValue(e, Convert.ToDecimal(link.LinkLineData.StartTerminator.Scale * 100));
    }

    void SetEndTerminatorScale(object sender, ExecutedRoutedEventArgs e)
    {
      var size = Convert.ToDouble(e.Parameter);
      using (var group = UndoManager.BeginGroup(Document))
        foreach (var linkLine in SelectedLinkLines)
          linkLine.LinkLineData.EndTerminator.Scale = size / 100;
    }

    void UpdateEndTerminatorScaleCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      TopicNode link =
        SelectedLinkLines.FirstOrDefault();

      if (link == null)
      {
        e.CanExecute = false;
        CommandTool.SetValue(e, 100);
        return;
      }
      else
        e.CanExecute = true;
      CommandTool.SetValue(e, Convert.ToDecimal(link.LinkLineData.EndTerminator.Scale * 100));
    }

    void SwapTerminators(object sender, ExecutedRoutedEventArgs e)
    {
      var size = Convert.ToDouble(e.Parameter);
      var swap = "";
      using (var group = UndoManager.BeginGroup(Document))
        foreach (var linkLine in SelectedLinkLines)
        {
          swap = linkLine.LinkLineData.EndTerminator.Type;
          linkLine.LinkLineData.EndTerminator.Type = linkLine.LinkLineData.StartTerminator.Type;
          linkLine.LinkLineData.StartTerminator.Type = swap;
          var swapDouble = linkLine.LinkLineData.EndTerminator.Scale;
          linkLine.LinkLineData.EndTerminator.Scale = linkLine.LinkLineData.StartTerminator.Scale;
          linkLine.LinkLineData.StartTerminator.Scale = swapDouble;
        }
    }
  }
}
