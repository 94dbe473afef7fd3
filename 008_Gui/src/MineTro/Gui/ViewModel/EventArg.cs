/*
 * Two EventArgs subclasses carry data for view-model events: one describes a layout change with
 * the changed topic view models, a topic node and a version number; the other lists removed topic
 * nodes. Both are plain mutable bags that do no checks, so a property stays null, zero or false
 * until the raiser sets it.
 */
using System;
using System.Collections.Generic;
using MineTro.Data;

namespace MineTro.Gui.ViewModel
{
    public class LayoutChangedEventArg : EventArgs
    {
        private IEnumerable<TopicNodeViewModel> _changedTopics;

        public IEnumerable<TopicNodeViewModel> ChangedTopics
        {
            get { return _changedTopics; }
            set { _changedTopics = value; }
        }

        private TopicNode _partlyUpdateRoot;

        public TopicNode PartlyUpdateRoot
        {
            get { return _partlyUpdateRoot; }
            set { _partlyUpdateRoot = value; }
        }

        private long _versionNumber;

        public long VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }
    }

    public class TopicRemoviedEventArg : EventArgs
    {
        private TopicNode[] _removedTopics;

        public TopicNode[] RemovedTopics
        {
            get { return _removedTopics; }
            set { _removedTopics = value; }
        }

        /// <summary>
        /// Defaults to false, so handlers see an ordinary removal unless the raiser sets it.
        /// </summary>
        private bool _removedForCollapsing;

        public bool RemovedForCollapsing
        {
            get { return _removedForCollapsing; }
            set { _removedForCollapsing = value; }
        }
    }
}
