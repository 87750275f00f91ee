// Stand-in for Excel's automation server, which cannot run here: only what CExportToExcel calls.
// The application is also its Workbooks and LanguageSettings, a workbook its Worksheets and its
// one sheet, and a range its own Font, EntireColumn and EntireRow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Excel
{
	[ProgId("Excel.Application")]
	public class Application
	{
		public bool DisplayAlerts { get; set; } = true;
		public bool UserControl { get; set; }
		public bool Visible { get; set; }
		public Application LanguageSettings { get { return this; } }
		public Application Workbooks { get { return this; } }

		[IndexerName("LanguageID")]
		public int this[int iKind]
		{
			// Ignores iKind and gives the installed UI culture's LCID, whereas Excel gives the ID
			// for the kind asked for.
			get { return CultureInfo.InstalledUICulture.LCID; }
		}

		public Workbook Add()
		{
			return new Workbook { m_application = this };
		}
	}

	public class Workbook : Worksheet
	{
		internal Application m_application;
		public Workbook Worksheets { get { return this; } }

		public Workbook this[int iIndex]
		{
			// Any index gives this workbook, whereas Excel throws for a sheet that does not exist.
			get { return this; }
		}

		/// <summary>
		/// Writes the sheet as an XML Spreadsheet 2003 file.
		/// </summary>
		public void SaveAs(string sFilename, params object[] args)
		{
			// Throws where Excel would ask before replacing the file. The args, such as the file
			// format, are ignored.
			if (m_application.DisplayAlerts && File.Exists(sFilename))
			{
				throw new IOException(sFilename + " exists and is not replaced.");
			}
			XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
			XElement table = new XElement(ss + "Table");
			for (int iRow = 0; iRow < m_cells.GetLength(0); iRow++)
			{
				XElement row = new XElement(ss + "Row");
				for (int iCol = 0; iCol < m_cells.GetLength(1); iCol++)
				{
					object value = m_cells[iRow, iCol];
					TypeCode code = Convert.GetTypeCode(value);
					row.Add(new XElement(ss + "Cell", m_boldRows.Contains(iRow + 1) ? new XAttribute(ss + "StyleID", "b")
						: code == TypeCode.DateTime ? new XAttribute(ss + "StyleID", "d") : null,
						new XElement(ss + "Data", new XAttribute(ss + "Type", code == TypeCode.DateTime ? "DateTime"
							: code > TypeCode.Char && code < TypeCode.DateTime ? "Number" : "String"),
							code == TypeCode.DateTime ? ((DateTime)value).ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture))));
				}
				table.Add(row);
			}
			new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss),
				new XElement(ss + "Styles", new XElement(ss + "Style", new XAttribute(ss + "ID", "b"),
					new XElement(ss + "Font", new XAttribute(ss + "Bold", 1))), new XElement(ss + "Style",
					new XAttribute(ss + "ID", "d"), new XElement(ss + "NumberFormat", new XAttribute(ss + "Format", "General Date")))),
				new XElement(ss + "Worksheet", new XAttribute(ss + "Name", Name), table)).Save(sFilename);
		}
	}

	// C# gives all indexers of a class one name, so each stands in a class of its own.
	public class SheetRows
	{
		internal HashSet<int> m_boldRows = new HashSet<int>();
		internal object[,] m_cells = new object[0, 0];

		[IndexerName("Rows")]
		public Range this[int iRow, object missing = null]
		{
			get { return new Range { m_sheet = this, m_iFirstRow = iRow, m_iLastRow = iRow, m_iColumns = 16384 }; }
		}
	}

	public class Worksheet : SheetRows
	{
		private string m_sName = "Sheet1";

		public string Name
		{
			get { return m_sName; }
			set
			{
				if (value.Length == 0 || value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0)
				{
					throw new ArgumentException("Excel refuses the sheet name " + value);
				}
				m_sName = value;
			}
		}

		[IndexerName("Range")]
		public Range this[string sRange, object missing = null]
		{
			get
			{
				int iCol = 0;
				int i = 3;
				for (; char.IsLetter(sRange[i]); i++)
				{
					iCol = iCol * 26 + sRange[i] - 'A' + 1;
				}
				return new Range { m_sheet = this, m_iFirstRow = 1, m_iLastRow = int.Parse(sRange.Substring(i)), m_iColumns = iCol };
			}
		}
	}

	public class Range
	{
		internal SheetRows m_sheet;
		internal int m_iFirstRow;
		internal int m_iLastRow;
		internal int m_iColumns;
		public Range Font { get { return this; } }
		public Range EntireColumn { get { return this; } }
		public Range EntireRow { get { return this; } }

		/// <summary>
		/// Empty here, whereas Excel resizes the rows or columns to fit their contents.
		/// </summary>
		public void AutoFit()
		{
		}

		public bool Bold
		{
			set
			{
				// Setting false changes nothing here, whereas Excel would clear the bold.
				for (int iRow = m_iFirstRow; value && iRow <= m_iLastRow; iRow++)
				{
					m_sheet.m_boldRows.Add(iRow);
				}
			}
		}

		/// <summary>
		/// Fills the cells that both this range (from A1) and the array cover; a string's leading
		/// apostrophe marks text and is not kept.
		/// </summary>
		[IndexerName("Value")]
		public object this[[Optional] object missing]
		{
			set
			{
				object[,] values = (object[,])value;
				// Replaces the sheet's whole grid, whereas Excel writes only the range's own
				// cells.
				m_sheet.m_cells = new object[Math.Min(m_iLastRow, values.GetLength(0)), Math.Min(m_iColumns, values.GetLength(1))];
				for (int iRow = 0; iRow < m_sheet.m_cells.GetLength(0); iRow++)
				{
					for (int iCol = 0; iCol < m_sheet.m_cells.GetLength(1); iCol++)
					{
						string sCell = values[iRow, iCol] as string;
						m_sheet.m_cells[iRow, iCol] = sCell != null && sCell.StartsWith("'") ? sCell.Substring(1) : values[iRow, iCol];
					}
				}
			}
		}
	}
}
