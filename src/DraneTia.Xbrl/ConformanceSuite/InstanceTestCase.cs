/*
 * Runs one instance conformance case by loading the folder-and-file path as an InstanceDocument,
 * kept in the InstanceDocument property, and copying each message from its Validate call into
 * Errors. Execute returns true only when Errors is empty afterwards. Any exception is caught, its
 * message is recorded in Errors and logged, and false is returned.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Instances;
using DraneTia.Shared.Logging;

#endregion

namespace DraneTia.Xbrl.ConformanceSuite;

public class InstanceTestCase
{
    private string _folder;
    private string _fileName;

    public InstanceTestCase(string fileName, string folder)
    {
        _fileName = fileName;
        _folder = folder;
        Errors = new List<string>();
    }

    public IList<string> Errors { get; private set; }

    public InstanceDocument InstanceDocument { get; private set; }

    public bool Execute()
    {
        var result = false;
        try
        {
            InstanceDocument instanceDocument = LoadInstanceDocument();
            // A null document skips validation, so with no earlier errors the case still counts as
            // passed.
            if (instanceDocument != null)
            {
                foreach (var error in instanceDocument.Validate())
                {
                    Errors.Add(error);
                }
            }

            result = Errors.Count == 0;
        }
        catch (Exception ex)
        {
            Errors.Add(ex.Message);
            MessageLogger.LogError(ex, $"{MethodInfo.GetCurrentMethod().DeclaringType} - =====> {_fileName} {ex.Message}");
        }

        return result;
    }

    private InstanceDocument LoadInstanceDocument()
    {
        var discoverFile = Path.Combine(_folder, _fileName);

        var factory = new InstanceDocumentFactory();
        var result = factory.Load(discoverFile);
        InstanceDocument = result;

        return result;
    }
}
