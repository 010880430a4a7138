using System.Collections.Generic;

namespace QuavarelEditor
{
	/// <summary>Data that can be set from one row of a design spreadsheet (column name to cell text).</summary>
	public interface IInitializeFromSheetData
	{
		/// <summary>
		/// Every value arrives as text; the implementer parses each column it needs.
		/// </summary>
		void InitFromSheet(Dictionary<string, string> sheetData);
	}
}
