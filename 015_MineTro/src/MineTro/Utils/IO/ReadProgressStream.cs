using System;
using System.ComponentModel;
using System.IO;

namespace MineTro.Utils.IO
{
    /// <summary>
    /// Passes reads through to a wrapped stream and reports, after each one, the data read and
    /// the share of the stream's length read so far.
    /// </summary>
    public class ReadProgressStream : ContainerStream
    {
        private double _progress;
        private int _lastPercent = -1;

        public ReadProgressStream(Stream stream)
            : base(stream)
        {
            if (!stream.CanRead)
                throw new ArgumentException("stream must be readable");
        }

        /// <summary>
        /// Raised after each read with the bytes read and the progress from 0 to 1.
        /// </summary>
        public event EventHandler<ProgressStreamEventArgs> Progress;

        /// <summary>
        /// Raised when the whole percent read rises.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = base.Read(buffer, offset, count);
            long length = ContainedStream.CanSeek ? Length : 0;
            double old = _progress;
            _progress = length > 0 ? (double)Position / length : (read > 0 ? old : 1d);
            var progress = Progress;
            if (progress != null)
            {
                byte[] data = buffer;
                if (offset != 0)
                {
                    data = new byte[read];
                    Array.Copy(buffer, offset, data, 0, read);
                }
                progress(this, new ProgressStreamEventArgs(data, read, _progress, old));
            }
            var changed = ProgressChanged;
            int percent = (int)(_progress * 100);
            if (changed != null && percent > _lastPercent)
            {
                _lastPercent = percent;
                changed(this, new ProgressChangedEventArgs(percent, null));
            }
            return read;
        }

        public class ProgressStreamEventArgs : EventArgs
        {
            public ProgressStreamEventArgs(byte[] buffer, int dataRead, double progressPercentage, double oldProgress)
            {
                Buffer = buffer;
                DataRead = dataRead;
                ProgressPercentage = progressPercentage;
                OldProgress = oldProgress;
            }

            /// <summary>
            /// The bytes just read, from index 0.
            /// </summary>
            public byte[] Buffer { get; private set; }
            public int DataRead { get; private set; }
            public double ProgressPercentage { get; private set; }
            public double OldProgress { get; private set; }
        }
    }
}
