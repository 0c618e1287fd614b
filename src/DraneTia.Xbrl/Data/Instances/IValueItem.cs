/*
 * A fact that has an id, can be marked nil and can have footnotes.
 */
using DraneTia.Xbrl.Data.Linkbase;

namespace DraneTia.Xbrl.Data.Instances;

public interface IValueItem
{
	string Id { get; set; }

	bool IsNill { get; set; }

	void AddFootnote(Footnote footnote);
}
