/*
 * Context for a single point in time, written as xbrli:instant holding the date part of Instant.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Linkbase;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Instances
{
	public sealed class InstantContext : Context
	{
		internal InstantContext(Dictionary<string, XNamespace> namespaces) : base(namespaces)
		{
		}

		public DateTime Instant { get; set; }

		/// <summary>
		/// Adds to the base check that the other context is also an InstantContext with the same
		/// Instant; a context of any other type is unequal.
		/// </summary>
		internal override bool ContextEquals(Context obj)
		{
			if (this == obj) return true;
			var result = base.ContextEquals(obj);

			if (result)
			{
				var context = obj as InstantContext;
				if (context != null)
				{
                    // DateTime equality compares ticks, so two instants on the same day with
                    // different times are unequal, although both serialize to the same date text.
                    result = Instant == context.Instant;
                }
                else
                {
                    result = false;
                }
            }

			return result;
		}

		protected override void AddPeriod(XElement result)
		{
			if (result == null) throw new ArgumentException("result");

			base.AddPeriod(result);

			var period = new XElement(Namespaces.Xbrli + "period");
			result.Add(period);

			period.Add(new XElement(Namespaces.Xbrli + "instant", DateToString(Instant)));
		}
	}
}
