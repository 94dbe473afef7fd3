using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MineTro.Data;
using MineTro.Gui.View;
using MineTro.Utils.Logging;
using MineTro.Wpf;

namespace MineTro.Gui
{
    public static class MapRenderer
    {
        /// <summary>
        /// Represents the render thread. All rendering takes place in the render thread which is created, by demand, when
        /// the first render request is encountered on the UI thread.
        /// </summary>
        static private Thread m_RenderThread;
        /// <summary>
        /// A Queue of operations we need to perform. The operations themselves are, as the name of this private field suggests,
        /// actions. All render request methods may be accessed from different threads.
        /// </summary>
        /// <remarks>
        /// It is the responsibility of <see cref="MapRenderer"/> to ensure that whenever the queue is accessed it is synchronized
        /// by locking on the queue itself.
        /// </remarks>
        static private Queue<Action> renderQueue = new Queue<Action>();
        /// <summary>
        /// Encapsulates a mechanism for managing synchronized access to a shared resource. Used in our case to pause the render thread
        /// whenever there's no need to do any work and resuspend it whenever work is encountered. Otherwise the render thread would spam the processor
        /// continuosly consuming 25% of CPU time on Intel's core duo for example.
        /// </summary>
        static private AutoResetEvent renderQueueWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Flag used to mark the render thread as aborted when the application is shutting down to ensure a timely shutdown of the render thread.
        /// </summary>
        static private volatile bool renderThreadAborted = false;

        static public void Initialize()
        {			
        }
        /// <summary>
        /// Static constructor. Setups WPF Application Exit handler.
        /// </summary>
        static MapRenderer()
        {
            // attach ourselves to the Application.Exit event
            Application.Current.Exit += OnApplicationExit;
        }
        /// <summary>
        /// Makes sure the render thread is shut down cooperatively when the application is shutting down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnApplicationExit(Object sender, ExitEventArgs e)
        {
            renderThreadAborted = true;
            var thread = m_RenderThread;
            if (thread != null)
            {
                // unblock the thread if it is suspended while waiting
                renderQueueWaitHandle.Set();
                m_RenderThread.Join(1000);
            }
        }
        static public void RenderMapToPng (Map map, Stream target, bool renderBackground = true, double maxDimension = Double.NaN, double dpi = Double.NaN, double mapContentMargin = Double.NaN)
        {
		  var oldSelection = map.AllVisibleTopicNodes.Where(e => e.IsSelected).ToArray();

		  foreach (var t in oldSelection)
		  {

			  TopicNode e = t;
			  e.IsSelected = false;
		  }

		  var oldSelectedLinks = map.LinkLines.Where(e => e.IsSelected).ToArray();
		  foreach (var e in oldSelectedLinks)
			{
				e.IsSelected = false;
			}

		  try
		  {
		  var visual = new MapVisual(map, false, true)
			{
				EnableUserInteraction = false,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top
			};
			MapVisual m_MapVisual = visual;
			m_MapVisual.ViewModel.RenderBackground = renderBackground;
			RenderOptions.SetBitmapScalingMode(m_MapVisual, BitmapScalingMode.HighQuality);
			double dpiX = dpi;
			double dpiY = dpi;
			if (Double.IsNaN(dpi))
			{
				dpiX = DpiHelper.SystemDpiX;
				dpiY = DpiHelper.SystemDpiY;
			}
			m_MapVisual.Arrange(new Rect(new Size(Double.MaxValue, Double.MaxValue)));
			Rect renderBounds = m_MapVisual.GetContentBounds();
			if (!Double.IsNaN(mapContentMargin))
			{
				renderBounds.Inflate(mapContentMargin, mapContentMargin);
			}
			Size s = renderBounds.Size;
			double w = s.Width + 1;
			double h = s.Height + 1;
			double scaling = 1.0;
			if (!Double.IsNaN(maxDimension))
			{
				if (w >= h && w > maxDimension)
				{
					scaling = maxDimension / w;
				}
				else if (h > w && h > maxDimension)
				{
					scaling = maxDimension / h;
				}
			}
			w *= scaling;
			h *= scaling;
			m_MapVisual.Arrange(new Rect(new Size(w, h)));
            w = w / 96 * dpiX;
            h = h / 96 * dpiY;
			var transform = new TransformGroup();
			transform.Children.Add(new TranslateTransform(-renderBounds.X, -renderBounds.Y));
			transform.Children.Add(new ScaleTransform(scaling, scaling));
			m_MapVisual.RenderTransform = transform;
		  
			m_MapVisual.UpdateLayout();
			m_MapVisual.Width = w;
			m_MapVisual.Height = h;
			var bitmap = new RenderTargetBitmap((int) w, (int) h, dpiX, dpiY, PixelFormats.Pbgra32);
			bitmap.Render(m_MapVisual);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			encoder.Save(target);
		  }
		  finally
		  {
            foreach(var t in oldSelection)
            {
                t.IsSelected = true;
            }
            foreach(var t in oldSelectedLinks)
            {
                t.IsSelected = true;
            }
		  }
        }

        static public void AddToRenderQueue(Map map, Stream target, Action completedCallBack, bool renderBackground = true, double maxDimension = Double.NaN, double dpi = Double.NaN, double mapContentMargin = Double.NaN)
        {
            lock (renderQueue)
            {
                if (m_RenderThread == null)
                {
                    // start the render thread if it has not been started already
                    m_RenderThread = new Thread(RenderThreadWorker) {IsBackground = true, Name = "ExportRenderThread"};
                    m_RenderThread.SetApartmentState(ApartmentState.STA);
                    m_RenderThread.Start();
                }
                renderQueue.Enqueue(() =>
                                        {
                                            RenderMapToPng(map, target, renderBackground, maxDimension, dpi, mapContentMargin);
                                            completedCallBack();
                                        });
                renderQueueWaitHandle.Set();
            }
        }
        /// <summary>
        /// This is the worker thread.
        /// </summary>
        private static void RenderThreadWorker()
        {
            while (!renderThreadAborted)
            {
                Action operation = null;
                lock (renderQueue)
                {
                    if (renderQueue.Count > 0)
                    {
                        operation = renderQueue.Dequeue();
                    }
                }
                if (operation != null)
                {
                    // do the operation
                    try
                    {
                        operation();
                    }
                    catch (Exception exc)
                    {
                        Logger.Shared.Log(LogSeverity.Critical, exc);
                    }
                }
                int pendingOperations;
                lock (renderQueue)
                {
                    pendingOperations = renderQueue.Count;
                }
                if (!renderThreadAborted && pendingOperations == 0)
                {
                    // wait for more rendering requests
                    renderQueueWaitHandle.WaitOne();
                }
            }
            // stop dispatching any aditional messages
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }
    }
}
