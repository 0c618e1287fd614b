/*
 * Runs one linkbase conformance case. The constructor rejects a folder or file name that is null,
 * empty or holds invalid path characters. Execute loads the combined path as XML and calls
 * Validate on each Loc that Loc.Load finds in it.
 */
#region

using System;
using System.IO;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;

#endregion

namespace DraneTia.Xbrl.ConformanceSuite;

public class LinkbaseTestCase
{
    private string _folder;
    private string _fileName;

    public LinkbaseTestCase(string fileName, string folder)
    {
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
        XDocument xdoc = XDocument.Load(Path.Combine(_folder, _fileName));
        foreach (Loc loc in Loc.Load(xdoc))
        {
            loc.Validate();
        }

        // True whenever nothing throws; load or validation failures reach the caller as
        // exceptions, not as a false return.
        return true;
    }
}
