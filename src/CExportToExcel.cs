/*
 * Exports tabular data to a new Excel workbook through late-bound COM calls, saves it and leaves
 * Excel open and visible to the user. A SQL query result is loaded into a DataTable, which becomes
 * a two-dimensional object array with typed dates and numbers and apostrophe-prefixed text. That
 * array is written to the first worksheet in one range assignment. The thread culture follows
 * Excel's language while the COM calls run.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using Concevis.Diagnostics;
using Concevis.Office;
using Concevis.Data.Common;

namespace EVSARA.Office
{
	public static class CExportToExcel
	{
		public static void ExportToExcel(object[,] objectArray, string sSheetname, bool bHeadings,
			string sFilename, bool bOverwrite)
		{
			int iMaxrow = objectArray.GetLength(0);
			int iMaxcol = objectArray.GetLength(1);

			// If either dimension is zero, Excel is never started and nothing is saved.
			if (iMaxrow * iMaxcol > 0)
			{
				ComObject ExcelApp = new ComObject("Excel.Application");
				if (bOverwrite)
				{
					ExcelApp.SetProperty("DisplayAlerts", false);
				}

				CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
				ComObject languageSettings = ExcelApp.GetObjectReturningProperty("LanguageSettings");
				// The thread culture is taken from the locale ID Excel reports, so values crossing
				// COM are formatted the way that Excel instance expects.
				CultureInfo ci = new CultureInfo((int)languageSettings.GetProperty("LanguageID", 2));
				Thread.CurrentThread.CurrentCulture = ci;
				try
				{
					ComObject Workbooks = ExcelApp.GetObjectReturningProperty("Workbooks");

					ComObject Workbook = Workbooks.InvokeObjectReturningFunction("Add");
					ComObject Worksheets = Workbook.GetObjectReturningProperty("Worksheets");
					ComObject Worksheet = Worksheets.GetObjectReturningProperty("Item", 1);

					sSheetname = sSheetname.Trim();
					// Excel rejects sheet names longer than 31 characters, so the name is cut to
					// fit.
					if (sSheetname.Length > 31)
					{
						sSheetname = sSheetname.Substring(0, 31);
					}
					// A name Excel still refuses is ignored, and the sheet keeps its default name.
					try
					{
						if (sSheetname.Trim().Length > 0)
						{
							Worksheet.SetProperty("Name", sSheetname);
						}
					}
					catch
					{
					}
					string sLastColumn = string.Empty;
					string sLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
					// Builds a letter column name of at most two letters, e.g. 28 columns gives
					// (27/26)-1=0 → "A" and 27%26=1 → "B", so "AB".
					if (iMaxcol > sLetters.Length)
					{
						sLastColumn = sLetters.Substring((iMaxcol - 1) / sLetters.Length - 1, 1);
					}
					sLastColumn += sLetters.Substring((iMaxcol - 1) % sLetters.Length, 1);
					string Range1 = string.Format("A1:{0}{1}", sLastColumn, iMaxrow);

					ComObject rngCells = Worksheet.GetObjectReturningProperty("Range", Range1, Type.Missing);

					// The range is sized exactly to the array, so all cells are written in a
					// single Value assignment instead of cell by cell.
					rngCells.SetProperty("Value", Type.Missing, objectArray);

					if (bHeadings)
					{
						// The first worksheet row holds the captions only when the array was built
						// with headings.
						ComObject rngRows = Worksheet.GetObjectReturningProperty("Rows", 1, Type.Missing);
						ComObject objFont = rngRows.GetObjectReturningProperty("Font");
						objFont.SetProperty("Bold", true);
						objFont.Dispose();
						rngRows.Dispose();
					}

					Range1 = string.Format("A1:{0}{1}", sLastColumn, iMaxrow);

					ComObject rngCols1 = Worksheet.GetObjectReturningProperty("Range", Range1, Type.Missing).GetObjectReturningProperty("EntireColumn");
					rngCols1.InvokeFunction("AutoFit");
					rngCols1.Dispose();

					Range1 = string.Format("A1:{0}{1}", sLastColumn, iMaxrow);

					ComObject rngRows1 = Worksheet.GetObjectReturningProperty("Range", Range1, Type.Missing).GetObjectReturningProperty("EntireRow");
					rngRows1.InvokeFunction("AutoFit");
					rngRows1.Dispose();

					// The workbook is saved before Excel is handed to the user.
					SaveExcelFileAs(Workbook, sFilename, bOverwrite);
					ExcelApp.SetProperty("UserControl", true);
					ExcelApp.SetProperty("Visible", true);

					Worksheets.Dispose();
					Workbook.Dispose();
					Workbooks.Dispose();
					ExcelApp.Dispose();
				}
				finally
				{
					// Restores the caller's culture, also when Excel fails.
					Thread.CurrentThread.CurrentCulture = currentCulture;
				}
			}
		}

		/// <summary>
		/// Adds one extra array row for column captions when headings are wanted, then fills one
		/// array row per data row.
		/// </summary>
		public static void ExportToExcel(DataTable dataTable, string sSheetname, bool bHeadings,
			string sFilename, bool bOverwrite)
		{
			int iMaxrow = dataTable.Rows.Count;
			int iMaxcol = dataTable.Columns.Count;

			int iRow = 0;
			object[,] objectArray = new object[bHeadings ? iMaxrow + 1 : iMaxrow, iMaxcol];
			if (bHeadings)
			{
				for (int iCol = 0; iCol < iMaxcol; iCol++)
				{
					// The leading apostrophe makes Excel keep a caption as text even if it looks
					// like a number or date.
					objectArray[iRow, iCol] = "'" + dataTable.Columns[iCol].Caption;
				}
				iRow++;
			}
			for (int row = 0; row < iMaxrow; row++)
			{
				DataRow dataRow = dataTable.Rows[row];
				for (int col = 0; col < iMaxcol; col++)
				{
					DataColumn dc = dataTable.Columns[col];
					Type columnType = dc.DataType;

					if (columnType != null)
					{
						if (columnType == typeof(DateTime))
						{
							// A DBNull value gives an empty string here, so it skips this branch
							// and ends up as a text cell holding only the apostrophe.
							if (dataRow[dc].ToString() != string.Empty)
							{
								DateTime tempDateTime;
								// A value that fails to parse leaves DateTime.MinValue in the
								// cell.
								DateTime.TryParse(dataRow[dc].ToString(), out tempDateTime);
								objectArray[iRow, col] = tempDateTime;
								continue;
							}
						}
						else if (columnType == typeof(int) || columnType == typeof(long) ||
							columnType == typeof(short) || columnType == typeof(double) ||
							columnType == typeof(float) || columnType == typeof(decimal))
						{
							if (dataRow[dc].ToString() != string.Empty)
							{
								double tempDouble;
								// All numeric column types go through double, as Excel keeps them; a
								// value that fails to parse becomes 0.
								double.TryParse(dataRow[dc].ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out tempDouble);
								objectArray[iRow, col] = tempDouble;
								continue;
							}
						}
					}
					// Text and every other column type are written with an apostrophe so Excel
					// stores them unconverted.
					objectArray[iRow, col] = "'" + dataRow[dc].ToString();
				}
				iRow++;
			}

			ExportToExcel(objectArray, sSheetname, bHeadings, sFilename, bOverwrite);
		}

		/// <summary>
		/// Runs the query, loads every result row into a DataTable and exports it. Any exception is
		/// traced and swallowed, so callers get no error signal, and the finally block closes the
		/// connection on every path.
		/// </summary>
		public static void DoReportSelect(CDbObjectFactory dbObjectFactory, string sSqlQuery,
			string sSheetname, bool bHeadings, string sFileName, bool bOverwrite)
		{
			DbCommand command = null;
			try
			{
				command = dbObjectFactory.CreateCommand(sSqlQuery);
				command.Connection.Open();
				DbDataReader reader = command.ExecuteReader();
				if (reader != null)
				{
					DataTable dataTable = new DataTable();
					dataTable.Load(reader);
					ExportToExcel(dataTable, sSheetname, bHeadings, sFileName, bOverwrite);
				}
				command.Connection.Close();
			}
			catch (DbException eDbException)
			{
				CTrace.TraceException(eDbException.StackTrace, eDbException.Message, command.CommandText);
			}
			catch (Exception e)
			{
				CTrace.TraceException(e.StackTrace, e.Message, string.Empty);
			}
			finally
			{
				if (command != null && command.Connection != null)
					command.Connection.Close();
			}
		}

		public static void SaveExcelFileAs(ComObject workbook, string sFileName, bool bOverwrite)
		{
			// SaveAs is called with ten positional arguments: the file name first, and
			// Type.Missing elsewhere so Excel applies its defaults.
			object[] args = new object[10];
			args[0] = sFileName;
			for (int i = 1; i < 10; args[i] = Type.Missing, i++);
			if (bOverwrite)
			{
				// With overwrite, positions 6 and 7 are AccessMode xlNoChange (the workbook is not
				// shared) and ConflictResolution xlLocalSessionChanges.
				args[6] = 1;
				args[7] = 2;
			}
			workbook.InvokeFunction("SaveAs", args);
		}
	}
}
