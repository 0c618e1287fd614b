/*
 * Context whose period is the open-ended xbrli:forever element; equality falls back to the base
 * comparison of the identifier and fragments, since no override is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using DraneTia.Xbrl.Data.Xml;

namespace DraneTia.Xbrl.Data.Instances
{
	[ComVisible(true)]
	public sealed class ForeverContext : Context
	{
		internal ForeverContext(Dictionary<string, XNamespace> namespaces) : base(namespaces)
		{
		}

		protected override void AddPeriod(XElement result)
		{
			if (result == null) throw new ArgumentException("result");

			base.AddPeriod(result);
		   
			var period = new XElement(Namespaces.Xbrli + "period");
			result.Add(period);

			period.Add(new XElement(Namespaces.Xbrli + "forever"));
		}
	}
}
