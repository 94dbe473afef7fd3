/*
 * Decides whether a licence is revoked by checking its key, region and serial number against lists
 * read once from an XML document embedded in the assembly. The single instance is built on the
 * first read of Instance. Its constructor reads the resource into text and hands it to Parse,
 * which fills a LicenseBlacklistData that IsBlacklisted and IsRevokedSerialKey only read
 * afterwards. If parsing throws, every list is empty and no licence is reported as revoked.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.IO;
using MineTro.Utils.Logging;

namespace MineTro.Licensing
{
    /// <summary>
    /// Loads and queries a blacklist of license keys and resellers.
    /// </summary>
    public class LicenseBlacklist
    {
        /// <summary>
        /// Holds the one instance handed out by Instance; it stays null until the first read.
        /// </summary>
        private static volatile LicenseBlacklist _shared;
        private LicenseBlacklistData _data;

        /// <summary>
        /// Loads the blacklist from the resource stream.
        /// </summary>
        private LicenseBlacklist()
        {
            // The whole resource is copied into memory and decoded as UTF-8 text, because Parse
            // works on a string.
            using (var resourceStream = typeof (LicenseBlacklist).Assembly.GetManifestResourceStream("MineTro.Licensing.Resources.LicenseBlacklist.xml"))
            using (var stringStream = new MemoryStream())
            {
                StreamHelper.Copy(resourceStream, stringStream);
                stringStream.Seek(0, SeekOrigin.Begin);
                var xml = Encoding.UTF8.GetString(stringStream.ToArray());
                Data = Parse(xml);
            }
        }

        /// <summary>
        /// Gets the shared instance of the license black list.
        /// </summary>
        /// <value>The shared LicenseBlacklist instance.</value>
        public static LicenseBlacklist Instance
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new LicenseBlacklist();
                }
                return _shared;
            }
        }

        /// <summary>
        /// Gets the LicenseBlacklistData from the instance.
        /// </summary>
        /// <value>The LicenseBlacklistData with all the blacklisted license keys, reseller names, and serial numbers.</value>
        public LicenseBlacklistData Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        /// <summary>
        /// Determines whether the license has been revoked (blacklisted).
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>
        ///     <c>true</c> if the license key or associated license params are blacklisted; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsBlacklisted(LicenseInfo licenseKey)
        {
            // The checks run in the order key, region, serial and stop at the first match. Keys
            // and regions match exactly apart from letter case, compared under the invariant
            // culture.
            var revokedKeyList = Data.LicenseKeys;
            if (revokedKeyList.Any(revokedKey => revokedKey.Equals(licenseKey.Key, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }

            // The licence's Region is compared against the reseller names, so one reseller entry
            // revokes every licence whose Region equals it.
            if (Data.Resellers.Any(revokedReseller => licenseKey.Region.Equals(revokedReseller, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }

            if (IsRevokedSerialKey(licenseKey.Serial.ToString()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats each range as Begin inclusive and End exclusive, and compares the texts
        /// ordinally, ignoring case, rather than as numbers. For Begin "1000" and End "2000",
        /// serial 1500 gives "1500" and is revoked, while 2000 is not.
        /// </summary>
        private bool IsRevokedSerialKey(string serialNumber)
        {
            foreach (var keyRange in Data.SerialKeys)
            {
                if (String.Compare(keyRange.Begin, serialNumber, StringComparison.OrdinalIgnoreCase) <= 0 &&
                    String.Compare(serialNumber, keyRange.End, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return true;
                }
            }

            return false;
        }

        private LicenseBlacklistData Parse(string data)
        {
            LicenseBlacklistData result;
            try
            {
                using (var sr = new StringReader(data))
                {
                    var xpathDoc = new XPathDocument(sr);
                    var xpathNav = xpathDoc.CreateNavigator();

                    // Self-closing LicenseKey1 elements are skipped; the text of any other such
                    // element is added as a key.
                    var licenseKeys = new Set<string>();
                
                    foreach (XPathNavigator node in xpathNav.Select("//LicenseBlacklist/LicenseKey1"))
                    {
                        if (node != null && !node.IsEmptyElement) 
                        {
                            licenseKeys.Add(node.Value);
                        }
                    }

                    var resellers = new Set<string>();
                    // Reseller names must also have non-empty text, so an element with opening and
                    // closing tags but nothing between them is skipped as well.
                    foreach (XPathNavigator node in xpathNav.Select("//ResellerBlacklist/ResellerName"))
                    {
                        if (node != null && !node.IsEmptyElement && !String.IsNullOrEmpty(node.Value))
                        {
                            resellers.Add(node.Value);
                        }
                    }

                    var keyRanges = new Set<SerialKeyRange>();
                    foreach (XPathNavigator keyRangeNode in xpathNav.Select("//SerialKeyBlacklist/KeyRange"))
                    {
                        if (keyRangeNode == null) continue;
                        // Begin2 is tried only when no Begin child exists at all. A Begin child
                        // that is present but self-closing leaves begin null, and Begin2 is not
                        // consulted. End and End2 follow the same rule.
                        var beginNode = keyRangeNode.SelectSingleNode("Begin") ?? keyRangeNode.SelectSingleNode("Begin2");
                        string begin = null;
                        if (beginNode != null && !beginNode.IsEmptyElement)
                        {
                            begin = beginNode.Value;
                        }

                        var endNode = keyRangeNode.SelectSingleNode("End") ?? keyRangeNode.SelectSingleNode("End2");
                        string end = null;
                        if (endNode != null && !endNode.IsEmptyElement)
                        {
                            end = endNode.Value;
                        }

                        // A range is kept only when both ends have text, so a half-filled KeyRange
                        // never reaches IsRevokedSerialKey.
                        if (!String.IsNullOrEmpty(begin) && !String.IsNullOrEmpty(end))
                        {
                            var keyRange = new SerialKeyRange(begin, end);
                            keyRanges.Add(keyRange);
                        }
                    }
                    result = new LicenseBlacklistData
                    {
                        LicenseKeys = licenseKeys.ToArray(),
                        Resellers = resellers.ToArray(),
                        SerialKeys = keyRanges.ToArray()
                    };
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the XML is only logged at Debug level. The fresh
                // LicenseBlacklistData keeps its empty arrays, so every check in IsBlacklisted
                // finds nothing.
                Logger.Shared.Log(LogSeverity.Debug, "Error parsing license key blacklist", ex);
                result = new LicenseBlacklistData();
            }
            return result;
        }
    }
}
