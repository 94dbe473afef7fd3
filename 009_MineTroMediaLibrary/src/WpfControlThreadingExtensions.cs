/*
 * Extends Dispatcher so that work meant for the UI runs on the dispatcher's own thread, and is
 * called directly when the caller is already on that thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MineTro.MediaLibrary
{
  public static class WpfControlThreadingExtensions
  {
    /// <summary>
    /// Invokes the specified delegate if it is required.
    /// </summary>
    /// <param name="disp">The disp.</param>
    /// <param name="dotIt">The dot it.</param>
    /// <param name="priority">The priority.</param>
    public static void InvokeIfRequired(this Dispatcher disp, Action dotIt, DispatcherPriority priority)
    {
      // From another thread, Invoke blocks the caller until the delegate finishes; on the owning
      // thread the delegate runs inline and priority is ignored.
      if (disp.Thread != Thread.CurrentThread)
        disp.Invoke(priority, dotIt);
      else
        dotIt();
    }
  }
}
