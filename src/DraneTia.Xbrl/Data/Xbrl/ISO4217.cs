/*
 * Holds ten currency codes in a read-only list, built once by the static constructor.
 */
namespace DraneTia.Xbrl.Data.Xbrl;

internal class ISO4217
{
    static ISO4217()
    {
        Codes = new[] { "AUD", "CHF", "DEM", "DKK", "EUR", "GBP", "NOK", "RUB", "SEK", "USD" }.ToList().AsReadOnly();
    }

    public static System.Collections.ObjectModel.ReadOnlyCollection<string> Codes { get; private set; }
}
