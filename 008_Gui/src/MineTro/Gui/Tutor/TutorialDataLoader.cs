/*
 * Reads a property-list style XML file into an array of TutorialData records. LoadFromPList walks
 * the nodes in document order. Each key element names a field, and the node after it supplies the
 * value through one of the Read helpers. A new record begins whenever a key arrives for a field
 * the current record already holds, so records are split by repeated keys rather than by their
 * dict containers. Records whose id appears in WindowSettings.Shared.CompletedTutorialIDs are
 * marked Completed as they are read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Schema;

using MineTro.GUI.Tutor;

namespace MineTro.GUI.Tutor
{
    public static class TutorialDataLoader
    {
        public static TutorialData[] LoadFromPList(string filePath)
        {
            List<TutorialData> tutorial = new List<TutorialData>();

            // Copies the completed IDs into a list so each parsed id can be checked with Contains.
            List<string> updatedTutorialsNames = new List<string>(WindowSettings.Shared.CompletedTutorialIDs);
            
            XmlReaderSettings xs = new XmlReaderSettings();
            // DTDs are allowed because plist files usually declare one. With no resolver, the
            // external DTD is not fetched, and no validation is done.
            xs.ProhibitDtd = false;
            xs.XmlResolver = null;
			xs.ValidationType = ValidationType.None;
            using (XmlReader r = XmlReader.Create(filePath, xs))
            {
                try
                {
                    // A WebException or XmlException from MoveToContent is swallowed, and reading
                    // continues with the loop below.
                    r.MoveToContent();
                }
                catch (WebException)
                {
                }
                catch (XmlException)
                {
                }

                // The record currently being filled; it is added to the list only when a repeated
                // key or the end of input closes it.
                TutorialData data = new TutorialData();

                while (r.Read())
                {
                    // Empty elements such as <true/> carry no text and are skipped.
                    if (r.IsEmptyElement == false)
                    {
                        string elementName = r.Name;
                        switch (elementName)
                        {
                            case "key":
                                {
                                    // Reads the key's text and moves the reader past the key
                                    // element; the following Read advances one more node before
                                    // the value is read.
                                    string key = r.ReadElementContentAsString();
                                    
                                    if (r.Read())
                                    {
                                        switch (key)
                                        {
                                            case "id":
                                                {
                                                    // A second id key means a new tutorial has started.
                                                    // For keys id, title, id, title, the first record is
                                                    // pushed when the second id arrives, giving two
                                                    // records in the end.
                                                    if (!string.IsNullOrEmpty(data.ID))
                                                    {
                                                        tutorial.Add(data);

                                                        data = new TutorialData();
                                                    }

                                                    ReadId(data, r);

                                                    // An id listed as completed sets State, which raises
                                                    // StateChanged on this new record.
                                                    if (updatedTutorialsNames.Contains(data.ID))
                                                    {
                                                        data.State = TutorialData.TutorialState.Completed;
                                                    }
                                                    break;
                                                }
                                            case "description":
                                                {
                                                    if (!string.IsNullOrEmpty(data.Description))
                                                    {
                                                        tutorial.Add(data);

                                                        data = new TutorialData();
                                                    }

                                                    ReadDescription(data, r);
                                                    break;
                                                }
                                            case "title":
                                                {
                                                    if (!string.IsNullOrEmpty(data.Title))
                                                    {
                                                        tutorial.Add(data);

                                                        data = new TutorialData();
                                                    }

                                                    ReadTitle(data, r);
                                                    break;
                                                }
                                            case "url":
                                                {
                                                    if (!string.IsNullOrEmpty(data.DocumentUri))
                                                    {
                                                        tutorial.Add(data);

                                                        data = new TutorialData();
                                                    }

                                                    ReadUrl(data, r);
                                                    break;
                                                }
                                            case "iconData":
                                                {
                                                    // The image is tested against null instead of an
                                                    // empty string, since it is not text.
                                                    if (data.Image != null)
                                                    {
                                                        tutorial.Add(data);

                                                        data = new TutorialData();
                                                    }

                                                    ReadImage(data, r);
                                                    break;
                                                }
                                        }
                                    }


                                    break;
                                }
                            // skip the containers that we don't care about
                            case "array":
                            case "dict":
                            // skip the root
                            case "plist":
                                continue;
                            default:
                                {
                                    continue;
                                }
                        }
                    }
                }

                // The last record is added only if at least one field was set, so a file with no
                // recognised keys yields an empty array.
                if (!string.IsNullOrEmpty(data.ID) || !string.IsNullOrEmpty(data.Title) || !string.IsNullOrEmpty(data.Description) || !string.IsNullOrEmpty(data.DocumentUri) || data.Image != null)
                {
                    tutorial.Add(data);
                }
            }

            return tutorial.ToArray();
        }

        /// <summary>
        /// Returns false for a null reader or an empty value element such as &lt;string/&gt;, in
        /// which case the Read helpers leave the field unset.
        /// </summary>
        private static bool IsElementValid(XmlReader reader)
        {
            if (reader == null)
            {
                return false;
            }

            if (reader.IsEmptyElement == true)
            {
                return false;
            }

            return true;
        }

        private static void ReadId(TutorialData data, XmlReader reader) 
        {
            if (IsElementValid(reader))
            {
                data.ID = reader.ReadElementContentAsString();
            }
        }

        private static void ReadDescription(TutorialData data, XmlReader reader)
        {
            if (IsElementValid(reader))
            {
                data.Description = reader.ReadElementContentAsString();
            }
        }

        private static void ReadTitle(TutorialData data, XmlReader reader)
        {
            if (IsElementValid(reader))
            {
                data.Title = reader.ReadElementContentAsString();
            }
        }

        private static void ReadUrl(TutorialData data, XmlReader reader)
        {
            if (IsElementValid(reader))
            {
                data.DocumentUri = reader.ReadElementContentAsString();
            }
        }

        private static void ReadImage(TutorialData data, XmlReader reader)
        {
            if (IsElementValid(reader))
            {
                // Decodes the base64 text in 256-byte chunks until ReadElementContentAsBase64
                // returns 0, collecting the bytes in memory.
                MemoryStream stream = new MemoryStream();
                const int bufferSize = 256;
                byte[] buffer = new byte[bufferSize];
                int bytesRead = 0;
                while ((bytesRead = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, bytesRead);
                }
                // Rewinds the stream so Image.FromStream reads the decoded bytes from the start.
                stream.Position = 0;

                data.Image = Image.FromStream(stream);
            }
        }
    }
}
