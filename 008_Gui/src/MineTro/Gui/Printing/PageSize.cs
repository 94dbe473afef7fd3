/*
 * Describes one paper size, built either from a media option in a printer capabilities Print
 * Schema document or from a PageMediaSize. ParseFromPrinterCapabilities reads the stream, finds
 * the PageMediaSize feature and lazily yields a PageSize for each option. The XML constructor
 * derives Name and DisplayName from that option.
 */
using MineTro;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Xml;
using System.Xml.Linq;

namespace MineTro.Gui.Printing
{
    public class PageSize
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        // Parsed from printer capability XML
        private XElement _sourceXml;
        internal XElement SourceXml 
        {
            get { return _sourceXml; } 
            private set { _sourceXml = value; }
        }

        // Created from available page size list
        private PageMediaSize _mediaSize;
        internal PageMediaSize MediaSize 
        {
            get { return _mediaSize; }
            private set { _mediaSize = value; }
        }

        public PageSize(XElement xml)
        {
            this.SourceXml = xml;
            // DisplayName comes from the child element whose name attribute is psk:DisplayName; if
            // this ends up null, it falls back to Name below.
            this.DisplayName = xml.Elements().FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "psk:DisplayName").GetValueOrDefault();
            var tempName = xml.Attribute("name").GetValue();
            // Strips the prefix up to the first colon, so psk:ISOA4 gives ISOA4; a name without a
            // colon is kept whole.
            if(tempName.Contains(':'))
            {
                this.Name = tempName.Substring(tempName.IndexOf(':') + 1);
            }
            else
            {
                this.Name = tempName;
            }
            if(DisplayName == null)
            {
                DisplayName = Name;
            }
        }

        public PageSize(PageMediaSize mediaSize)
        {
            this.MediaSize = mediaSize;
            // A size without a standard media name gets the localized word Custom.
            this.Name = mediaSize.PageMediaSizeName.HasValue ? mediaSize.PageMediaSizeName.Value.ToString() : "Custom".Localize();
            this.DisplayName = Name;
        }

        public static IEnumerable<PageSize> ParseFromPrinterCapabilities(Stream stream)
        {
            // Because this is an iterator, the reader stays open until enumeration ends or the
            // enumerator is disposed.
            using (XmlReader reader = XmlReader.Create(stream))
            {
                XDocument doc = XDocument.Load(reader);
                XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");

                XElement featureElement = doc.Descendants(ns + "Feature").FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "psk:PageMediaSize");
                if (featureElement != null)
                {
                    // ToArray takes a snapshot first, because each option is removed from its
                    // parent inside the loop, which would disturb a live Elements enumeration.
                    XElement[] options = featureElement.Elements(ns + "Option").ToArray();
                    for( var i = 0; i < options.Length; i++ ) 
                        {
                        var option = options[i];
                        // Detaching the option, then dropping its Constrained attribute, leaves
                        // each PageSize with a standalone element.
                        option.Remove();
                        var constrained = option.Attribute("Constrained");
                        if (constrained != null)
                            constrained.Remove();

                        var ps = new PageSize(option);

                        yield return ps;
                    }
                }
            }
        }
    }
}
