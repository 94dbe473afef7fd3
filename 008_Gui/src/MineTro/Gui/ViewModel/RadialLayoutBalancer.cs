using System;
using System.Linq;

using MineTro.Data;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Gui.ViewModel
    {
    /// <summary>
    /// Adjusts a topic's child topics to have an even balance.
    /// </summary>
    public class RadialLayoutBalancer : IDisposable
        {
        #region Construction & Destruction
        public RadialLayoutBalancer( TopicNode rootTopic )
            {
            this.RootTopic = rootTopic;
            this.RootTopic.LayoutStyleChanged += this.LayoutStyleChanged;
            }
        #endregion

        #region Properties
        private TopicNode RootTopic
            {
            get;
            set;
            }
        #endregion

        #region Event Handling
        private void LayoutStyleChanged( Object sender, System.EventArgs e )
            {
            var topic = sender as TopicNode;
            if( topic.View.TopicNodeStyle.LayoutStyle.LayoutMode != Data.LayoutMode.Radial )
                return;

            if( topic.SubTopics.IsEmpty() )
                return;

            var topicsInNoLayoutGroup = topic.SubTopics.Where( _ => _.IsDefaultTopicType && _.View.IsInSecondLayoutGroup == false ).ToArray();
            var topicsInGroupOne = topic.SubTopics.Where( _ => _.IsDefaultTopicType ).Except( topicsInNoLayoutGroup ).ToArray();
            var topicsInGroupTwo = topicsInGroupOne;

            if( topicsInGroupTwo.IsEmpty() == false &&
                topicsInNoLayoutGroup.IsEmpty() == false )
                return;   // layout group has already been set

            if( topicsInGroupOne.IsEmpty() )
                {
                var numberOfTopics = topicsInNoLayoutGroup.Length;
                if( numberOfTopics == 1 )
                    return;

                var numberInRight = numberOfTopics / 2;
                foreach( var subTopic in Enumerable.Reverse( topicsInNoLayoutGroup ).Take( numberInRight ) )
                    subTopic.View.IsInSecondLayoutGroup = true;
                }
            else
                {
                var numberOfTopics = topicsInGroupOne.Length;
                if( numberOfTopics == 1 )
                    return;

                var numberInRight = numberOfTopics / 2;
                foreach( var subTopic in Enumerable.Reverse( topicsInGroupOne ).Take( numberInRight ) )
                    subTopic.View.IsInSecondLayoutGroup = false;
                }
            }
        #endregion

        #region Public Routines
        internal void AssignSecondLayoutGroup( TopicNode topic )
            {
            if( topic == null || topic.IsDefaultTopicType == false )
                return;

            var parent = topic.ParentTopicNode;
            if( parent == null )
                return;

            if( topic.View.IsCustomLayoutGroupSet == true ||
                topic.ParentTopicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode != Data.LayoutMode.Radial )
                return;

            var radialParent = topic.ParentTopicNode;
            var topicsInNoLayoutGroup = radialParent.SubTopics.Where( _ => _.IsDefaultTopicType && _.View.IsInSecondLayoutGroup == false );
            var topicsInGroupOne = radialParent.SubTopics.Where( _ => _.IsDefaultTopicType ).Except( topicsInNoLayoutGroup );

            if( topicsInGroupOne.IsEmpty() == false ||
                topicsInNoLayoutGroup.Count() < 6 )
                return;

            var maxIndex = topicsInNoLayoutGroup.Except( new TopicNode[] { topic } ).Max( _ => radialParent.SubTopics.IndexOf( _ ) );
            var topicIndex = radialParent.SubTopics.IndexOf( topic );
            if( topicIndex <= maxIndex )
                return;

            topic.View.IsInSecondLayoutGroup = true;
            }
        #endregion

        #region Private Routines
        private void UnregisterHandlers()
            {
            this.RootTopic.LayoutStyleChanged -= this.LayoutStyleChanged;
            }
        #endregion

        #region Cleanup
        public void Dispose()
            {
            this.UnregisterHandlers();
            }
        #endregion
        }
    }
