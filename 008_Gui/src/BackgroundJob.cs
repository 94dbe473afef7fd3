/*
 * Computes topic layouts for a LayoutRequest, either inline or on one background worker thread
 * that all jobs share. Process builds a tree of TopicLayoutNode objects from the request's view
 * models. It then either queues the job for the worker or runs _Operation at once. _Operation lays
 * out the requested topics, centers the root on its hit-test rectangle and pushes offsets down to
 * the children. It then raises LayoutCompleted with the request, which now holds its RootLayout.
 * Cancel sets a flag that _Work clears before each queued run, so a cancel only reaches a run that
 * is already under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using MineTro;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Gui.ViewModel;
using MineTro.Utils;
using MineTro.Utils.Logging;

class BackgroundJob : IDisposable
{
	#region CurrentID
	/// <summary>
	/// Starts at 1. GetNextLayoutOperationID returns the current value and then increments it,
	/// under a lock on the class type, so ids handed out by AssignId are unique and increasing.
	/// </summary>
	private static long _currentLayoutOperationID = 1;
	static long GetNextLayoutOperationID()
	{
		lock (typeof(BackgroundJob))
		{
			return _currentLayoutOperationID++;
		}
	}
	
	#endregion CurrentID
	
	#region OperationThread
	/// <summary>
	/// All jobs share one worker thread. The event is auto-reset, so a single wake-up drains the
	/// whole queue; several Enqueue calls made before the worker wakes are all handled in one pass.
	/// </summary>
	static Thread _OperationThread;
	static AutoResetEvent _WaitEvent;
	static Queue<BackgroundJob> _queue = new Queue<BackgroundJob>();

	static BackgroundJob()
	{
		_SetUpOperationThread();
	}
	
	/// <summary>
	/// Creates the thread only when none exists. IsBackground keeps the thread from holding the
	/// process open on exit.
	/// </summary>
	static void _SetUpOperationThread()
	{
		var operationthread = _OperationThread;
		if (operationthread == null)
		{
			_WaitEvent = new AutoResetEvent(false);
			var thread = new Thread(_RunThread);
			thread.IsBackground = true;
			_OperationThread = thread;
			_OperationThread.Start();
		}
	}
	
	static void _RunThread()
	{
		// Waits for a signal, then dequeues under the lock until the queue is empty. Each job runs
		// outside the lock, so Enqueue is never blocked by a running layout.
		while (_WaitEvent.WaitOne())
		{
			while (true)
			{
				BackgroundJob op;
				lock (_queue)
				{
					if (_queue.IsEmpty())
						break;
					op = _queue.Dequeue();
				}
				op._Work();
			}
		}
	}
	
	static void Enqueue(BackgroundJob op)
	{
		lock (_queue)
		{
			_queue.Enqueue(op);
		}
		// Set comes after the item is queued, so the worker either finds the item in its current
		// pass or wakes again for it.
		_WaitEvent.Set();
	}
	#endregion 
	
	#region Events
	public event EventHandler<GenericEventArgs<LayoutRequest>> LayoutCompleted;
	#endregion Events
	
	#region Properties
	
	/// <summary>
	/// Volatile because Cancel is called from a different thread than the worker that reads the
	/// flag.
	/// </summary>
	volatile bool _cancelled;
	
	LayoutRequest _request;
	public LayoutRequest Request 
	{
		get 
		{
			return _request;
		}
		
		private set
		{
			_request = value;
		}
	}
	
	bool _isidle;
	public bool IsIdle
	{
		get 
		{
			return _isidle;
		}
		set
		{
			_isidle = value;
		}
	}
	
	bool _usequeue;
	public bool UseQueue
	{
		get 
		{
			return _usequeue;
		}
		set 
		{
			_usequeue = value;
		}
	}
	
	long _id;
	public long Id
	{
		get { return _id; }
		private set
		{
			_id = value;
		}
	}
	#endregion Properties
	
	#region LifeTime
	public void AssignId()
	{
		Id = GetNextLayoutOperationID();
	}

	public BackgroundJob()
	{
		IsIdle = true;
		UseQueue = true;
	}
	
	/// <summary>
	/// JobId and IsIdle are set before the early returns. A request with no root view model, or one
	/// whose node map cannot be built, therefore leaves the job non-idle with no layout and no
	/// event. On the queued path the worker reads Request later, so a second Process call before
	/// the run replaces the request the job uses.
	/// </summary>
	internal void Process(LayoutRequest request) 
	{
		request.JobId = Id;
		IsIdle = false;
		if (request.RootViewModel == null)
			return;
		var _TopicNode = request.RootViewModel.TopicNode;
		request.Layouts = BuildNodeMap(_TopicNode, request.ViewModels);
		if (request.Layouts == null)
			return;

		if (UseQueue) 
		{
			Request = request;
			Enqueue(this);
			return;
		}
		Request = request;
		_Operation(Request);
	}

	internal void Cancel()
	{
		_cancelled = true;
	}
	
	void _Work()
	{
		_cancelled = false;
		var localreference = Request;
		_Operation(localreference);
	}
	
	void _Operation(LayoutRequest request) 
	{
		System.Func<bool> validateOperationFunction = null;
		validateOperationFunction = () => _cancelled;
		var context = new OperationContext(validateOperationFunction);
		try 
		{
			var layouts = request.Layouts;
			var mapRoot = request.ViewModels.Values.First().TopicNode.Map.RootTopic;
			var watch = PerformanceWatch.GetWatch(ResourceStrings.GetDecodedString(31863), null).Start(false);
			using (watch)
			{
				// Keeps only the layout nodes whose topic appears in request.Nodes; if none do,
				// the job goes idle and raises no event.
				var requestedParts = from part in layouts.Values
				                     where request.Nodes.Contains(part.Topic)
				                     select part;
				
				var currentModelObjects = requestedParts.ToArray();
				
				if (!currentModelObjects.IsEmpty())
				{
					if (OperationContext.IsCancelled)
						return;
					TopicLayoutUtilities.ProcessTopics(currentModelObjects);
					
					if (OperationContext.IsCancelled)
						return;
					CenterNode(layouts[request.RootViewModel.TopicNode]);
					
					if (OperationContext.IsCancelled)
						return;
					request.RootLayout = layouts[request.RootViewModel.TopicNode];
					
					LayoutCompleted.RaiseEvent(this, new GenericEventArgs<LayoutRequest>(request));
				}
				else
				{
					IsIdle = true;
				}
			}
		}
		catch (Exception ex)
		{
			if (!OperationContext.IsCancelled)
				Logger.Shared.Log(LogSeverity.Error, ex);
		}
		finally
		{
			using (context)
			{
			}
		}
	}
	
	/// <summary>
	/// Moves the root so the center of its hit-test rectangle sits at the origin. For example, Left
	/// 10, Width 100, Top 0, Height 40 gives an offset of (-60, -20). Children then receive parent
	/// offset plus RelativeLocation, recursively.
	/// </summary>
	public static void CenterNode(TopicLayoutNode rootElement)
	{
		rootElement.ContentOffset = new Point(
			- (rootElement.HitTestRect.Width / 2 + rootElement.HitTestRect.Left),
			- (rootElement.HitTestRect.Height / 2 + rootElement.HitTestRect.Top));
		OffsetChildren(rootElement);
	}
	
	/// <summary>
	/// Post-order traversal visits children before parents, so each child's layout node is already
	/// in the map when its parent links it. The visitor rejects a topic that has no view model, or
	/// any of whose ancestors has none. A failed traversal yields null rather than a partial map.
	/// </summary>
	public static Dictionary<TopicNode, TopicLayoutNode> BuildNodeMap(TopicNode node, Dictionary<TopicNode, TopicNodeViewModel> cache)
	{
		var tjtcache = new Dictionary<TopicNode, TopicLayoutNode>();
		TopicNode.VisitorCallBack visitor = tn => 
		{
			if (!cache.ContainsKey(tn))
				return false;
			var base_node = (tn.ParentHierarchy.FirstOrDefault(parent => !cache.ContainsKey(parent)));
			
			if (base_node != null)
			{
				return false;
			}
			TopicNodeViewModel vm = cache[tn];
			var renderable = new TopicLayoutNode(vm);
			tjtcache.Add(tn, renderable);
			foreach (TopicNode child in tn.DirectVisibleChildren)
			{
				renderable.Children.Add(tjtcache[child]);
				tjtcache[child].Parent = renderable;
			}
			return true;
		};
		var valid = node.PostorderTraversalVisibleTree(visitor);
		if (valid)
		{
			return tjtcache;
		}
		return null;
	}
	
	public static void OffsetChildren(TopicLayoutNode originNode)
	{
		foreach (TopicLayoutNode child in originNode.Children)
		{
			child.ContentOffset = new Point(originNode.ContentOffset.X + child.RelativeLocation.X, originNode.ContentOffset.Y + child.RelativeLocation.Y);
			OffsetChildren(child);
		}
	}

	#endregion LifeTime

	#region IDisposable
	public void Dispose()
	{
		
	}
	#endregion
}
