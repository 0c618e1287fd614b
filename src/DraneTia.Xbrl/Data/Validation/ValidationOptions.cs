/*
 * Flags that choose which validation stages run.
 */
using System;

namespace DraneTia.Xbrl.Data.Validation;

[Flags]
public enum ValidationOptions
{
	None = 0,
	Schema = 1,
	Xbrl = 2,
	Fris = 4,
	Calculations = 8,
	ValidationLinkbase = 0x10,
	FormulaLinkbase = 0x20,
	/// <summary>
	/// 0x3F equals 1 + 2 + 4 + 8 + 16 + 32, the combination of all six stage flags.
	/// </summary>
	Full = 0x3F
}
