/*
 * Passes writes through to a wrapped writable stream and, after each one, raises ProgressChanged
 * with the share of an expected total length written so far. Subscribers are added and removed
 * without locks, so writes can read the handler field while other threads change it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Threading;

namespace MineTro.Utils.IO
{
    public class WriteProgressStream : ContainerStream
    {
        private int _lastPercent = -1;
        private long _length;
        private ProgressChangedEventHandler _handler;

        public WriteProgressStream(Stream stream, long length)
            : base(stream)
        {
            if (length <= 0)
                throw new ArgumentException("length must be positive");
            if (!stream.CanWrite)
                throw new ArgumentException("stream must be writable");
            _length = length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            var handler = _handler;
            if (handler != null)
            {
                // Integer percent of the expected length: with length 1000, writes of 300 bytes
                // give 30, 60, 90 and then 100 at position 1000.
                var percent = (int)(Position * 100 / _length);
                // Starting from -1 lets the first write report even 0 percent; after that only
                // rises are reported, so each percent value is raised at most once.
                if (percent > _lastPercent)
                {
                    _lastPercent = percent;
                    handler(this, new ProgressChangedEventArgs(_lastPercent, null));
                }
            }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                ProgressChangedEventHandler initial;
                ProgressChangedEventHandler changed;
                // Retries until no other subscriber change slipped in between reading the field
                // and swapping in the combined delegate.
                do
                {
                    initial = _handler;
                    changed = (ProgressChangedEventHandler)Delegate.Combine(initial, value);
                }
                while (Interlocked.CompareExchange(ref _handler, changed, initial) != initial);
            }
            remove
            {
                ProgressChangedEventHandler initial;
                ProgressChangedEventHandler changed;
                do
                {
                    initial = _handler;
                    changed = (ProgressChangedEventHandler)Delegate.Remove(initial, value);
                }
                while (Interlocked.CompareExchange(ref _handler, changed, initial) != initial);
            }
        }

    }
}
