/*
 * Runs one dimension conformance case by joining the folder and file name and loading that path as
 * a taxonomy through TaxonomyFactory. Execute passes only when Errors is still empty afterwards.
 * An exception from loading is caught, its message is added to Errors and logged, and false is
 * returned.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DraneTia.Xbrl.Data;
using DraneTia.Xbrl.Data.Xbrl;
using DraneTia.Shared.Logging;

#endregion

namespace DraneTia.Xbrl.ConformanceSuite;

public class DimensionTestCase
{
    private string _folder;
    private string _fileName;

    public DimensionTestCase(string fileName, string folder)
    {
        _fileName = fileName;
        _folder = folder;
        Errors = new List<string>();
    }

    public IList<string> Errors { get; private set; }

    public Taxonomy Taxonomy { get; private set; }

    public bool Execute()
    {
        var result = false;
        try
        {
            LoadTaxonomy();
            result = Errors.Count == 0;
        }
        catch (Exception ex)
        {
            Errors.Add(ex.Message);
            MessageLogger.LogError(ex, $"{MethodInfo.GetCurrentMethod().DeclaringType} - =====> {_fileName} {ex.Message}");
        }

        return result;
    }

    private Taxonomy LoadTaxonomy()
    {
        var discoverFile = Path.Combine(_folder, _fileName);

        var factory = new TaxonomyFactory();
        var result = factory.Load(discoverFile);
        // The loaded taxonomy stays readable through Taxonomy after Execute, which itself only
        // looks at Errors.
        Taxonomy = result;

        return result;
    }
}
