/*
 * Hooks into the Windows Forms message loop so that each incoming message first fires pending
 * runtime notifications, closes any open undo groups of the current map's undo manager and makes
 * sure an autorelease pool exists. When the application goes idle, that pool is disposed and dead
 * runtime ids are cleared, so one pool spans all messages handled between two idle periods. A
 * change of current map swaps the undo manager. While DoingSomething is true, undo groups stay
 * open across messages.
 */
using System;
using System.Windows.Forms;
using GNUstep.Foundation;
using MineTro.Datas;

namespace MineTro.GUI
{
	
	public class NMRunLoop
	{
		private static NSAutoreleasePool	autoreleasePool;
		private static NMUndoManager		currentUndo;
		
		private static MyMessageFilter		msgFilter;
		private static bool					doingSomething = false;
		
		public static bool LogLoop = false;
		
		static NMRunLoop ()
		{
			// Subscribing here means idle cleanup runs even before Start is called.
			Application.Idle += HIdle;
		}
		private static void HIdle (object sender, EventArgs e)
		{
			if (autoreleasePool != null)
				autoreleasePool.Dispose ();
			autoreleasePool = null;
			
			ObjcRuntime.ClearDeadIds ();
		}
		
		internal static void Init ()
		{
		}
		
		public static void Start ()
		{
			// A non-null filter marks the loop as started, so repeated Start calls do nothing.
			if (msgFilter != null)
				return;
			Application.AddMessageFilter (msgFilter = new MyMessageFilter ());
			// Removing first keeps the handler from being attached twice, since the static
			// constructor already attached it.
			Application.Idle -= HIdle;
			Application.Idle += HIdle;
			NMRuntime.CurrentMapChanged += NMRuntime_CurrentMapChanged;
			
			StartLoop ();
		}
		
		public static void Stop ()
		{
			if (msgFilter == null)
				return;
			Application.RemoveMessageFilter (msgFilter);
			Application.Idle -= HIdle;
			NMRuntime.CurrentMapChanged -= NMRuntime_CurrentMapChanged;
			msgFilter = null;
			
			EndLoop ();
		}
		
		private class MyMessageFilter : IMessageFilter
		{
			public bool PreFilterMessage (ref Message m)
			{
				// Returning false lets every message go on to normal dispatch after the
				// bookkeeping.
				Loop ();
				return false;
			}
		}
		
		public static void SetUndoManager ( NMUndoManager mngr )
		{
			// Groups still open on the old manager are ended before switching, and any left open
			// on the new one are closed as well.
			if (currentUndo == mngr)
				return;
			EndUndoGroup ();
			currentUndo = mngr;
			doingSomething = false;
			if (currentUndo != null)
			{
				while (currentUndo.GroupingLevel() > 0)
					currentUndo.EndUndoGrouping ();
			}
			StartUndoGroup ();
		}
		public static bool DoingSomething
		{
			get {
				return doingSomething;
			}
			set {
				// Each change of state closes the open undo groups, so steps recorded before the
				// toggle stay apart from those after it.
				if (doingSomething == value)
					return;
				
				doingSomething = value;
				EndUndoGroup ();
				StartUndoGroup ();
			}
		}
		
		public static void Loop ()
		{
            DequeueNotifications();
			EndLoop ();
			StartLoop();
		}
        
        private static void DequeueNotifications()
        {
            ObjcRuntime.FirePendingNotifications();
        }
		
		private static void StartLoop ()
		{
			if (autoreleasePool == null)
			{
				autoreleasePool = new NSAutoreleasePool ();
				autoreleasePool.Init ();
			}
			
			if ( !doingSomething )
				StartUndoGroup ();
		}
		
		private static void EndLoop ()
		{
			// While a long action is in progress, the undo groups are left open.
			if (doingSomething)
				return;
			
			if (LogLoop)
				Console.WriteLine ("Loop at\n{0}", Environment.StackTrace);
			
			EndUndoGroup ();
		}
		
		static void EndUndoGroup ()
		{
			if (currentUndo != null)
			{
				while (currentUndo.GroupingLevel() > 0)
					currentUndo.EndUndoGrouping ();
			}
		}
		
		static void StartUndoGroup ()
		{
		}
		
		static void NMRuntime_CurrentMapChanged (NMMap map)
		{
			NMUndoManager mngr = map != null ? map.UndoManager () : null;
			SetUndoManager (mngr);
		}
	}
}
