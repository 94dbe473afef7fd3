/*
 * Keeps one shared instance, reached through Singleton<PluginManager>, that holds the document
 * import plugin types. The list is fixed when that instance is constructed.
 */
using System;
using MineTro.Utils;
using MineTro.Data;
using MineTro3;

namespace MineTro.GUI
{
    public class PluginManager
    {
        #region Construction
        PluginManager()
        {
            ImportPlugins = new Type[] 
                { typeof(NMDocumentImport), typeof(ImportMineTro3) };
        }

        public static PluginManager Instance
        {
            get
            {
                return Singleton<PluginManager>.Instance;
            }
        }

        #endregion Construction

        #region Properties
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public Type[] ImportPlugins { get; private set; }
        #endregion

    }
}
