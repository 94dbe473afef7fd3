using System.IO;
using System.Reflection;

namespace MineTro.ApplicationInfrastructure
{
    /// <summary>
    /// Folders that ship beside the program.
    /// </summary>
    public static class ApplicationResources
    {
        /// <summary>
        /// The installed templates: the Templates folder beside the executable, with a sub-folder
        /// for each translated set.
        /// </summary>
        public static string TemplateLocation
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Templates"); }
        }
    }
}
