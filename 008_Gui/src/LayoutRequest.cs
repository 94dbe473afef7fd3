/*
 * Carries both the input and the result of one layout job. The caller supplies the topics to lay
 * out and their view models; BackgroundJob fills in JobId, Layouts and RootLayout.
 */
using System.Collections.Generic;
using System.Linq;
using MineTro.Data;
using MineTro.Gui.ViewModel;
using MineTro.Utils;

class LayoutRequest
{
    private long _jobid;

    private List<TopicNode> _nodes;

    private Dictionary<TopicNode, TopicNodeViewModel> _viewmodels;

    private TopicLayoutNode _rootlayout;

    private Dictionary<TopicNode, TopicLayoutNode> _layouts;

    public long JobId
    {
        get
        {
            return _jobid;
        }
        internal set
        {
            _jobid = value;
        }
    }

    public List<TopicNode> Nodes
    {
        get
        {
            return _nodes;
        }
        private set
        {
            _nodes = value;
        }
    }

    public Dictionary<TopicNode, TopicNodeViewModel> ViewModels
    {
        get
        {
            return _viewmodels;
        }
        private set
        {
            _viewmodels = value;
        }
    }

    public TopicLayoutNode RootLayout
    {
        get
        {
            return _rootlayout;
        }
        set
        {
            _rootlayout = value;
        }
    }

    public Dictionary<TopicNode, TopicLayoutNode> Layouts
    {
        get
        {
            return _layouts;
        }
        set
        {
            _layouts = value;
        }
    }

    /// <summary>
    /// Takes any view model, follows its topic to the map's root topic, and asks that view model's
    /// Owner for the root's view model. It returns null when the dictionary is empty or any link in
    /// that chain is null.
    /// </summary>
    public TopicNodeViewModel RootViewModel
    {
        get
        {
            var rand = ViewModels.Values.FirstOrDefault();
            if (rand == null)
                return null;
            if (rand.TopicNode == null)
                return null;
            if (rand.TopicNode.Map == null)
                return null;
            if (rand.TopicNode.Map.RootTopic == null)
                return null;
            return rand.Owner.GetTopicNodeViewModel(rand.TopicNode.Map.RootTopic);
        }
    }

    public LayoutRequest(List<TopicNode> nodes, Dictionary<TopicNode, TopicNodeViewModel> viewModels)
    {
        Nodes = nodes;
        // The dictionary is copied, so later changes to the caller's dictionary do not affect this
        // request; the nodes list is kept by reference.
        ViewModels = new Dictionary<TopicNode, TopicNodeViewModel>(viewModels);
    }

}
