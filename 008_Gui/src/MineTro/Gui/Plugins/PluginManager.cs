/*
 * Finds an optional word-suggestion plugin at run time and keeps the first instance it creates.
 * TryLoad looks two folders above the entry assembly's directory, inside "MineTro Suggesterator",
 * loads the named DLL and creates the first non-value type that can be assigned to the requested
 * interface. A missing file, a failed load or no matching type yields null, and load errors are
 * logged.
 */
using System;
using System.IO;
using System.Reflection;
using MineTro.Utils.Logging;

namespace MineTro.GUI.Plugins
{
    public class PluginManager
    {
        private static IWordSuggest wordSuggest;

        public static IWordSuggest GetWordSuggest()
        {
            // Only a successful load is cached. While the plugin is absent, each call, including
            // every read of IsWordSuggestPluginEnabled, checks the disk again.
            if (wordSuggest == null)
                wordSuggest = TryLoad<IWordSuggest>("Suggesterator.dll");

            return wordSuggest;
        }

        public static bool IsWordSuggestPluginEnabled
        {
            get { return GetWordSuggest() != null; }
        }

        private static T TryLoad<T>(string dllRelPath) where T : class
        {
            string entryLocation = Assembly.GetEntryAssembly().Location;
            string path = Path.Combine(Path.GetDirectoryName(entryLocation), "../../MineTro Suggesterator");
            path = Path.Combine(path, dllRelPath);

            if (!File.Exists(path))
                return default(T);

            try
            {
                Type wanted = typeof(T);
                Assembly asm = Assembly.LoadFile(path);

                foreach (Type t in asm.GetTypes())
                {
                    if (!t.IsValueType && wanted.IsAssignableFrom(t))
                        return (T)Activator.CreateInstance(t);
                }
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Error, ex);
                return default(T);
            }

            return default(T);
        }
    }
}
