/*
 * Checks that a schema file is accepted in two ways: it compiles into an XmlSchemaSet, and it
 * builds a taxonomy. Any exception counts as a failure and is logged as information, not as an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;
using DraneTia.Shared.Logging;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.ConformanceSuite;

public class XsdTestCase
{
	private string _fileName;

	private string _folder;

	public XsdTestCase(string fileName, string folder)
	{
		// The argument checks run first, so a blank or malformed name fails at construction rather
		// than inside Execute.
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentNullException("fileName");
		}
		if (fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
		{
			throw new ArgumentOutOfRangeException("fileName");
		}
		if (string.IsNullOrEmpty(folder))
		{
			throw new ArgumentNullException("folder");
		}
		if (folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
		{
			throw new ArgumentOutOfRangeException("folder");
		}
		_fileName = fileName;
		_folder = folder;
	}

	public bool Execute()
	{
		string path = Path.Combine(_folder, _fileName);
		try
		{
			SchemaFactory schemaFactory = new SchemaFactory();
			// new Uri needs an absolute path, so a relative folder throws here, and the catch
			// turns that into false.
			List<Uri> xsdFiles = new List<Uri>
			{
				new Uri(path)
			};
			XmlSchemaSet xmlSchemaSet = schemaFactory.GetXmlSchemaSet(xsdFiles, null);
			TaxonomyFactory taxonomyFactory = new TaxonomyFactory();
			taxonomyFactory.AddSchema(path);
			taxonomyFactory.Process();
			// The case passes only if a taxonomy was produced and the compiled set holds a schema
			// whose SourceUri equals the requested file's URI.
			return taxonomyFactory.Taxonomy != null && xmlSchemaSet.Schemas().Cast<XmlSchema>().Any(schema => schema.SourceUri == xsdFiles[0].ToString());
		}
		catch (Exception ex)
		{
			MessageLogger.LogInformation(string.Format(CultureInfo.CurrentCulture, "{0} - {1}", MethodBase.GetCurrentMethod().DeclaringType, ex.Message));
			return false;
		}
	}
}
