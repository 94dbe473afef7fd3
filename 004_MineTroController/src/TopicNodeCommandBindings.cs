/*
 * Connects WPF routed commands for topic nodes to handlers that act on the current selection of an
 * ISelectionService. AddCommandBindings creates one instance per target that holds the selection
 * service. It registers the navigation, selection and expand bindings every time, and adds the
 * create, clipboard and edit bindings unless the target is a viewer. It also adds an InputBinding
 * for each input gesture declared on each routed command. Every handler re-reads the selection
 * when it runs, and many execute handlers group their changes for undo and then move the selection
 * onto the nodes they created or moved.
 */
namespace MineTro.Controller {
using System.Diagnostics;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Wpf;
using System;
using Environment = System.Environment;
using MineTro.Utils;
using MineTro.Utils.IO;
using System.Linq;
using MineTro.Utils.Collections.Generic;
using Utils.Logging;


/// <summary>
/// Instances come only from AddCommandBindings, since the constructor is private; the bindings'
/// delegates point at an instance's methods, so the target's CommandBindings keep it alive.
/// </summary>
public class TopicNodeCommandBindings {
	/// <summary> 
	/// Defines how the map expands
	/// </summary>
	public enum ExpandLevel
	{
		/// <summary>
		/// cmdExpandCollapseLevel passes a value of this enum to
		/// EnumHelper&lt;ExpandLevel&gt;.NextValue to choose the next level, so keep the
		/// declaration order in mind before adding or reordering members.
		/// </summary>
		Collapsed,
		OneLevel,
		TwoLevels,
		AllLevels
	}
	
	/// <summary> The selection provider </summary>
	private ISelectionService selectionProvider;
	
	private TopicNodeCommandBindings(
		ISelectionService selectionProvider)
	{
		this.selectionProvider = selectionProvider;
	}
	
	public static void AddCommandBindings(  UIElement target, ISelectionService selectionProvider, bool isViewer, bool isThemeEditor = false)
	{
		// One instance per call; its handler methods become the delegates inside every binding
		// built below.
		TopicNodeCommandBindings cmdBindings = 
			new TopicNodeCommandBindings(
				selectionProvider);
					
		// Viewers get only the ten navigation and expand bindings. Union compares CommandBinding
		// objects by reference, and every binding here is a new instance, so it just joins the two
		// arrays.
		CommandBinding[] cmds =
			isViewer
				? cmdBindings.topicNodeCommandBindings()
				: cmdBindings.topicNodeCommandBindings().Union(cmdBindings.createTopicNodeCommandBindings(isThemeEditor)).ToArray();
		target.CommandBindings.AddRange( cmds );
		
		// Registering a CommandBinding alone gives no keyboard shortcut, so each routed command's
		// declared gestures are also bound on the target; commands that are not RoutedCommand are
		// skipped.
		foreach(CommandBinding cmd in cmds){			
			RoutedCommand comd = cmd.Command as RoutedCommand;
			if(comd == null)
				continue;
			// InputGestures is a non-generic collection, so each entry is type-checked before it
			// is wrapped in an InputBinding.
			foreach(object iBinding in comd.InputGestures)			
				if(iBinding is InputGesture)				
					target.InputBindings.Add(new InputBinding(cmd.Command, iBinding as InputGesture));			
		}
	}

#region Basic Properties

	/// <summary>
	/// Lazily casts each selected item to TopicNode, so every access re-queries the selection
	/// service, and enumeration throws InvalidCastException if an item is not a TopicNode.
	/// </summary>
	private IEnumerable<TopicNode> SelectedTopicNodes {
		get {
			return this.selectionProvider.SelectedTopicNodes.Cast<TopicNode>();
		}
	}

	/// <summary>
	/// Null when no map is selected or when the first selected map is not a Map.
	/// </summary>
	private Map FirstSelectedMap {
		get {
			return this.selectionProvider.SelectedMaps.FirstOrDefault() as Map;
		}
	}

	/// <summary>
	/// Gates the floating-topic command: at least one selected node must be something other than a
	/// link line, which is false for an empty selection.
	/// </summary>
	private bool HasNonLinkLineSelection {
		get {
			return this.selectionProvider != null && this.SelectedTopicNodes != null
				&& this.SelectedTopicNodes.Any(n => !n.IsLinkLine);
		}
	}

	/// <summary>
	/// True when at least one topic node is selected.
	/// </summary>
	private bool SelectionIsValid {
		get {
			return this.selectionProvider != null && this.SelectedTopicNodes != null
				&& !this.SelectedTopicNodes.IsEmpty();
		}
	}

#endregion
	
#region CommandBindings
	/// <summary>
	/// The theme editor leaves out CreateBoundary, IgnoreShapeInLayout, ForceArrangeSubNodes,
	/// SetChildrenInheritValues and CreateMapFromTopic, so it gets 8 bindings here instead of 13.
	/// </summary>
	private CommandBinding[] createTopicNodeCommandBindings(bool isThemeEditor) 
	{
		List<CommandBinding> res = new List<CommandBinding>();
		
		res.Add( new CommandBinding(DataCommands.CreateTopicNode			, cmdCreateTopicNode			, cmdCreateTopicNode_CanExecute));
		res.Add( new CommandBinding(DataCommands.CreateSiblingNode			, cmdCreateSiblingNode			, cmdCreateSiblingNode_CanExecute));
		res.Add( new CommandBinding(DataCommands.CreateCallout				, cmdCreateCallout				, cmdCreateCallout_CanExecute));
		res.Add( new CommandBinding(DataCommands.CreateFloatingTopic		, cmdCreateFloatingTopic		, cmdCreateFloatingTopic_CanExecute));
		
		if(!isThemeEditor)
		{
			res.Add( new CommandBinding(DataCommands.CreateBoundary				, cmdCreateBoundary				, cmdCreateBoundary_CanExecute));
		}
		
		
		res.Add( new CommandBinding(ApplicationCommands.Copy				, cmdCopy						, cmdCopy_CanExecute));
		res.Add( new CommandBinding(ApplicationCommands.Cut					, cmdCut						, cmdCut_CanExecute));
		res.Add( new CommandBinding(ApplicationCommands.Paste				, cmdPaste						, cmdPaste_CanExecute));
		res.Add( new CommandBinding(DataCommands.Edit						, cmdEdit						, cmdEdit_CanExecute));
		
		if(!isThemeEditor)
		{		
			res.Add( new CommandBinding(DataCommands.IgnoreShapeInLayout		, cmdIgnoreShapeInLayout		, cmdIgnoreShapeInLayout_CanExecute));
			
			res.Add( new CommandBinding(DataCommands.ForceArrangeSubNodes		, cmdForceArrange				, cmdForceArrange_CanExecute));
			
		}
		
		
		if(!isThemeEditor)
		{
			res.Add( new CommandBinding(DataCommands.SetChildrenInheritValues	, cmdSetChildrenInheritvalues	, cmdSetChildrenInheritvalues_CanExecute));
			res.Add( new CommandBinding(DataCommands.CreateMapFromTopic			, cmdCreateMapFromtopic			, cmdCreateMapFromtopic_CanExecute));
		}
		
		
		
		return res.ToArray();
	}
	
	/// <summary>
	/// Bindings present in every mode. All five expand and collapse commands share
	/// cmdExpand_CanExecute, so they are enabled and disabled together.
	/// </summary>
	private CommandBinding[] topicNodeCommandBindings()
	{
		return 
			new CommandBinding[] {
					new CommandBinding(DataCommands.MoveUp					, cmdMoveUp						, cmdMoveUp_CanExecute),
					new CommandBinding(DataCommands.MoveDown				, cmdMoveDown					, cmdMoveDown_CanExecute),
					new CommandBinding(DataCommands.MoveLeft				, cmdMoveLeft					, cmdMoveLeft_CanExecute),
					new CommandBinding(DataCommands.MoveRight				, cmdMoveRight					, cmdMoveRight_CanExecute),
					
					new CommandBinding(DataCommands.SelectTopic				, cmdSelectTopic				, cmdSelectTopic_CanExecute),
	
					new CommandBinding(DataCommands.CycleExpandCollapseLevel, cmdExpandCollapseLevel		, cmdExpand_CanExecute),
					new CommandBinding(DataCommands.ExpandOneLevel			, cmdExpandOne					, cmdExpand_CanExecute),
					new CommandBinding(DataCommands.ExpandTwoLevels			, cmdExpandTwo					, cmdExpand_CanExecute),
					new CommandBinding(DataCommands.ExpandAllLevels			, cmdExpandAll					, cmdExpand_CanExecute),
				    new CommandBinding(DataCommands.Collapse				, cmdCollapseAll				, cmdExpand_CanExecute),
				};
	}

	#region Transformation stuff

	/// <summary>
	/// Calls ForceArrange on every selected node inside one undo group on the first selected map,
	/// so a single undo reverts all of them.
	/// </summary>
	private void cmdForceArrange(object sender, ExecutedRoutedEventArgs e)
	{
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.FirstSelectedMap))
        {
		    foreach (TopicNode node in this.SelectedTopicNodes) {
			    node.ForceArrange();
		    }
        }
	}
	
	private void cmdForceArrange_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Enabled as soon as any selected node has children, even if other selected nodes have
		// none.
		e.CanExecute = this.SelectedTopicNodes.Any(item => item.HasChildren);
        // The undo source is the first selected node, or null for an empty selection.
        CommandTool.SetUndoSource(e, this.SelectedTopicNodes.FirstOrDefault());
	}
	
	/// <summary>
	/// The string parameter picks which style group to toggle; a non-string parameter makes the
	/// command do nothing.
	/// </summary>
	private void cmdSetChildrenInheritvalues(object sender, ExecutedRoutedEventArgs e)
	{
        using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.FirstSelectedMap))
        {
		    object parameter = CommandTool.GetParameter(e);
		    if(parameter is string)
		    {
			    string toSet = parameter as string;
				    
				    using(UndoManager.BeginGroup(FirstSelectedMap, "ChildrenInherits"))
				    {
				    foreach(TopicNode selItem in this.SelectedTopicNodes)
				    {
					    Data.Style s = getStyle(toSet, selItem);
					    if(s != null)
					    {
						    // Each node's flag is inverted on its own, so a mixed selection stays
						    // mixed: nodes at true become false and nodes at false become true.
						    s.ChildrenInheritValues = !s.ChildrenInheritValues;
					    }
				    }
				    }
		    }
        }
	}
	
	/// <summary>
	/// Turns a style id into the matching style of the node's view. Null or empty ids, and unknown
	/// ids (which are logged at Debug), give null, and callers skip null.
	/// </summary>
	private Data.Style getStyle(string id, TopicNode selItem)
	{
		if(string.IsNullOrEmpty(id))
			return null;
			
		// The id is lower-cased before matching, so a case only matches if its CommandNames
		// constant is itself in lower case.
		switch(id.ToLowerInvariant())
		{		
			case CommandNames.Fill:
				return selItem.View.TopicNodeStyle.FillStyle;
			
			case CommandNames.Line:
				return selItem.View.TopicNodeStyle.LineStyle;
				
			case CommandNames.Shape:
				return selItem.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle;

			case CommandNames.Effect:
				return selItem.View.TopicNodeStyle.EffectStyle;
			
			default:
				Logger.Shared.Log(LogSeverity.Debug, "Unknown style {0}".FormatWith(id));
				break;	
		}
		
		return null;
	}

    private void cmdSetChildrenInheritvalues_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
    	
    	string id = CommandTool.GetParameter(e) as string;
		// Enabled for any non-empty selection, whatever the parameter is.
		e.CanExecute = SelectionIsValid;
		
		if(e.CanExecute)
		{
			// The checked state sent back through CommandTool.SetValue comes from the first
			// selected node only, even if other nodes differ.
			Data.Style s = getStyle(id, this.SelectedTopicNodes.First());
			if(s != null)
				CommandTool.SetValue(e, s.ChildrenInheritValues);    
		}

         CommandTool.SetUndoSource(e, FirstSelectedMap);
    }
    
	#endregion     
     
     
#region Map Command
	

	/// <summary>
	/// Moves each selected top-level subtree into a new map of the same document. The source node
	/// stays in place without its children, and the source node and the new root get topic links to
	/// each other. The last map created is selected afterwards.
	/// </summary>
	private void cmdCreateMapFromtopic(object sender, ExecutedRoutedEventArgs e)
	{
		if(FirstSelectedMap == null)
			return;

        Map newMap = null;
        using (IUndoGroup undoGroup = FirstSelectedMap.Document.BeginUndoGroup("CreateMapFromTopic"))
		    {	
		    	IEnumerable<TopicNode> topLevelNodes = 
		    		TopicNode.GetTopLevelNodes(this.SelectedTopicNodes);
		    	
		    	// Link lines and shapes cannot become a map root; ToArray fixes the list before
		    	// the loop changes the tree.
		    	foreach (TopicNode node in topLevelNodes.Where(n => !n.IsLinkLine && !n.IsShape).ToArray()) {
			    	string[] selectedIds = node.AllTopicNodesIncludingSelf.Select(n => n.Id).ToArray();
			    	
			    	// Only link lines with both ends inside this subtree move to the new map;
			    	// lines that cross the subtree boundary stay behind.
			    	TopicNode[] linkLines = node.Map.LinkLines.Where(l => selectedIds.Contains(l.LinkLineData.StartTopicNodeID) && selectedIds.Contains(l.LinkLineData.EndTopicNodeID)).ToArray();
			    	
			    	// The copy must be taken before the Clear below, otherwise the serialized
			    	// subtree would have no children.
			    	string xmlCopy = TopicNode.Copy(new[] { node });
			    	// The subtree is moved, not duplicated: the source node keeps its own content
			    	// but loses all its subtopics.
			    	node.SubTopics.Clear();
			    	
			    	// Create map
			    	Map map = new Map();
			    	// Overwritten on each pass, so with several eligible nodes only the last new
			    	// map is selected.
			    	newMap = map;
			    	
			    	// Create Root
			    	FirstSelectedMap.Document.AddMap(map);
					// The new map takes the theme of the map the node came from.
					map.Theme = node.Map.Theme;
					
					// Pastes the copy under the new map's default root; First takes the node that
					// was pasted, which then becomes the root.
					TopicNode rootNode = map.RootTopic.Paste(new TopicNode.TopicNodesXmlCopy(xmlCopy), -1, false).First();
					
					// Create floatings
					TopicNode[] newFloatings = map.FloatingTopics.ToArray();
					
					// Takes whatever floating topics the new map holds right after the paste. When
					// the pasted node is not itself floating, they are detached here and re-added
					// below as ordinary subtopics of the new root.
					if(!rootNode.IsFloatingTopic)
						foreach(TopicNode t in newFloatings)
							t.Remove();
					
					// Detaches the pasted node from the default root so that it can replace that
					// root.
					rootNode.Remove();
					// Read before the next line overwrites the node type, which would otherwise
					// hide whether it was floating.
					bool newRootWasFloating = rootNode.IsFloatingTopic;
					rootNode.TopicNodeType = TopicNodeType.Topic;
					map.SetRootTopicUnsafe(rootNode);
					
					if(!newRootWasFloating)
						rootNode.SubTopics.AddRange(newFloatings);

					// Add links, it's complicated...				
					node.Topic.AddTopicLink(rootNode.Topic, null);
					rootNode.Topic.AddTopicLink(node.Topic, null);
			    	
			    	// Each moved link line keeps its ends, except that ends pointing at the source
			    	// node's Id are rewritten to the new root's Id.
			    	foreach(TopicNode linkline in linkLines)
			    	{			    		
			    		map.AddLinkLine(linkline);
			    		
			    		if(linkline.LinkLineData.EndTopicNodeID == node.Id)
			    		{			    			
			    			linkline.LinkLineData.EndTopicNodeID = rootNode.Id;
			    		}

			    		if(linkline.LinkLineData.StartTopicNodeID == node.Id)
			    		{			    			
			    			linkline.LinkLineData.StartTopicNodeID = rootNode.Id;
			    		}
			    	}
		    	}
		    	
		    	// If no node was eligible, nothing is created and the selection is left unchanged.
		    	if(newMap != null)
					this.selectionProvider.Select(newMap);
		    }
	}
	
	private void cmdCreateMapFromtopic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Uses the same rule as the execute handler: at least one selected node that is neither a
		// link line nor a shape.
		e.CanExecute = this.selectionProvider != null && this.SelectedTopicNodes != null 
			&& this.SelectedTopicNodes.Any(e1 => !e1.IsLinkLine && !e1.IsShape);
	}
#endregion
	
#region Ignore Shape In Layout

	/// <summary>
	/// Applies the boolean parameter only to selected nodes whose type is Shape; other selected
	/// nodes are left unchanged.
	/// </summary>
	private void cmdIgnoreShapeInLayout(object sender, ExecutedRoutedEventArgs e)
	{

		bool res = getValueForIgnoreInLayout(e.Parameter);
		foreach(TopicNode node in this.SelectedTopicNodes.Where(n => n.TopicNodeType == TopicNodeType.Shape)){
			node.View.IgnoreShapeInLayout = res;
		}
	}
	
	private void cmdIgnoreShapeInLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// The parameter must be a bool or a string that bool.TryParse accepts (for example "True"
		// or "false", in any case), and at least one selected node must be a shape.
		e.CanExecute = SelectionIsValid && validValueForIgnoreInLayout(e.Parameter) && this.SelectedTopicNodes.Any(n => n.IsShape);
	}
	#endregion
	
#region Create Topic
	
	/// <summary>
	/// Expands the first selected node before creating so that the new child is visible. Afterwards
	/// the selection moves to the new nodes and the first one enters edit mode; an empty result
	/// leaves the selection as it was.
	/// </summary>
	private void cmdCreateTopicNode(object sender, ExecutedRoutedEventArgs e)
	{		
		TopicNodeView topLevelNodeView = this.SelectedTopicNodes.First().View;
		topLevelNodeView.IsExpanded = true;
		IList<TopicNode> newNodes = CommonCmdActions.CreateTopicNode_CmdExecuted(this.SelectedTopicNodes);
		if(newNodes.Count == 0)
			return;

		// Iterates a ToArray snapshot because the selection sequence is re-queried lazily and the
		// loop changes the IsSelected flags it reports.
		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in newNodes){
			node.IsSelected = true;
		}
		newNodes.First().View.IsEditing = true;
	}


    private void cmdCreateTopicNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.CreateTopicNode_CanExecute(this.SelectedTopicNodes, e);
	}

 	
	/// <summary>
	/// Same selection handover as cmdCreateTopicNode, but without expanding any node first.
	/// </summary>
	private void cmdCreateSiblingNode(object sender, ExecutedRoutedEventArgs e)
	{
		IList<TopicNode> newNodes = CommonCmdActions.CreateSiblingNode_CmdExecuted(this.SelectedTopicNodes);
		if(newNodes.Count == 0)
			return;

		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in newNodes){
			node.IsSelected = true;
		}
		newNodes.First().View.IsEditing = true;
	}

    private void cmdCreateSiblingNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.CreateSiblingNode_CanExecute(this.SelectedTopicNodes, e);
	}
	
	private void cmdCreateCallout(object sender, ExecutedRoutedEventArgs e)
	{
		// If the node-count check on the first selected node fails, nothing is created.
		if(!CommonCmdActions.PerformNaxTopicNodeNumberCheck(
		        			this.SelectedTopicNodes.First()))
		{
			return;
		}
		
		TopicNode firstCallout = null;
		using( UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()) )
		{
			// Adds one new callout to each selected node that can take children, all in one undo
			// group; the snapshot keeps the loop stable while children are added.
			foreach (TopicNode node in this.SelectedTopicNodes.Where(n => n.CanAddChildNode).ToArray()){
				TopicNode callout = new TopicNode() {
					TopicNodeType = TopicNodeType.Callout, 
					Topic = new Topic(Resources.NewCallout)};
		
				if(firstCallout == null)
					firstCallout = callout;
					
				node.SubTopics.Add(callout);
			}
			
			if(firstCallout != null)
			{
				// Even when several callouts were created, only the first ends up selected and in
				// edit mode.
				SelectedTopicNodes.ToList().ForEach(n => n.IsSelected = false);
				firstCallout.IsSelected = true;
				firstCallout.View.IsEditing = true;
			}
		}		
	}

    private void cmdCreateCallout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Enabled when at least one selected node can take a child node.
		e.CanExecute = SelectionIsValid && !
			SelectedTopicNodes.Where(n => n.CanAddChildNode)
			.IsEmpty();
	}
	
	/// <summary>
	/// Creates exactly one floating topic, however many nodes are selected. It goes under the
	/// top-level parent of the first selected node and is not wrapped in an undo group here.
	/// </summary>
	private void cmdCreateFloatingTopic(object sender, ExecutedRoutedEventArgs e)
	{
		if(!CommonCmdActions.PerformNaxTopicNodeNumberCheck(
		        			this.SelectedTopicNodes.First()))
		{
			return;
		}
		
		TopicNode floatingNode = null;
		
		TopicNode floatingTopicNode = new TopicNode() {TopicNodeType = TopicNodeType.FloatingTopic};
		floatingTopicNode.Topic = new Topic(Resources.NewFloatingTopic);
		floatingNode = floatingTopicNode;

			
		SelectedTopicNodes.First().TopLevelParent.SubTopics.Add(floatingNode);
		SelectedTopicNodes.ToList().ForEach(n => n.IsSelected = false);
		floatingNode.IsSelected = true;
		floatingNode.View.IsEditing = true;
	}

    private void cmdCreateFloatingTopic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		e.CanExecute = HasNonLinkLineSelection;
	}
	
	/// <summary>
	/// Adds at most one boundary per node: nodes that already have a boundary are skipped. The
	/// first new boundary is selected but, unlike callouts, it does not enter edit mode.
	/// </summary>
	private void cmdCreateBoundary(object sender, ExecutedRoutedEventArgs e)
	{
		
		if(!CommonCmdActions.PerformNaxTopicNodeNumberCheck(
		        			this.SelectedTopicNodes.First()))
		{
			return;
		}
		
		TopicNode firstBoundary = null;
		using( UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
			foreach (TopicNode node in this.SelectedTopicNodes.Where(n => n.CanAddChildNode && n.Boundary == null)) {
				TopicNode boundary = new TopicNode() {TopicNodeType = TopicNodeType.Boundary};
				boundary.Topic = new Topic();
		
				if(firstBoundary == null)
					firstBoundary = boundary;
					
				node.Boundary = boundary;				
			}
			
			if(firstBoundary != null)
			{
				SelectedTopicNodes.ToList().ForEach(n => n.IsSelected = false);
				firstBoundary.IsSelected = true;
			}
		}		
	}
	
	private void cmdCreateBoundary_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Only CanAddChildNode is checked here, so the command can be enabled when every eligible
		// node already has a boundary; the execute handler then creates nothing and leaves the
		// selection as it is.
		e.CanExecute = SelectionIsValid && !SelectedTopicNodes.Where(n => n.CanAddChildNode).IsEmpty();
	}

    private bool validValueForIgnoreInLayout(object e)
    {
        // A null or non-string, non-bool value fails TryParse and gives false.
        return e is bool || bool.TryParse(e as string, out bool bRes);
    }

    private bool getValueForIgnoreInLayout(object e)
    {
        // Accepts the same two forms as validValueForIgnoreInLayout; a string that is not a
        // boolean makes bool.Parse throw FormatException.
        return e is bool ? (bool)e : bool.Parse(e as string);
    }

    #endregion
     
#region Copy & Paste

	private void cmdCopy(object sender, ExecutedRoutedEventArgs e)
	{
        // Copy and cut only forward the current selection to CommonCmdActions.
        CommonCmdActions.Copy_CmdExecuted(this.SelectedTopicNodes);
	}

    private void cmdCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.Copy_CanExecute(this.SelectedTopicNodes, e);
	}
	
	private void cmdCut(object sender, ExecutedRoutedEventArgs e)
	{
        CommonCmdActions.Cut_CmdExecuted(this.SelectedTopicNodes);
	}
		
	private void cmdCut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
        CommonCmdActions.Cut_CanExecute(this.SelectedTopicNodes, e);
	}

    
	private void cmdPaste(object sender, ExecutedRoutedEventArgs e)
	{
        // Clipboard formats are tried in this order: image (the system image or the app image
        // format), then text, then a file drop list, then the app's node data.
        if (Clipboard.ContainsImage() ||
            Clipboard.ContainsData(DataCommands.NM5ImageFormat.Name))
        {
            TopicNode node = this.SelectedTopicNodes.First();
            NMImageLocation targetLocation = NMImageLocation.Content;
            // Shape nodes take the pasted image as their shape image; all other nodes take it as
            // their content image.
            if (node.IsShape)
            {
                targetLocation = NMImageLocation.Shape;
            }
            NMImage targetImage = node.Topic.GetTopicImage(targetLocation);
            Paste_Image(targetImage, node, targetLocation);
        }
        else if (Clipboard.ContainsText(TextDataFormat.Text))
        {
            // Text becomes links: each non-empty line that NMLink.IsUrl accepts is added to the
            // first selected node, other lines are ignored, and text with no URL changes nothing.
            string currentText = Clipboard.GetText(TextDataFormat.Text).Trim();

            // Splits on Environment.NewLine with empty entries removed, so two URL lines with a
            // blank line between them give two entries.
            foreach (string sUrlContent in currentText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (NMLink.IsUrl(sUrlContent))
                {
                    TopicNode topicNode = SelectedTopicNodes.FirstOrDefault();
                    topicNode.Topic.Links.Add(new NMLink { Url = sUrlContent });
                }
            }
        }
        else if (Clipboard.ContainsFileDropList())
        {
            StringCollection droppedFiles = Clipboard.GetFileDropList();
            TopicNode topicNode = SelectedTopicNodes.FirstOrDefault();
            // A single image file becomes a topic image, but only when the first selected node can
            // have a content image; any other drop falls through and is added as links.
            if (droppedFiles != null && droppedFiles.Count == 1 && topicNode != null && topicNode.Topic != null && topicNode.CanHaveContentImage)
            {
                string dropFile = droppedFiles[0];
                if (IsImageFile(dropFile))
                {
                    string resourceID = ResourceManager.CreateResourceFromImage(dropFile);

                    NMImage[] images = { topicNode.Topic.LeftImage, topicNode.Topic.RightImage, topicNode.Topic.TopImage, topicNode.Topic.BottomImage};
                    // Uses the first empty slot in the order left, right, top, bottom; if all four
                    // are set, the left image is replaced. For example, with left and right
                    // filled, the top slot is used.
                    NMImage img = images.FirstOrDefault(i => i.ResourceID == null) ?? images.First();
                    img.ResourceID = resourceID;
                    // Returning here stops the image file from also being added as a link.
                    return;
                }
            }

            // Each dropped path becomes one link on the first selected node, grouped so that a
            // single undo removes them all.
            using (UndoManagerGroup undoGroup = UndoManager.BeginGroup(topicNode, "DropFileNames"))
            {
                foreach (string fileName in droppedFiles)
                {
                    topicNode.Topic.Links.Add(new NMLink { Url = fileName });
                }
            }
        }
        else
        {
            // Only the app's own node data remains, so a normal node paste runs.
            IList<TopicNode> newNodes = CommonCmdActions.Paste_CmdExecuted(this.SelectedTopicNodes);

            if (newNodes.Count > 0)
            {
                foreach (TopicNode node in this.SelectedTopicNodes.ToArray())
                {
                    node.IsSelected = false;
                }

                // Pasted nodes that are hidden are not selected; only visible ones receive the
                // selection.
                foreach (TopicNode node in newNodes.Where(n => !n.IsHidden))
                {
                    node.IsSelected = true;
                }
            }
        }
    }

    /// <summary>
    /// Check if the file is an image file
    /// </summary>
    /// <param name="file">Path to file</param>
    /// <returns>True if file is image file</returns>
    public static bool IsImageFile(string file)
    {
        // Checks a file by actually loading it with System.Drawing: any exception, such as a
        // missing file or an unsupported format, counts as not an image. The loaded image is
        // disposed at once.
        try
        {
            using (System.Drawing.Image.FromFile(file))
            {
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

		
	private void cmdPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Requires exactly one selected node and any of the five formats that cmdPaste handles;
		// plain text counts here even if it contains no URL.
		e.CanExecute = this.SelectedTopicNodes != null && this.SelectedTopicNodes.Count() == 1 && (Clipboard.ContainsData(DataCommands.NM5DataFormat.Name) || Clipboard.ContainsData(DataCommands.NM5ImageFormat.Name) || Clipboard.ContainsImage() || Clipboard.ContainsText(TextDataFormat.Text) || Clipboard.ContainsFileDropList());
	}

    /// <summary>
    /// Paste image into NMImage
    /// </summary>
    /// <param name="targetNMImage"></param>
    public void Paste_Image(NMImage targetNMImage, TopicNode targetNode, NMImageLocation targetLocation)
    {
        // Every paste path ends by setting the view image at the target location to Uniform
        // stretch, even when the clipboard gave no bitmap.
        System.Windows.Media.Stretch stretch = System.Windows.Media.Stretch.Uniform;
        // The app's image format carries an XML copy, whose size and resource id are copied onto
        // the target image. Otherwise the system bitmap is turned into a new resource.
        if (Clipboard.ContainsData(DataCommands.NM5ImageFormat.Name))
        {
            string data = Clipboard.GetData(DataCommands.NM5ImageFormat.Name) as string;

            NMImage pasteImage = NMImage.FromXmlCopy(data);

            targetNMImage.Width = pasteImage.Width;
            targetNMImage.Height = pasteImage.Height;
            targetNMImage.ResourceID = pasteImage.ResourceID;
        }
        else
        {
            // PNG encoding 
            System.Windows.Media.Imaging.BitmapSource bmpSource = Clipboard.GetImage();
            // If the clipboard returns no bitmap, the target image is left unchanged.
            if (bmpSource != null)
            {
                System.Windows.Media.Imaging.PngBitmapEncoder pngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                pngEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmpSource));
                using (TemporaryFile image = new TemporaryFile())
                {
                    // The inner using closes the stream, so the PNG is fully written before its
                    // path is handed to CreateResourceFromImage.
                    using (System.IO.FileStream stream = System.IO.File.Create(image.Path))
                    {
                        pngEncoder.Save(stream);
                    }
                    targetNMImage.ResourceID = ResourceManager.CreateResourceFromImage(image.Path);
                }
            }
        }
        targetNode.View.TopicShapeLayout.GetViewImage(targetLocation).LayoutMode = stretch;
    }

     #endregion

#region Move

	/// <summary>
	/// The four move handlers share one pattern: CommonCmdActions moves the nodes and the selection
	/// moves to the nodes it returns. An empty result keeps the current selection.
	/// </summary>
	private void cmdMoveUp(object sender, ExecutedRoutedEventArgs e)
	{
		IList<TopicNode> movedNodes = CommonCmdActions.MoveUp_CmdExecuted(this.SelectedTopicNodes);
		if(movedNodes.Count == 0)
			return;
		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in movedNodes){
			node.IsSelected = true;
		}
	}
	
	private void cmdMoveUp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.MoveUp_CanExecute(this.SelectedTopicNodes, e);
	}

	private void cmdMoveDown(object sender, ExecutedRoutedEventArgs e)
	{
		IList<TopicNode> movedNodes = CommonCmdActions.MoveDown_CmdExecuted(this.SelectedTopicNodes);
		if(movedNodes.Count == 0)
			return;
		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in movedNodes){
			node.IsSelected = true;
		}
	}
	
	private void cmdMoveDown_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.MoveDown_CanExecute(this.SelectedTopicNodes, e);
	}

	private void cmdMoveLeft(object sender, ExecutedRoutedEventArgs e)
	{
		IList<TopicNode> movedNodes = CommonCmdActions.MoveLeft_CmdExecuted(this.SelectedTopicNodes);
		if(movedNodes.Count == 0)
			return;
		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in movedNodes){
			node.IsSelected = true;
		}
	}

	private void cmdMoveLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.MoveLeft_CanExecute(this.SelectedTopicNodes, e);
	}


	private void cmdMoveRight(object sender, ExecutedRoutedEventArgs e)
	{
		IList<TopicNode> movedNodes = CommonCmdActions.MoveRight_CmdExecuted(this.SelectedTopicNodes);
		if(movedNodes.Count == 0)
			return;
		foreach(TopicNode node in this.SelectedTopicNodes.ToArray()){
			node.IsSelected = false;
		}
		foreach(TopicNode node in movedNodes){
			node.IsSelected = true;
		}
	}

	private void cmdMoveRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		CommonCmdActions.MoveRight_CanExecute(this.SelectedTopicNodes, e);
	}
    #endregion
     

#region Edit Topic Properties

	private void cmdEdit(object sender, ExecutedRoutedEventArgs e)
	{
		// Puts the first selected node into edit mode; CanExecute below makes sure that is the
		// only selected node.
		this.SelectedTopicNodes.First().View.IsEditing = true;
	}
	
	private void cmdEdit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Disabled unless exactly one node is selected and it is not already being edited.
		e.CanExecute = this.SelectedTopicNodes.Count() == 1 && !this.SelectedTopicNodes.First().View.IsEditing;
	}
	
#endregion

#region Select Topic

	private void cmdSelectTopic(object sender, ExecutedRoutedEventArgs e)
	{		
		// The parameter names a SelectTopicType; a null or empty parameter does nothing.
		object param = CommandTool.GetParameter(e);
		if(string.IsNullOrEmpty((string)param))
			return;	

		SelectTopicType type = Converter.ToValue<SelectTopicType>(param);

		
		// The snapshot keeps the starting set fixed, because the cases below select more nodes.
		// The nodes selected before stay selected, since nothing is deselected here.
		TopicNode[] selectedTopicNodes = this.SelectedTopicNodes.ToArray();		
		switch(type)
		{
			case SelectTopicType.Siblings:
				// Selects every default-type child of each selected node's parent, the node itself
				// included. Nodes without a parent, and nodes that are not of the default type,
				// add nothing.
				selectedTopicNodes.Where(e2 => e2.IsDefaultTopicType).ForEach(e1 => {
					if(e1.ParentTopicNode != null)
					{
						e1.ParentTopicNode.SubTopics.Where(e2 => e2.IsDefaultTopicType).ForEach(e2 => e2.IsSelected = true);
					}
				});
				
				break;
				
			case SelectTopicType.Children:
				// Only expanded nodes add their direct default-type children.
				selectedTopicNodes.Where(e2 => e2.IsExpanded).ForEach(e1 => {
					e1.SubTopics.Where(e2 => e2.IsDefaultTopicType).ForEach(e2 => e2.IsSelected = true);
				}); 
				break;
				
			case SelectTopicType.Descendants:
				selectedTopicNodes.ForEach(e2 => SelectVisibleDescendants(e2));
				break;
		}
	}



    /// <summary>
    /// Select all descendants that are visible
    /// </summary>
    /// <param name="node">Topic to start select</param>
    public void SelectVisibleDescendants(TopicNode node)
	{
		// Recursion stops at any node whose view is collapsed. Only default-type children are
		// selected and descended into, and the starting node itself is not selected here.
		if(!node.View.IsExpanded)
			return;

		node.SubTopics.Where(e => e.IsDefaultTopicType).ForEach(e => {
			e.IsSelected = true;
			SelectVisibleDescendants(e);
	    });
	}

	
	private void cmdSelectTopic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		
		object param = CommandTool.GetParameter(e);
		
		// Without a selection or a parameter, the command is disabled.
		if(!SelectionIsValid || string.IsNullOrEmpty((string)param))
		{
			e.CanExecute = false;
			return;
		}
		
		
		
		SelectTopicType type = Converter.ToValue<SelectTopicType>(param);

		switch(type)
		{
			case SelectTopicType.Siblings:
				// Enabled only when some selected default-type node has at least one other
				// default-type sibling, meaning its parent has more than one default-type child.
				foreach(TopicNode node in this.SelectedTopicNodes.Where(e2 => e2.IsDefaultTopicType))
					if(node.ParentTopicNode != null && node.ParentTopicNode.SubTopics.Where(e2 => e2.IsDefaultTopicType).Count() > 1){
						e.CanExecute = true;
						return;
					}
				break;
				
			case SelectTopicType.Children:
			case SelectTopicType.Descendants:
				// Children and Descendants share one test: some expanded selected node has at
				// least one default-type child.
				foreach(TopicNode node in this.SelectedTopicNodes.Where(e2 => e2.IsExpanded))
					if(!node.SubTopics.Where(e2 => e2.IsDefaultTopicType).IsEmpty()){
						e.CanExecute = true;
						return;
					}
				break;
		}

		// Reached when no case returned early, including parameter values that have no case above.
		e.CanExecute = false;
	}
	
#endregion Select Topic
     
#region Expand / Collapse

	/// <summary>
	/// Get the expance level of a topicnode
	/// </summary>
	/// <param name="node">Topic Node to match</param>
	/// <returns>The expand level of the specified node</returns>
	private ExpandLevel getExpandLevel(TopicNode node)
	{
		// Works out the current level by looking down the tree: a collapsed node is Collapsed.
		// Children that have no children of their own do not count.
		if(!node.IsExpanded)
			return ExpandLevel.Collapsed;
		
		TopicNode[] visibleChildren = node.Children.Where(e => e.HasChildren).ToArray();

		// With no child that has children, everything is already shown; for example, an expanded
		// root with only three leaf children gives AllLevels.
		if(visibleChildren.IsEmpty())
			return ExpandLevel.AllLevels;
		
		// One level
		if(visibleChildren.Any(e => !e.IsExpanded))
			return ExpandLevel.OneLevel;
		
		// All children expanded one step further
		TopicNode[] next = visibleChildren.SelectMany(e => e.Children.Where(e2=> e2.HasChildren)).ToArray();
		// Repeats the test one level deeper, on grandchildren that have children.
		if(next.IsEmpty())
			return ExpandLevel.AllLevels;
		
		// Two levels
		if(next.Any(e => !e.IsExpanded))
			return ExpandLevel.TwoLevels;
		
		if(next.Any(e => !e.HasChildren))
			return ExpandLevel.AllLevels;
		
		// All expanded
		if(node.AllTopicNodesIncludingSelf.Where(e => e.IsDefaultTopicType && e.HasChildren).All(e => e.IsExpanded))
			return ExpandLevel.AllLevels;
		
		// Two levels
		return ExpandLevel.TwoLevels;
	}
	
	/// <summary>
	/// Sets the expand level to the specified node
	/// </summary>
	/// <param name="node">Topic to set</param>
	/// <param name="level">Level to open node</param>
	public static void SetExpandLevel(TopicNode node, ExpandLevel level)
	{
		// OneLevel expands the node and collapses each subtopic that has subtopics. TwoLevels does
		// the same one level deeper, but only for default-type subtopics; other types are
		// collapsed.
		switch(level)
		{
			case ExpandLevel.OneLevel:
				foreach(TopicNode subNode in node.SubTopics){
					if(subNode.HasSubTopics)
						subNode.IsExpanded = false;
				}
				node.IsExpanded = true;
				break;
				
			case ExpandLevel.TwoLevels:
				foreach(TopicNode subNode in node.SubTopics.Where(n => n.HasSubTopics)){
					if(subNode.IsDefaultTopicType){
						SetExpandLevel(subNode, ExpandLevel.OneLevel);
					}else{
						subNode.IsExpanded = false;
					}
				}
				node.IsExpanded = true;
				break;
				
			// Covers the node itself and every descendant that has subtopics: default-type nodes
			// are expanded and all other types collapsed.
			case ExpandLevel.AllLevels:

				foreach(TopicNode childNode in node.AllTopicNodesIncludingSelf.Where(e => e.HasSubTopics)){
					if(childNode.HasSubTopics && childNode.IsDefaultTopicType)
						childNode.IsExpanded = true;
					else
						childNode.IsExpanded = false;
				}
				break;
				
			// Values without a case fall through to Collapsed. Only the node and its visible
			// subtopics that have subtopics are collapsed; deeper levels keep their state.
			default:
			case ExpandLevel.Collapsed:
				node.IsExpanded = false;
				foreach(TopicNode subNode in node.SubTopics.Where(n => n.HasSubTopics && !n.IsHidden)){
					subNode.IsExpanded = false;
				}
				break;
		}
	}
	
	private void cmdExpandCollapseLevel(object sender, ExecutedRoutedEventArgs e)
	{
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
		    // Only top-level nodes among those selected are stepped, so a selected node inside
		    // another selected subtree is not stepped twice. Each one moves from its computed
		    // current level to the next value, and all of this is one undo group.
		    foreach (TopicNode node in MineTro.Data.TopicNode.GetTopLevelNodes(this.SelectedTopicNodes).Where(n => n.HasChildren).ToArray())
		    {
			    ExpandLevel level = getExpandLevel(node);
			    ExpandLevel newLevel = EnumHelper<ExpandLevel>.NextValue(level);
			    SetExpandLevel(node, newLevel);
		    }
		}
	}
	
	private void cmdExpand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
	{
		// Enabled for all five expand and collapse commands when any selected node has children.
		e.CanExecute = this.selectionProvider != null && this.SelectedTopicNodes.Any(node => node.HasChildren);
	}
	
	private void cmdExpandOne(object sender, ExecutedRoutedEventArgs e)
	{
		// Unlike the cycle command, the fixed-level commands apply the level to every selected
		// node that has children, including nested ones, inside one undo group.
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
		    foreach(TopicNode node in this.SelectedTopicNodes.Where(e1=> e1.HasChildren))
			    SetExpandLevel(node, ExpandLevel.OneLevel);
	    }
	}
	
	private void cmdExpandTwo(object sender, ExecutedRoutedEventArgs e)
	{
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
		    foreach(TopicNode node in this.SelectedTopicNodes.Where(e1=> e1.HasChildren))
			    SetExpandLevel(node, ExpandLevel.TwoLevels);
	    }
	}
	
	private void cmdExpandAll(object sender, ExecutedRoutedEventArgs e)
	{
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
		    foreach(TopicNode node in this.SelectedTopicNodes.Where(e1=> e1.HasChildren))
			    SetExpandLevel(node, ExpandLevel.AllLevels);
	    }
	}
	
	private void cmdCollapseAll(object sender, ExecutedRoutedEventArgs e)
	{
		using(UndoManagerGroup undoGroup = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
		{
		    foreach(TopicNode node in this.SelectedTopicNodes.Where(e1=> e1.HasChildren))
			    SetExpandLevel(node, ExpandLevel.Collapsed);
	    }
	}
     #endregion
 #endregion CommandBindings

    }

}
