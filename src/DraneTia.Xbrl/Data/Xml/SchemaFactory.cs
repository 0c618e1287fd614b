/*
 * Builds and compiles an XmlSchemaSet from a list of schema URIs, then answers type questions
 * against the last set built. GetXmlSchemaSet must run first, because it stores the compiled set
 * in _xmlSchemaSet for the lookup methods. Schemas come from XDocumentFactory's cache. Imports go
 * through a private resolver that records what it fetched, so a URI already pulled in as an import
 * is not added again. When a compile error can be traced to a schema, that schema is dropped and
 * the set is compiled again, up to ten times.
 */
using System;
using System.Xml.Schema;
using DraneTia.Shared.Logging;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.IO;

namespace DraneTia.Xbrl.Data.Xml
{
    class SchemaFactory
    {
        /// <summary>
        /// Null until GetXmlSchemaSet succeeds; each call replaces it.
        /// </summary>
        XmlSchemaSet _xmlSchemaSet;

        /// <summary>
        /// One resolver per top-level schema URI. It serves imported schemas as text from the
        /// cached documents and remembers the URIs and the last base it saw.
        /// </summary>
        private class XmlSchemaResolver : XmlUrlResolver
        {
            Uri _baseUri;
            /// <summary>
            /// The last base passed to ResolveUri. It is used only to name the importing schema in
            /// error messages.
            /// </summary>
            Uri _lastBaseUri;

            public XmlSchemaResolver(Uri baseUri)
            {
                _baseUri = baseUri;
                LoadedUris = new List<Uri>();
            }

            public List<Uri> LoadedUris { get; private set; }

            public override object GetEntity(Uri absoluteUri, string role, Type objectTypeToReturn)
            {
                // Only the default request, with a null type, is served; any other requested type
                // throws NotSupportedException.
                if (objectTypeToReturn != null)
                {
                    throw new NotSupportedException();
                }

                LoadedUris.Add(absoluteUri);

                try
                {
                    // The cached XDocument is written back to text, so each request gets its own
                    // TextReader.
                    return new StringReader(XDocumentFactory.GetXDocument(absoluteUri, true).ToString());
                }
                catch (Exception ex)
                {
                    string message = string.Format(CultureInfo.CurrentCulture, "{0} - Error processing XML schema import '{1}' from XML schema '{2}'", MethodBase.GetCurrentMethod().DeclaringType, absoluteUri, _lastBaseUri);
                    MessageLogger.LogError(ex, message);
                    // Failures are logged, then rethrown as FileLoadException naming the import
                    // and the schema that imported it.
                    throw new FileLoadException(string.Format(CultureInfo.CurrentCulture, "Fout bij het verwerken van XML schema import: '{0}' vanuit XML schema '{1}'", absoluteUri, _lastBaseUri), absoluteUri.ToString());
                }
            }

            /// <summary>
            /// Workaround for presentationLinkbaseRef in Taxonomy NL-CD-2004-07-27 xbrl-linkbases-2005-07-05.xsd
            /// Empty baseUri is replaced by the uri from which schema is loaded: typically the entrypoint helderheid-2009-01-09.xsd
            /// We make the last baseUri available in the exception reporting
            /// </summary>
            public override Uri ResolveUri(Uri baseUri, string relativeUri)
            {
                // An empty base is replaced by the URI this resolver was created with, so relative
                // imports resolve against that schema's location.
                if (string.IsNullOrEmpty(baseUri.ToString()))
                {
                    baseUri = _baseUri;
                }

                _lastBaseUri = baseUri;
                return base.ResolveUri(baseUri, relativeUri);
            }
        }

        internal static void ClearAll()
        {
        }

        internal XmlSchema GetXmlSchemaByNameSpace(string ns)
        {
            XmlSchema xmlSchema = null;
            // Returns the first schema in the set for this target namespace, or null if there is
            // none.
            foreach (XmlSchema xs in _xmlSchemaSet.Schemas(ns))
            {
                xmlSchema = xs;
                break;
            }
            return xmlSchema;
        }

        internal XmlSchemaSet GetXmlSchemaSet(List<Uri> uris, List<Uri> additionalUris)
        {
            var filteredList = new List<Uri>();
            filteredList.AddRange(uris);

            // additionalUris may be null. Duplicates between the two lists are skipped by the
            // private overload.
            if (additionalUris != null)
            {
                filteredList.AddRange(additionalUris);
            }

            return GetXmlSchemaSet(filteredList);
        }

        internal string GetBaseTypeName(XmlSchemaElement xmlSchemaElement)
        {
            return GetBaseTypeName(xmlSchemaElement.SchemaTypeName);
        }

        /// <summary>
        /// Collects the enumeration facet values of a named global type, in declaration order and
        /// keeping duplicates. Other facets are ignored. A name not found among the set's global
        /// types gives an empty list.
        /// </summary>
        internal List<string> GetEnumerationValues(XmlQualifiedName xname)
        {
            if (xname == null)
            {
                throw new ArgumentNullException("xname");
            }

            var enumerationValues = new List<string>();

            XmlSchemaType schemaType = GetSchemaType(xname);

            var xmlSchemaComplexType = schemaType as XmlSchemaComplexType;
            if (xmlSchemaComplexType != null)
            {
                XmlSchemaContentModel xmlSchemaContentModel = xmlSchemaComplexType.ContentModel;
                if (xmlSchemaContentModel != null)
                {
                    // A complex type counts only when its simple content is a restriction; an
                    // extension adds no values.
                    XmlSchemaSimpleContentRestriction xmlSchemaSimpleContentRestriction = xmlSchemaContentModel.Content as XmlSchemaSimpleContentRestriction;
                    if (xmlSchemaSimpleContentRestriction != null)
                    {
                        foreach (var xmlSchemaObject in xmlSchemaSimpleContentRestriction.Facets)
                        {
                            var xmlSchemaEnumerationFacet = xmlSchemaObject as XmlSchemaEnumerationFacet;
                            if (xmlSchemaEnumerationFacet != null)
                            {
                                enumerationValues.Add(xmlSchemaEnumerationFacet.Value);
                            }
                        }
                    }
                }
            }
            else
            {
                //Process as a simpley type, which may have enumerations 
                var xsdSimpleType = schemaType as XmlSchemaSimpleType;
                if (xsdSimpleType == null)
                {
                    return enumerationValues;
                }

                var unionType = xsdSimpleType.Content as XmlSchemaSimpleTypeUnion;
                if (unionType != null)
                {
                    // Only union members named in memberTypes are followed. Each one is handled by
                    // a recursive call whose values are appended.
                    foreach (var unionMemberType in unionType.MemberTypes)
                    {
                        enumerationValues.AddRange(GetEnumerationValues(unionMemberType));
                    }
                }

                var simpleType = xsdSimpleType.Content as XmlSchemaSimpleTypeRestriction;
                if (simpleType != null)
                {
                    foreach (var xmlSchemaObject in simpleType.Facets)
                    {
                        var seFacet = xmlSchemaObject as XmlSchemaEnumerationFacet;
                        if (seFacet != null)
                        {
                            enumerationValues.Add(seFacet.Value);
                        }
                    }
                }

            }

            return enumerationValues;
        }

        /// <summary>
        /// Follows restrictions of simple-content complex types until one extends a type, then
        /// returns that base type's local name without its namespace. Example: A restricts B and B
        /// extends C, so the result is "C". A type that is not such a complex type gives null.
        /// </summary>
        internal string GetBaseTypeName(XmlQualifiedName xname)
        {
            string baseTypeName = null;

            var xmlSchemaComplexType = GetSchemaType(xname) as XmlSchemaComplexType;
            if (xmlSchemaComplexType != null)
            {
                var xmlSchemaContentModel = xmlSchemaComplexType.ContentModel;
                if (xmlSchemaContentModel != null)
                {
                    var xmlSchemaContent = xmlSchemaContentModel.Content;
                    var xmlSchemaSimpleContentExtension = xmlSchemaComplexType.ContentModel.Content as XmlSchemaSimpleContentExtension;

                    if (xmlSchemaSimpleContentExtension != null)
                    {
                        baseTypeName = xmlSchemaSimpleContentExtension.BaseTypeName.Name;
                        return baseTypeName;
                    }

                    var xmlSchemaSimpleContentRestriction = xmlSchemaContent as XmlSchemaSimpleContentRestriction;
                    if (xmlSchemaSimpleContentRestriction != null)
                    {
                        baseTypeName = GetBaseTypeName(xmlSchemaSimpleContentRestriction.BaseTypeName);
                        return baseTypeName;
                    }
                }
            }
            return baseTypeName;
        }

        internal static XmlSchema GetXmlSchema(Uri uri)
        {
            // The schema text comes from the cached document. Read errors are logged and rethrown,
            // so a malformed top-level schema stops the whole build.
            var xmlSchema = XmlSchema.Read(XDocumentFactory.GetXDocument(uri, true).CreateReader(),
                        (s, e) =>
                        {
                            MessageLogger.LogError(e.Exception);
                            throw e.Exception;
                        });

            xmlSchema.SourceUri = uri.ToString();
            return xmlSchema;
        }

        private XmlSchemaSet GetXmlSchemaSet(List<Uri> uris)
        {
            var xmlSchemaSet = new XmlSchemaSet();
            // Errors reported while adding or compiling are logged and thrown, so they reach the
            // compile loop as XmlSchemaException.
            xmlSchemaSet.ValidationEventHandler += new ValidationEventHandler(
                (sender, ee) =>
                {
                    MessageLogger.LogError(ee.Exception);
                    throw ee.Exception;
                });

            var loadedUris = new List<Uri>();
            foreach (var uri in uris)
            {
                // A URI already added, or already fetched as an import by an earlier schema's
                // resolver, is skipped.
                if (!loadedUris.Contains(uri))
                {
                    var xmlSchemaResolver = new XmlSchemaResolver(uri);
                    // The set's resolver is replaced for each top-level schema, so an empty base
                    // resolves against that schema's URI.
                    xmlSchemaSet.XmlResolver = xmlSchemaResolver;

                    var xmlSchema = GetXmlSchema(uri);
                    xmlSchemaSet.Add(xmlSchema);

                    loadedUris.Add(uri);
                    loadedUris.AddRange(xmlSchemaResolver.LoadedUris);
                }
            }

            int tryCount = 0;

            while (true)
            {
                try
                {                  
                    xmlSchemaSet.Compile();
                }
                catch (XmlSchemaException xmlSchemaException)
                {
                     // If the error can be traced to a containing schema, that schema is removed
                     // and compilation is retried. After ten removals, or when no schema is known,
                     // the exception propagates. The returned set can therefore lack some
                     // requested schemas.
                     if (tryCount < 10 && xmlSchemaException.SourceSchemaObject?.Parent is XmlSchema xmlSchema)
                     {                        
                        xmlSchemaSet.Remove(xmlSchema);

                        tryCount++;
                        continue;
                    }
                     else
                     {
                      throw;
                     }
                }

                break;
            }

            _xmlSchemaSet = xmlSchemaSet;
            return xmlSchemaSet;
        }

        private XmlSchemaType GetSchemaType(XmlQualifiedName xname)
        {
            // Requires GetXmlSchemaSet to have run; a name not in the global types returns null.
            return _xmlSchemaSet.GlobalTypes[xname] as XmlSchemaType;
        }
    }
}
