/*
 * Loads XML documents through a resolver that redirects remote URIs to local copies listed in a
 * mapping file, and keeps loaded documents in a process-wide cache keyed by URI without its
 * fragment. GetXDocument chooses cached or uncached reading. A cached load runs inside a lock on
 * the dictionary, so only one cached load runs at a time, and a failed load is not stored. The
 * nested resolver's static constructor fills the mapping table once from Xbrl_Mappings.xml.
 * LoadFolderMappings can add entries to the same table later.
 */
using DraneTia.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace DraneTia.Xbrl.Data.Xml
{
    /// <summary>
    /// This class loads and caches a XML documents. XML schema's and link bases can be loaded using this class without consideration
    /// Do prevent loading a XML document more then once works efficient once the document is cached.
    /// </summary>
    public static class XDocumentFactory
    {
        /// <summary>
        /// The docs
        /// </summary>
        private static readonly Dictionary<string, XDocument> _docs = new Dictionary<string, XDocument>();

        /// <summary>
        /// The XML resolver
        /// </summary>
        private static readonly XmlResolver _xmlResolver = new MappedXmlResolver();

        /// <summary>
        /// Gets the XML resolver.
        /// </summary>
        /// <value>
        /// The XML resolver.
        /// </value>
        internal static XmlResolver XmlResolver
        {
            get
            {
                return _xmlResolver;
            }
        }

        /// <summary>
        /// Tries the map URI.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <returns></returns>
        public static string TryMapUri(string uriString)
        {
            // Uses the same mapping as every read, and returns the original string when no mapped
            // local file exists.
            return MappedXmlResolver.TryMap(uriString);
        }

        /// <summary>
        /// Clears the caches.
        /// </summary>
        internal static void ClearAll()
        {
            // Drops cached documents only; the folder mappings stay loaded.
            _docs.Clear();
        }

        /// <summary>
        /// Gets the XML document.
        /// </summary>
        /// <param name="uriString">The URL to the XML document.</param>
        /// <param name="useCache">if set to <c>true</c> [use cache].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        internal static XDocument GetXDocument(string uriString, bool useCache)
        {
            try
            {
                // Only a malformed URI is turned into ArgumentException; load failures pass
                // through unchanged from the Uri overload.
                var uri = new Uri(uriString);
                return GetXDocument(uri, useCache);
            }
            catch (UriFormatException ex)
            {
                MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - Invalid URI", MethodInfo.GetCurrentMethod().DeclaringType));
                throw new ArgumentException(ex.Message, "uriString");
            }
        }

        /// <summary>
        /// Gets the XML document.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="useCache">if set to <c>true</c> [use cache].</param>
        /// <returns></returns>
        internal static XDocument GetXDocument(Uri uri, bool useCache)
        {
            XDocument doc;

            // The key keeps scheme, host, port, path and query but drops the fragment, so
            // "a.xsd#x" and "a.xsd#y" share one cached document.
            string uriString = uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped);

            if (useCache)
            {
                doc = ReadXmlWithCache(uri, uriString);
            }
            else
            {
                // Uncached reads neither check nor fill the cache.
                doc = ReadXml(uriString);
            }

            return doc;
        }


        /// <summary>
        /// Reads the XML with cache.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="uriString">The URI string.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        private static XDocument ReadXmlWithCache(Uri uri, string uriString)
        {
            XDocument doc;

            // The lock covers the whole load, so two threads asking for the same missing document
            // do not both read it. It also serializes all cached loads.
            lock (_docs)
            {
                if (!_docs.TryGetValue(uriString, out doc))
                {
                    try
                    {
                        MessageLogger.LogInformation(string.Format(CultureInfo.CurrentCulture, "{0} - Loading document \"{1}\".", MethodInfo.GetCurrentMethod().DeclaringType, uri));

                        doc = ReadXml(uriString);
                        // The document is stored only after a successful read. A failure leaves no
                        // entry, so the next call tries again.
                        _docs[uriString] = doc;
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format(CultureInfo.CurrentCulture, "{0} - Error loading file '{1}'", MethodInfo.GetCurrentMethod().DeclaringType, uriString);
                        MessageLogger.LogError(ex, message);
                        // Failures are logged and rethrown as a general Exception that carries the
                        // URI and the inner exception.
                        throw new Exception(string.Format(CultureInfo.CurrentCulture, "Fout bij het lezen van bestand: '{0}'\n\n{1}", uriString, ex.Message), ex);
                    }
                }
            }

            return doc;
        }


        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <returns></returns>
        private static XDocument ReadXml(string uriString)
        {
            XDocument doc;
            // The reader resolves its input URI and any external references through the mapping
            // resolver, so mapped locations are read from local files.
            var readerSettings = new XmlReaderSettings() { XmlResolver = XmlResolver };
            using (var reader = XmlReader.Create(uriString, readerSettings))
            {
                doc = XDocument.Load(reader);
            }

            return doc;
        }

        internal static bool LoadFolderMappings(string path)
        {
            return MappedXmlResolver.LoadFolderMappings(path);
        }

        /// <summary>
        /// Rewrites each resolved URI through TryMap. The folder table is static, shared by every
        /// instance, and first filled by the static constructor.
        /// </summary>
        class MappedXmlResolver : XmlUrlResolver
        {
            static Dictionary<string, string> _folders;
            static MappedXmlResolver()
            {
                _folders = new Dictionary<string, string>();
                LoadFolderMappings();
            }

            public static bool LoadFolderMappings(string path)
            {
                bool isLoaded = false;
                try
                {
                    var doc = XDocument.Load(path);

                    // Each mapping element supplies the text of its first from and to descendants.
                    // A mapping missing either one makes First throw, which ends the load.
                    var mappings = doc.Descendants("mapping").ToList();
                    foreach (var mapping in mappings)
                    {
                        var from = mapping.Descendants("from").First().Value;
                        var to = mapping.Descendants("to").First().Value;

                        // Add throws on a from value that is already present, including one from
                        // an earlier load. Entries added before that failure stay in the table.
                        _folders.Add(from, to);
                    }

                    isLoaded = true;

                    
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported as false instead of thrown.
                    MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - Failing to load '{1}'", MethodInfo.GetCurrentMethod().DeclaringType, path));
                }

                return isLoaded;
            }

            public override Uri ResolveUri(Uri baseUri, string relativeUri)
            {
                // Standard resolution runs first and its result is then mapped. A mapped local
                // path becomes a file URI.
                return new Uri(TryMap(base.ResolveUri(baseUri, relativeUri).ToString()));
            }

            public static string TryMap(string uriString)
            {
                string realname = string.Empty;

                //---------------------------------------------------------
                //Return the link if it is a local resource
                //---------------------------------------------------------
                if (uriString.StartsWith("file://", StringComparison.Ordinal))
                {
                    // Local file URIs are returned unchanged and are not reported as unmapped.
                    realname = uriString; 
                }
                else
                {

                    //---------------------------------------------------------
                    //and internet uri, try to map it to a local file
                    //---------------------------------------------------------
                    for (int index = uriString.Length; index >= 0; index--)
                    {
                        // Scanning from the end, IndexOf finds the slash at or after index.
                        // Candidate prefixes therefore run from the longest, up to the last slash,
                        // to the shortest. The first prefix whose mapped file exists wins.
                        var trailingIndex = uriString.IndexOf('/', index);
                        if (trailingIndex != -1)
                        {
                            string key = uriString.Substring(0, trailingIndex + 1);
                            string part = uriString.Substring(trailingIndex + 1);

                            if (_folders.TryGetValue(key, out string value))
                            {
                                // Example: the key "<base>/tax/" mapped to "<dir>/tax/" turns
                                // "<base>/tax/2009/a.xsd" into "<dir>/tax/2009/a.xsd", and then
                                // slashes become the platform separator. Because the parts are
                                // joined by plain concatenation, the mapped folder needs its own
                                // trailing separator.
                                string filename = value + part;
                                filename = filename.Replace('/', Path.DirectorySeparatorChar);

                                // A prefix whose target file is missing is passed over, and
                                // shorter prefixes are still tried.
                                if (File.Exists(filename))
                                {
                                    realname = filename;

                                    MessageLogger.LogInformation(string.Format(CultureInfo.CurrentCulture, "{0} - Mapped \"{1}\" to local file \"{2}\" .",
                                        MethodInfo.GetCurrentMethod().DeclaringType, uriString, realname));

                                    break;
                                }
                            }
                        }
                    }
                }

                //---------------------------------------------------------
                //We need to report if we failed to map to a local file!
                //---------------------------------------------------------
                if (string.IsNullOrEmpty(realname))
                {
                    // Unmapped URIs produce a warning and are returned as given, so the document
                    // is read from its original location.
                    MessageLogger.LogWarning(string.Format(CultureInfo.CurrentCulture, "{0} - Unable to map uri \"{1}\" to a local file.", MethodInfo.GetCurrentMethod().DeclaringType, uriString));
                    realname = uriString;
                }

                return realname;
            }

            private static void LoadFolderMappings()
            {
                bool isMappingsLoaded = false;

                // Looks next to the application first, then in a TestData subfolder; only the
                // first file found is loaded.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xbrl_Mappings.xml");
                if (File.Exists(path))
                {
                    isMappingsLoaded = LoadFolderMappings(path);
                }
                else
                {

                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData\\Xbrl_Mappings.xml");
                    if (File.Exists(path))
                    {
                        isMappingsLoaded = LoadFolderMappings(path);
                    }
                }

                if (!isMappingsLoaded)
                {
                    // A missing or unreadable mapping file only produces a warning; documents are
                    // then read from their original URIs.
                    MessageLogger.LogWarning(string.Format(CultureInfo.CurrentCulture, "{0} - Unable to locate a Xbrl_Mappings.xml to map taxonomy files to a local directory.", MethodInfo.GetCurrentMethod().DeclaringType));
                }
            }
        }
    }
}
