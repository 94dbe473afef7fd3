// Stand-in for Artefact.Animation (not served by any registry): raises Complete once, on the
// dispatcher of the thread that made it, when the given number of milliseconds has passed.
using System;
using System.Windows.Threading;

namespace Artefact.Animation
{
    public class Timeout
    {
        private readonly DispatcherTimer timer;

        public Timeout(double milliseconds, bool start = true)
        {
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds)) };
            timer.Tick += OnTick;
            if (start)
                timer.Start();
        }

        public event TimeoutHandler Complete;

        public Timeout OnComplete(TimeoutHandler handler)
        {
            Complete += handler;
            return this;
        }

        public void Stop()
        {
            timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            timer.Stop();
            if (Complete != null)
                Complete(this);
        }
    }
}
