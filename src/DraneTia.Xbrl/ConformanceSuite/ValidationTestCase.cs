/*
 * Loads an instance document from a folder, registers the validation linkbases queued for this
 * case on its taxonomy, runs validation, and reports pass or fail. Linkbases must be queued with
 * AddValidationLinkbase before Execute, because Execute reads the list at that point. Messages
 * from validation and from any exception go into Errors. Errors is never cleared, so calling
 * Execute again adds to the earlier messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using DraneTia.Shared.Logging;
using DraneTia.Xbrl.Data.Instances;

namespace DraneTia.Xbrl.ConformanceSuite;

public class ValidationTestCase
{
	private string _fileName;

	private string _folder;

	private List<string> _validationLinkbases;

	public IList<string> Errors { get; private set; }

	public InstanceDocument InstanceDocument { get; private set; }

	public ValidationTestCase(string fileName, string folder)
	{
		_fileName = fileName;
		_folder = folder;
		_validationLinkbases = new List<string>();
		Errors = new List<string>();
	}

	public bool Execute()
	{
		bool result = false;
		try
		{
			InstanceDocument instanceDocument = LoadInstanceDocument();
			if (instanceDocument != null)
			{
				instanceDocument.Taxonomy.DisplayValidationLinkbaseName = true;
				foreach (string item in _validationLinkbases)
				{
					instanceDocument.Taxonomy.AddValidationLinkbase(item);
				}
				foreach (string error in instanceDocument.Validate())
				{
					Errors.Add(error);
				}
			}
			// A case passes only when no message has been collected, so errors from an earlier
			// call also make a later call fail.
			result = Errors.Count == 0;
		}
		catch (Exception ex)
		{
			// The exception message is stored here, so Errors is non-empty and the false result
			// holds.
			Errors.Add(ex.Message);
			MessageLogger.LogError(ex, string.Format(CultureInfo.CurrentCulture, "{0} - =====> {1} {2}", MethodBase.GetCurrentMethod().DeclaringType, _fileName, ex.Message));
		}
		return result;
	}

	internal void AddValidationLinkbase(string uriString)
	{
		// Linkbase paths are resolved against the same folder as the instance file.
		_validationLinkbases.Add(Path.Combine(_folder, uriString));
	}

	private InstanceDocument LoadInstanceDocument()
	{
		string path = Path.Combine(_folder, _fileName);
		Data.InstanceDocumentFactory instanceDocumentFactory = new Data.InstanceDocumentFactory();
		// The loaded document is also kept in the property, so callers can inspect it after
		// Execute.
		return InstanceDocument = instanceDocumentFactory.Load(path);
	}
}
