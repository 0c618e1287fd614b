/*
 * Pairs one duration context with one instant context. The dates are used only while pairing;
 * ToDictionary exports just the ids, under the keys "duration" and "instant".
 */
using System.Collections.Generic;

namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase
{
    internal class DurationInstantGroup : ContextGroup
    {
        public string DurationId { get; set; }
        public string InstantId { get; set; }

        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public System.DateTime InstantDate { get; set; }

        public override Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>() { { "duration", DurationId }, { "instant", InstantId } };
        }
    }
}
