/*
 * Tracks one drag-and-drop of outline topics or images and turns it into a live preview and a
 * final paste. Setting DataObject works out what kind of data is dragged, parses dragged topic XML
 * into TopicNodeCollection and builds a feedback element. Setting TargetNode or Effect then
 * rebuilds PreviewNodes. ShowPreviewNodes inserts those nodes under the target inside an undo
 * group, ClearPreviewNodes rolls that group back and resets target and effect, and Drop performs
 * the real paste.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MineTro.Utils;
using MineTro.Data;
using System.Windows.Controls;
using static MineTro.Controller.DataCommands;
using MineTro.Controller;
using System.Windows.Media;
using MineTro.Gui.Controls;
using MineTro.Extensibility;
using NMDataFormats = MineTro.Extensibility.NMDataFormats;

namespace MineTro.Gui
{
  public class TopicNodeDragAndDropHelper
  {
    /// <summary>
    /// Pastes the dragged XML under parent at index and returns what Paste returns; a null parent,
    /// or an effect other than Copy or Move, gives null.
    /// </summary>
    public IEnumerable<TopicNode> Drop(TopicNode parent, int index, DragDropEffects effect,
      TopicNode.TopicNodesXmlCopy xmlNodes)
    {
      if(parent == null)
      {
        return null;
      }

      // The group on the top-level parent bundles the whole paste into one undo step, and
      // disposing it closes the group even when a case returns.
      using (parent.TopLevelParent.BeginGroup("Drag and Drop"))
      {
        switch (effect)
        {
          case DragDropEffects.Copy:
            return parent.Paste(xmlNodes, index);
          case DragDropEffects.Move:
            // The extra true argument is the only difference between a Move and a Copy paste.
            return parent.Paste(xmlNodes, index, true);         
        }        
      }

      return null;
    }

    public string GetImageID()
    {
      return ImageHelper.GetImageResourceId(DataObject);
    }

    private UndoManagerGroup previewGroup { get; set; }

    /// <summary>
    /// Returns false without opening an undo group when there is no target or nothing to preview.
    /// </summary>
    public bool ShowPreviewNodes(int index)
    {
      if(TargetNode == null)
      {
        return false;
      }

      int count = PreviewNodes.Count;
      if(count > 0)
      {
        // The group is stored and not disposed, so it stays open until ClearPreviewNodes rolls it
        // back.
        previewGroup = TargetNode.TopLevelParent.BeginGroup("Preview");

        TargetNode.OutlineView.IsDropParent = true;

        foreach (TopicNode node in PreviewNodes)
        {
          // The nodes go in one after another from index: with index 2 and three preview nodes
          // they land at positions 2, 3 and 4.
          TargetNode.SubTopics.Insert(index++, node);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Undoes what ShowPreviewNodes did and drops the target, even when no preview was shown.
    /// </summary>
    public void ClearPreviewNodes()
    {
      if(TargetNode != null)
      {
        TargetNode.OutlineView.IsDropParent = false;
        if (TargetNode.ParentTopicNode != null)
        {
          TargetNode.ParentTopicNode.OutlineView.IsDropParent = false;
        }
        if(previewGroup != null)
        {
          var undoManager = ((BaseObject) TargetNode).UndoManager;
          var currentLevel = undoManager.GroupingLevel;
          // Closes the nested groups down to level one so Rollback runs at that level, then
          // reopens the same number of groups; the final EndGroup leaves one group fewer open than
          // before.
          for (var i = 1; i < currentLevel; ++i)
          {
            undoManager.EndGroup();
          }

          undoManager.Rollback();

          for (var i = 1; i < currentLevel; ++i)
          {
            undoManager.BeginGroup();
          }

          undoManager.EndGroup();        
          
          previewGroup = null;
        }
      }
      // Both setters run UpdatePreviewNodes, so after this PreviewNodes is empty.
      TargetNode = null;
      Effect = DragDropEffects.None;
    }

    public UIElement VisualFeedback
    {
      get
      {       
        // For dragged topics the feedback shows only while there is something to preview; other
        // sources return the cached element, which may be null.
        switch (SourceType)
        {
          case SourceDataType.Nodes:
            if(PreviewNodes.Count > 0)
            {
              return visualFeedback;
            }
            return null;
        }
        return visualFeedback;
      }
    }

    private UIElement visualFeedback;

    /// <summary>
    /// Caps the longer side at NMImage.DefaultWidth and keeps the shape: a 400 wide, 200 high
    /// source gives aspectRatio 0.5, width becomes the smaller of 400 and the cap, and height half
    /// of that.
    /// </summary>
    private void ResizeImage(Image img)
    {
      Size size = new Size(img.Source.Width, img.Source.Height);
      double aspectRatio = size.Height / size.Width;
      if (size.Height > size.Width)
      {
        size.Height = Math.Min(NMImage.DefaultWidth, size.Height);
        size.Width = size.Height/aspectRatio;
      }
      else
      {
        size.Width = Math.Min(NMImage.DefaultWidth, size.Width);
        size.Height = size.Width*aspectRatio;
      }

      img.Width = size.Width;
      img.Height = size.Height;
    }

    /// <summary>
    /// An image in the data wins over every other format; for topics it builds a bordered list of
    /// their texts, and any other source gets no feedback.
    /// </summary>
    private UIElement GetVisualFeedback()
    {
      if (ImageHelper.ContainsImage(DataObject))
      {
        string resourceId = ImageHelper.GetImageResourceId(DataObject);
        if (!string.IsNullOrEmpty(resourceId))
        {          
          var image = new Image();
          var bitmap = ImageHelper.GetBitmapImage(resourceId);

          image.Source = bitmap;

          ResizeImage(image);

          return image;
        }
      }

      if (SourceType == SourceDataType.Nodes)
      {
        // The map is rebuilt here so that UpdatePreviewNodes toggles only the blocks of the
        // current drag.
        visualTextBlocks.Clear();

        var panel = new StackPanel { Opacity = 0.85 };

        var border = new Border
                 {
                   CornerRadius = new CornerRadius(3),
                   BorderThickness = new Thickness(1),
                   Padding = new Thickness(5, 1, 1, 1),
                   BorderBrush = Brushes.Black,
                   Background = Brushes.White,
                   Opacity = 0.9,
                   Child = panel,
                 };

        foreach (TopicNode rootNode in TopicNodeCollection.TopLevelTopicNodes)
        {            
          foreach (TopicNode childNode in rootNode.AllTopicNodesIncludingSelf)
          {
            if (childNode.CanAddNote)
            {
              // The check runs before each add, so at most 11 topic lines are shown, followed by a
              // single "..." line.
              if (panel.Children.Count > 10)
              {                                    
                panel.Children.Add(new TextBlock{Text = "..."});
                return border;
              }

              // Each outline level indents by 19: a node at level 2 starts 38 to the right.
              var tb = new TextBlock
              {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(19*childNode.Level, 0, 0, 0),
              };

              var converter = new NMRichTextConverter(null, true)
              {
                ColorSetProvider =
                  Application.Current.MainWindow as IColorSetProvider
              };

              var inlines = converter.XmlToInlines(childNode.Topic.NMText);

              tb.Inlines.AddRange(inlines);

              panel.Children.Add(tb);
              // Remembers the block per node so its visibility can follow PreviewNodes.
              visualTextBlocks[childNode] = tb;
            }
          }
        }

        return border;
      }

      return null;
    }

    private Dictionary<TopicNode, TextBlock> visualTextBlocks = new Dictionary<TopicNode, TextBlock>();

    public IList<TopicNode> PreviewNodes
    {
      get
      {
        return previewNodes;
      }
    }

    private List<TopicNode> previewNodes = new List<TopicNode>();
    private Dictionary<TopicNode, string> topics = new Dictionary<TopicNode, string>();

    /// <summary>
    /// PreviewNodes holds either all top-level dragged nodes or none, so the feedback lines are all
    /// shown or all collapsed together.
    /// </summary>
    private void UpdatePreviewNodes()
    {      
      previewNodes.Clear();      

      if (TargetNode != null && effect != DragDropEffects.None &&
          SourceType == SourceDataType.Nodes && TopicNodeCollection != null)
      {
        foreach (TopicNode rootNode in TopicNodeCollection.TopLevelTopicNodes)
        {
          previewNodes.Add(rootNode);
        }
      }

      foreach (var pair in visualTextBlocks)
      {
        pair.Value.Visibility = Visibility.Collapsed;        
      }

      foreach (var rootNode in PreviewNodes)
      {        
        foreach (TopicNode node in rootNode.AllTopicNodesIncludingSelf)
        {
          if (visualTextBlocks.ContainsKey(node))
          {
            visualTextBlocks[node].Visibility = Visibility.Visible;
          }
        }
      }
    }

    public TopicNode.TopicNodesXmlCopy TopicNodeCollection { get; private set; }

    public enum SourceDataType
    {
      Nodes,
      /// <summary>
      /// Shares the value of Nodes, so any test for Nodes also matches it.
      /// </summary>
      LmapTopicNode = Nodes,
      Image,
      FileDrop,
      Dib,
      Unknown
    }

    public SourceDataType SourceType { get; private set; }

    public bool IsImageSource
    {
      get
      {
        return visualFeedback != null && visualFeedback is Image;
      }
    }

    public IDataObject DataObject
    {
      get
      {
        return dataObject;
      }
      set
      {
        // Only a null or a different data object is processed again; re-setting an equal one keeps
        // the parsed nodes and feedback.
        if (value == null || !value.Equals(dataObject))
        {
          this.dataObject = value;
          SourceType = SourceDataType.Unknown;
          if (dataObject != null)
          {
            string[] formats = dataObject.GetFormats();
            // The first listed format that matches decides SourceType; the rest are ignored.
            foreach (string format in formats)
            {
              if (format == NM5ImageFormat.Name || format == NMDataFormats.MineTroImageFormat.Name)
              {
                TopicNodeCollection = null;
                SourceType = SourceDataType.Image;
                break;
              }
              if (format == NM5DataFormat.Name)
              {
                string xml = value.GetData(NM5DataFormat.Name) as string;
                // Dragged topics are parsed into copies, and each copied node is marked as
                // previewing.
                TopicNodeCollection = new TopicNode.TopicNodesXmlCopy(xml);
                
                topics.Clear();
                foreach (var rootNode in TopicNodeCollection.TopLevelTopicNodes)
                {
                  topics[rootNode] = rootNode.Topic.Id;

                  foreach (var childNode in rootNode.AllTopicNodesIncludingSelf)
                  {
                    childNode.OutlineView.IsPreviewing = true;
                  }
                }

                SourceType = SourceDataType.Nodes;
                break;
              }
              if (format == DataFormats.FileDrop)
              {
                SourceType = SourceDataType.FileDrop;
                break;
              }
              if (format == DataFormats.Dib)
              {
                SourceType = SourceDataType.Dib;
                break;
              }
            }

            // PreviewNodes is not rebuilt here; it follows on the next change of TargetNode or
            // Effect.
            visualFeedback = GetVisualFeedback();
          }
          else
          {
            TopicNodeCollection = null;
          }
        }
      }
    }

    public DragDropEffects Effect
    {
      get
      {
        return effect;
      }
      set
      {
        // Only a real change rebuilds the preview.
        if (!value.Equals(effect))
        {
          effect = value;
          UpdatePreviewNodes();
        }
      }
    }

    private IDataObject dataObject;
    private DragDropEffects effect;

    public TopicNode TargetNode
    {
      get
      {
        return parentTopicNode;
      }
      set
      {
        // Setting null always rebuilds, so clearing the target empties PreviewNodes.
        if (value == null || !value.Equals(parentTopicNode))
        {
          parentTopicNode = value;
          UpdatePreviewNodes();
        }
      }
    }

    private TopicNode parentTopicNode;
  }
}
