/*
 * Carries the target and source elements of an event; only code in this assembly can set them.
 */
using System;
using System.Windows;

namespace MineTro.Utils
{
    public class NMEventArg : EventArgs
    {
        private ElementBase _target;

        public ElementBase Target
        {
            get { return _target; }
            internal set { _target = value; }
        }

        private ElementBase _source;

        public ElementBase Source
        {
            get { return _source; }
            internal set { _source = value; }
        }
    }
}
