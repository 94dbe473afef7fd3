/*
 * Saves objects as XML in per-user isolated storage and reads them back. Every Save and Load
 * overload leads to Save(scope, filename, settings) or TryLoad(scope, filename, out value). These
 * fill in the default file name, open the store that GetStorage picks from the scope and a type's
 * assembly, and use an XmlSerializer that GetSerializer caches per type. Writing chooses the store
 * by the object's runtime type and reading chooses it by T, so under the assembly scopes both must
 * come from the same assembly for a saved file to be found. Load turns a failed TryLoad into an
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Policy;

namespace MineTro.Utils
{

    /// <summary>
    /// Manages settings for an application assembly.
    /// </summary>
    public class SettingsWriter
    {
        /// <summary>
        /// Cache of one serializer per type, created on first use and shared by Save and TryLoad
        /// for the life of the process.
        /// </summary>
        private static Dictionary<Type, XmlSerializer> serializers;
        /// <summary>
        /// Saves an instance of some type as the specified settinsg
        /// </summary>
        /// <param name="settings">The object to save.</param>
        public static void Save(object settings)
        {
            // Uses SettingsScope.AppAndAssembly, and the null filename becomes settings.xml
            // further down.
            Save(SettingsScope.AppAndAssembly, null, settings);
        }

        /// <summary>
        /// Saves an instance of some type to the specified file name.
        /// </summary>
        /// <param name="filename">The optional name to store the settings as; use default if none specified</param>
        /// <param name="settings">The object to save</param>
        public static void Save(string filename, object settings)
        {
            Save(SettingsScope.AppAndAssembly, filename, settings);
        }

        public static void Save(SettingsScope scope, object settings)
        {
            Save(scope, null, settings);
        }
        public static void Save(SettingsScope scope, string filename, object settings)
        {
            // Checked first, so no store is opened for a null object.
            if (settings == null)
            {
                throw new ArgumentNullException();
            }
            //if a filename wasn't specified;
            if (string.IsNullOrEmpty(filename))
            {
                //use the default file name
                filename = "settings.xml";
            }
            //get the persistent file
            IsolatedStorageFile file = SettingsWriter.GetStorage(scope, settings.GetType());
            // FileMode.Create replaces an existing file with the same name, so each save
            // overwrites the previous settings instead of appending to them.
            try
            {
                //now store the object
                using (Stream stream = new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, file))
                {
                    //serialize it
                    XmlSerializer xmls = SettingsWriter.GetSerializer(settings.GetType());
                    // The serializer is chosen by the runtime type, so a derived instance is
                    // written with its own members.
                    xmls.Serialize(stream, settings);
                }
            }
            finally
            {
                // The store is disposed whether or not serialization throws; any exception still
                // reaches the caller.
                if (file != null)
                {
                    // close the file when done!
                    file.Dispose();
                }
            }

        }

        public static T Load<T>()
        {
            return Load<T>(SettingsScope.AppAndAssembly, null);
        }
        public static T Load<T>(string filename)
        {
            return Load<T>(SettingsScope.AppAndAssembly, filename);
        }
        public static T Load<T>(SettingsScope scope)
        {
            return Load<T>(scope, null);
        }

        /// <summary>
        /// Loads the settings from a named file.
        /// </summary>
        /// <param name="filename">The name of the file to load.</param>
        /// <returns> Returns the settings that were loaded; throws if none could be loaded.</returns>
        public static T Load<T>(SettingsScope scope, string filename)
        {
            // T may be a value type, so failure can't be reported as null and raises an exception
            // instead.
            T value;
            if (TryLoad<T>(scope, filename, out value))
            {
                return value;
            }
            else
            {
                //what a pain! No generic way to interpret as null :(
                throw new ArgumentException("Could not load the settings");
            }
        }



        /// <summary>
        /// As with the Save overloads, a missing scope becomes AppAndAssembly and a missing file
        /// name becomes settings.xml.
        /// </summary>
        public static bool TryLoad<T>(out T value)
        {
            return TryLoad<T>(SettingsScope.AppAndAssembly, null, out value);
        }
        public static bool TryLoad<T>(SettingsScope scope, out T value)
        {
            return TryLoad<T>(scope, null, out value);
        }
        public static bool TryLoad<T>(string filename, out T value)
        {
            return TryLoad<T>(SettingsScope.AppAndAssembly,filename, out value);
        }
        public static bool TryLoad<T>(SettingsScope scope, string filename, out T value)
        {
            // if a file name wasn't supplied
            if (string.IsNullOrEmpty(filename))
            {
                // use the default filename
                filename = "settings.xml";
            }


            // Only PolicyException is caught at this level; other failures while opening the store
            // or the file reach the caller.
            try
            {
                //get a free settings file
                using (IsolatedStorageFile file = SettingsWriter.GetStorage(scope, typeof(T)))
                {

                    //if there is any available
                    string[] filenames = file.GetFileNames(filename);
                    // GetFileNames takes a search pattern, and a non-empty result serves as the
                    // file-exists test; if the file is missing, control falls through to the
                    // default(T), false return at the end.
                    if (filenames != null && filenames.Length > 0)
                    {
                        //we'll need to disambiguate access a bit
                        Stream stream = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, file);
                        try
                        {
                            //deserialize the contents
                            XmlSerializer xmls = SettingsWriter.GetSerializer(typeof(T));
                            // XmlSerializer mostly reports malformed or mismatched content as
                            // InvalidOperationException; all three caught cases give default(T)
                            // and false instead of an exception.
                            try
                            {
                                //try and read it
                                value = (T) xmls.Deserialize(stream);
                                //that's it Boss!
                                return true;
                            }
                            catch (InvalidOperationException)
                            {
                                //nothing special we're all set.
                                value = default(T);
                                return false;
                            }
                            catch (ArgumentException)
                            {
                                //nothing special we're all set.
                                value = default(T);
                                return false;
                            }
                            catch (XmlException)
                            {
                                //nothing special we're all set.
                                value = default(T);
                                return false;
                            }
                        }
                        finally
                        {
                            // The stream is disposed on every way out, including the early returns
                            // above, before the using block disposes the store.
                            if (stream != null)
                            {
                                stream.Dispose();
                            }
                        }
                    }
                }
            }
            catch (PolicyException)
            {
            }
            // Reached when no file matched or when policy prevented getting the store.
            value = default(T);
            return false;

        }

        /// <summary>
        /// Helper method to get storage for an Assembly's settings
        /// </summary>
        /// <param name="t"> The type whose assembly's settings we will retrieve.</param>
        /// <returns>The IsolatedStorageFile that references the requested assembly.</returns>
        public static IsolatedStorageFile GetStorage(SettingsScope scope, Type t)
        {
            // A null type is rejected for every scope, even Application, which does not use it.
            if (t == null)
            {
                throw new ArgumentNullException();
            }
            switch (scope)
            {
                case SettingsScope.AppAndAssembly:
                    // Separated by user, app domain evidence and the assembly of t, so the same
                    // assembly used in another application gets a separate store.
                    return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, AppDomain.CurrentDomain.Evidence, null, t.Assembly.Evidence, null);
                case SettingsScope.Application:
                    // Ignores t; this store depends only on the user and the application.
                    return IsolatedStorageFile.GetUserStoreForApplication();
                case SettingsScope.Assembly:
                    // Separated only by user and assembly, so every application that uses that
                    // assembly shares this store.
                    return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null, t.Assembly.Evidence, null);
                default:
                    // Any other enum value falls back to the AppAndAssembly store.
                    return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, AppDomain.CurrentDomain.Evidence, null, t.Assembly.Evidence, null);
            }
        }
        /// <summary>
        /// Gets the XmlSerializer used to serialize the type.
        /// </summary>
        public static XmlSerializer GetSerializer(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException();
            }
            //if this is the first time invoked
            if (serializers == null)
            {
                //create the cache
                serializers = new Dictionary<Type, XmlSerializer>();
            }
            //try and retrieve the type's serializer
            XmlSerializer xmls;
            // Example: the first Save of a given settings type builds its serializer and stores
            // it, and the next Save or TryLoad for that type reuses it, which saves the cost of
            // building an XmlSerializer again.
            if (!serializers.TryGetValue(t, out xmls))
            {
                //create a new Serializer for that sweet type
                xmls = new XmlSerializer(t);
                //add it to the cache for later use!
                serializers[t] = xmls;
            }
            return xmls;
        }
    }
}
