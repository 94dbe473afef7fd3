/*
 * Pairs a System.Drawing GraphicsPath with the start and end graphics it links, and owns that
 * path, so the holder must call Dispose once finished with Path.
 */
using System;
using System.Drawing.Drawing2D;
using MineTro.Data;

namespace MineTro.GUI
{
    public class TempLinkLine : IDisposable
    {
        private GraphicsPath _path;
        private NMGraphic _start, _end;
        public TempLinkLine(GraphicsPath path, NMGraphic start, NMGraphic end)
        {
            _path = path;
            _start = start;
            _end = end;
        }

        public NMGraphic StartGraphic
        {
            get { return _start; }
        }

        public NMGraphic EndGraphic
        {
            get { return _end; }
        }

        public GraphicsPath Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Releases only the path; the two graphics are left untouched.
        /// </summary>
        public void Dispose()
        {
            _path.Dispose();
        }
    }
}
