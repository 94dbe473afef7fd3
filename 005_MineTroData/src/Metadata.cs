/*
 * Holds a document's file version and two optional application records, one for when the document
 * was created and one for when it was last saved, and moves them to and from XML. Loading goes
 * through FromXElement and saving through Update, which writes the current property values into an
 * existing element. WriteXml runs Update on the element the object was built from before writing
 * it, so any content this class does not manage stays in place. The nested ApplicationInformation
 * follows the same pattern for a timestamp attribute and its application and platform child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

using MineTro.Common;
using MineTro.Extensibility;

namespace MineTro.Data
{
    /// <summary>
    /// Metadata about a Document
    /// </summary>
    public class Metadata : IXElementUpdatable, IXElementConvertible
    { 
        /// <summary>
        /// Element this object was loaded from, or a new empty one; WriteXml changes it in place,
        /// so attributes and children that Update does not touch survive a load and save.
        /// </summary>
        private XElement packageMetaData; 
        private int fileVersion; 
        private ApplicationInformation createdInformation;
        private ApplicationInformation lastSavedInformation; 

        /// <summary>
        /// Create a new empty metadata
        /// </summary>
        public Metadata() 
        { 
            // A new instance starts with an empty element named metadata, so WriteXml on it writes
            // a metadata element.
            packageMetaData = new XElement("metadata"); 
        }

        /// <summary>
        /// Create a new metadata from a xml element
        /// </summary>
        /// <param name="node"></param>
        public Metadata(XElement node) 
        { 
            // The caller's node is kept by reference, so later WriteXml calls modify that same
            // element.
            packageMetaData = node; 
            FromXElement(node);
        }

        /// <summary>
        /// Update must run before WriteTo, otherwise the writer would output the values as loaded
        /// rather than the current property values.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Update(packageMetaData);
            packageMetaData.WriteTo(writer);
        } 

        /// <summary>
        /// The fileversion
        /// </summary>
        public int FileVersion
        {
            get
            {
                return fileVersion;
            }

            set
            {
                fileVersion = value;
            }
        }

        /// <summary>
        /// Information about the creator of the document
        /// </summary>
        public ApplicationInformation Created
        {
            get
            {
                return createdInformation;
            }

            set
            {
                createdInformation = value;
            }
        }

        /// <summary>
        /// Information about the last modifier of the document
        /// </summary>
        public ApplicationInformation LastSaved
        {
            get
            {
                return lastSavedInformation;
            }

            set
            {
                lastSavedInformation = value;
            }
        }

        /// <summary>
        /// Creates an xml element with the name 'metadata'
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            return ToXElement("metadata");
        }

        /// <summary>
        /// Creates an xml element with the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public XElement ToXElement(string name)
        {
            var element = new XElement(name);
            Update(element);
            return element;
        }
         
        /// <summary>
        /// Updates the given xelement with the data from this object
        /// </summary> 
        public void Update(XElement element)
        {
            // Always written, even when no version was set or loaded, in which case the value is
            // 0.
            element.SetAttributeValue("fileversion", FileVersion);

            // Each child record has three outcomes: no element yet adds a new one, an existing
            // element is updated in place, and a null property removes any stale element. For
            // example, setting Created to null and calling WriteXml deletes the created element
            // from the kept node.
            var created = element.Element("created");

            if (Created != null)
            {
                if (created == null)
                {
                    element.Add(Created.ToXElement("created"));
                }
                else
                {
                    Created.Update(created);
                }

            }
            else if (created != null)
            {
                created.Remove();
            }


            // Same add, update or remove handling as for created, under the element name
            // lastsaved.
            var lastSaved = element.Element("lastsaved");
            if (LastSaved != null)
            {
                if (lastSaved == null)
                {
                    element.Add(LastSaved.ToXElement("lastsaved"));
                }
                else
                {
                    LastSaved.Update(lastSaved);
                }

            }
            else if (lastSaved != null)
            {
                lastSaved.Remove();
            }

        }

        /// <summary>
        /// Reads the data from the given xelement to the object
        /// </summary>
        /// <param name="element"></param>
        public void FromXElement(XElement element)
        {
            // Each part is read only when present; a missing attribute or child leaves the current
            // value untouched, so this does not reset Created or LastSaved to null.
            var fileversion = element.Attribute("fileversion");
            if (fileversion != null)
            {
                FileVersion = (int)XmlHelper.ReadSimpleValue(typeof(int), fileversion.Value);
            }


            var created = element.Element("created");
            if (created != null)
            {
                // A new instance is assigned instead of filling the old one, so
                // ApplicationInformation objects held elsewhere are not changed by a reload.
                Created = new ApplicationInformation();
                Created.FromXElement(created);
            }

            var lastSaved = element.Element("lastsaved");
            if (lastSaved != null)
            {
                LastSaved = new ApplicationInformation();
                LastSaved.FromXElement(lastSaved);
            }
        }

        

        /// <summary>
        /// One application record with a timestamp, application name, id and version, and platform
        /// name and version, stored as a timestamp attribute plus application and platform child
        /// elements.
        /// </summary>
        public class ApplicationInformation : IXElementUpdatable, IXElementConvertible
        { 
            /// <summary>
            /// Static, so it is created once for the type and shared by every instance; only
            /// CreateApplicationInformation reads it.
            /// </summary>
            private static ProgramInformation programInfo = ProgramInformation.CreateInstance();

            private DateTime? timestamp;
            private string applicationName;
            private string applicationId; 
            private string applicationVersion;
            private string platformName;
            private string platformVersion;

            /// <summary>
            /// Create a new application information
            /// </summary>
            public ApplicationInformation()
            {
            }

            /// <summary>
            /// Creates a new ApplicationInformation based of the current running application
            /// </summary>
            /// <returns></returns>
            public static ApplicationInformation CreateApplicationInformation()
            {
                
                // Fills every field from the running program, with the timestamp taken as local
                // time at the moment of the call.
                var info = new ApplicationInformation();

                info.ApplicationId = programInfo.ApplicationInformation.ProductVersionId;
                info.ApplicationName = programInfo.ApplicationInformation.Name;
                info.ApplicationVersion = programInfo.ApplicationInformation.Version;
                info.PlatformName = "Microsoft .NET";
                info.PlatformVersion = programInfo.PlatformInformation.Version;
                info.Timestamp = DateTime.Now;


                return info;
            }

            /// <summary>
            /// Timetsamp of the creation/modification
            /// </summary>
            public DateTime? Timestamp
            {
                get
                {
                    return timestamp;
                }

                set
                {
                    timestamp = value;
                }
            }

            /// <summary>
            /// Name of the application
            /// </summary>
            public string ApplicationName
            {
                get
                {
                    return applicationName;
                }

                set
                {
                    applicationName = value;
                }
            }

            /// <summary>
            /// Id of the application
            /// </summary>
            public string ApplicationId
            {
                get
                {
                    return applicationId;
                }

                set
                {
                    applicationId = value;
                }
            } 

            /// <summary>
            /// Version of the application
            /// </summary>
            public string ApplicationVersion
            {
                get
                {
                    return applicationVersion;
                }

                set
                {
                    applicationVersion = value;
                }
            }

            /// <summary>
            /// Name of the platofrm
            /// </summary>
            public string PlatformName
            {
                get
                {
                    return platformName;
                }

                set
                {
                    platformName = value;
                }
            }

            /// <summary>
            /// Version of the platform
            /// </summary>
            public string PlatformVersion
            {
                get
                {
                    return platformVersion;
                }

                set
                {
                    platformVersion = value;
                }
            }


            public void Update(XElement element)
            {
                // When Timestamp is null, SetAttributeValue receives null and removes any existing
                // timestamp attribute.
                element.SetAttributeValue("timestamp", Timestamp == null ? null : XmlHelper.GetStringValue(Timestamp.Value));

                // An existing child element is reused so repeated updates do not add duplicate
                // application elements.
                var application = element.Element("application");
                if (application == null)
                {
                    application = new XElement("application");
                    element.Add(application);
                }

                // A null property removes the matching attribute instead of writing an empty one.
                application.SetAttributeValue("name", ApplicationName);
                application.SetAttributeValue("version", ApplicationVersion);
                application.SetAttributeValue("id", ApplicationId);

                // Handled the same way as the application element: reused if present, otherwise
                // added.
                var platform = element.Element("platform");
                if (platform == null)
                {
                    platform = new XElement("platform");
                    element.Add(platform);
                }

                platform.SetAttributeValue("name", PlatformName);
                platform.SetAttributeValue("version", PlatformVersion);
            }

            /// <summary>
            /// Default element name used when the caller gives none.
            /// </summary>
            public XElement ToXElement()
            {
                return ToXElement("applicationinformation");
            }

            public XElement ToXElement(string name)
            {
                var element = new XElement(name);
                Update(element);
                return element;
            }

            /// <summary>
            /// Reverses Update; only the attributes and children found are copied, and everything
            /// else keeps its current value.
            /// </summary>
            public void FromXElement(XElement element)
            {
                var timestamp = element.Attribute("timestamp");
                if (timestamp != null)
                {
                    // The result of ReadSimpleValue is cast to DateTime, so it must return a
                    // DateTime for the timestamp text.
                    Timestamp = (DateTime)XmlHelper.ReadSimpleValue(typeof(DateTime), timestamp.Value);
                }


                var application = element.Element("application");
                if (application != null)
                {
                    var name = application.Attribute("name");
                    if (name != null)
                    {
                        ApplicationName = name.Value;
                    }

                    var version = application.Attribute("version");
                    if (version != null)
                    {
                        ApplicationVersion = version.Value;
                    }

                    var id = application.Attribute("id");
                    if (id != null)
                    {
                        ApplicationId = id.Value;
                    }
                }


                var platform = element.Element("platform");
                if (platform != null)
                {
                    var name = platform.Attribute("name");
                    if (name != null)
                    {
                        PlatformName = name.Value;
                    }

                    var version = platform.Attribute("version");
                    if (version != null)
                    {
                        PlatformVersion = version.Value;
                    }
                }
            }
        }
    }
}
