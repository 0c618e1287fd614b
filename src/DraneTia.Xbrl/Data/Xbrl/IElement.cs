/*
 * Read-only view of a taxonomy concept: its names, data and balance types, period type, occurrence
 * limits, schema location and child elements. It also has methods for labels, references and
 * classification. The interface is exposed to COM. The two members that take a language are hidden
 * from COM, while the rest stay visible.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Xbrl;

[ComVisible(true)]
public interface IElement
{
	string Id { get; }

	string Name { get; }

	string Description { get; }

	XName XName { get; }

	XmlQualifiedName QName { get; }

	string Type { get; }

	string NamespacePrefix { get; }

	string NamespaceName { get; }

	string DataType { get; }

	string DataTypeName { get; }

	string BalanceType { get; }

	decimal Weight { get; }

	string PeriodType { get; }

	string TypedDomainRef { get; }

	bool Nillable { get; }

	decimal MinOccurs { get; }

	decimal MaxOccurs { get; }

	Uri SchemaHref { get; }

	Uri Href { get; }

	ElementSchemaSettings SchemaSetting { get; }

	IElement[] Children { get; }

	/// <summary>
	/// This member and GetDescriptionByRole are hidden from COM clients.
	/// </summary>
	[ComVisible(false)]
	string GetDescription(string language);

	[ComVisible(false)]
	string GetDescriptionByRole(string language, string role);

	object GetProperty(string name);

	ReferenceDetails[] GetReferences();

	bool IsTuple();

	bool IsAbstract();

	bool IsEnumeration();
}
