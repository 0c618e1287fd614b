/*
 * Links a duration context to the instant before its start and the instant at its end. The dates
 * are used only for matching; ids that find no match stay null.
 */
using System.Collections.Generic;

namespace DraneTia.Xbrl.Data.Validation.ValidationLinkbase
{
    internal class MovementGroup : ContextGroup
    {
        public string PreviousId { get; set; }
        public string MovementId { get; set; }
        public string CurrentId { get; set; }

        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }

        public override Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>() { { "previous", PreviousId }, { "movement", MovementId }, { "current", CurrentId } };
        }
    }
}
