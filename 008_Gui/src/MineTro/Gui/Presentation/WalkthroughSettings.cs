using System;
using MineTro.Utils;
using MineTro.Utils.Configuration;

namespace MineTro.Gui.Presentation
    {
    /// <summary>
    /// Settings related to the walkthrough functionality
    /// </summary>
    public class WalkthroughSettings : DefaultConfigurationBase
        {
        #region Construction
        private WalkthroughSettings()
            {
            }
        #endregion

        #region Properties
        #region Static Properties
        public static WalkthroughSettings Shared
            {
            get
                {
                return s_Settings;
                }
            }
        #endregion

        #region Propeties
        public int ExpandTopicLevels
            {
            get
                {
                return this.GetValue<int>( "WalkthroughTopicLevel", TOPIC_LEVEL_TO_EXPAND );
                }
            set
                {
                this.SetValue<int>( "WalkthroughTopicLevel", TOPIC_LEVEL_TO_EXPAND, value );
                }
            }

        public Boolean VisitAllTopics
            {
            get
                {
                return this.GetValue<Boolean>( "WalkthroughVisitAllTopics", false );
                }
            set
                {
                this.SetValue<Boolean>( "WalkthroughVisitAllTopics", false, value );
                }
            }

        public Boolean AutoCollapseTopics
            {
            get
                {
                return this.GetValue<Boolean>( "WalkthroughAutoCollapseTopics", true );
                }
            set
                {
                this.SetValue<Boolean>( "WalkthroughAutoCollapseTopics", true, value );
                }
            }
        #endregion
        #endregion

        #region Fields
        private const int TOPIC_LEVEL_TO_EXPAND = 2;
        private static WalkthroughSettings s_Settings = new WalkthroughSettings();
        #endregion

        }


    }
