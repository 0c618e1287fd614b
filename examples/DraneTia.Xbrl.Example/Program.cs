// Example: load a taxonomy through Xbrl_Mappings.xml, build an instance document,
// validate it and save it as XBRL and as PDF.
// Usage: DraneTia.Xbrl.Example <Xbrl_Mappings.xml> <taxonomy URL> <concept namespace>
using System.Xml.Linq;
using DraneTia.Xbrl.Data;

var (mappingsFile, taxonomyUrl, conceptNamespace) = (args[0], args[1], args[2]);

// The mappings name their folders relative to the mappings file; the library reads absolute folders.
var mappings = XDocument.Load(mappingsFile);
foreach (var to in mappings.Descendants("to"))
{
    to.Value = Path.GetFullPath(to.Value, Path.GetDirectoryName(Path.GetFullPath(mappingsFile)));
}

var absoluteMappings = Path.Combine(Path.GetTempPath(), "Xbrl_Mappings.example.xml");
mappings.Save(absoluteMappings);

var factory = new TaxonomyFactory();
factory.LoadFolderMappings(absoluteMappings);
var taxonomy = factory.Load(taxonomyUrl);

var document = taxonomy.GenerateInstanceDocument();
var balanceDate = document.CreateInstantContext("http://www.kvk.nl/kvk-id", "12345678", new DateTime(2024, 12, 31));
var euro = document.CreateSingleUnit("http://www.xbrl.org/2003/iso4217", "EUR");
document.AddUnitValue(conceptNamespace, "Assets", balanceDate, euro, 1000m);
document.AddUnitValue(conceptNamespace, "Liabilities", balanceDate, euro, 400m);
document.AddUnitValue(conceptNamespace, "NetAssets", balanceDate, euro, 700m);

foreach (var message in document.Validate())
{
    Console.WriteLine(message);
}

var xbrl = Path.Combine(Path.GetTempPath(), "example.xbrl");
var pdf = Path.ChangeExtension(xbrl, "pdf");
document.Save(xbrl);
document.SaveAsPdf(pdf, true);
Console.WriteLine($"Saved {xbrl} and {pdf}");
