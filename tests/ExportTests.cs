/*
 * Exports arrays, a DataTable and SQLite query results, then reads back the saved XML spreadsheet
 * and compares its sheet name and cells. xUnit makes a new instance per test, so each test has its
 * own temporary file name with the database beside it, and Dispose removes both.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Concevis.Data.Common;
using EVSARA.Office;
using Xunit;

public class ExportTests : IDisposable
{
	static readonly XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
	readonly string m_sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");

	public void Dispose()
	{
		File.Delete(m_sFile);
		// File.Delete does not throw for a missing file, so tests that write no file still clean
		// up.
		File.Delete(m_sFile + ".db");
	}

	CDbObjectFactory StaffDb()
	{
		// Seeds one row, Ann with pay 1234.5. The connection is closed here because each command
		// from the factory gets a new one.
		CDbObjectFactory factory = new CDbObjectFactory("Mono.Data.Sqlite", "Data Source=" + m_sFile + ".db");
		DbCommand command = factory.CreateCommand("create table staff(name text, pay real); insert into staff values('Ann', 1234.5)");
		command.Connection.Open();
		command.ExecuteNonQuery();
		command.Connection.Close();
		return factory;
	}

	XElement Sheet()
	{
		return XDocument.Load(m_sFile).Descendants(ss + "Worksheet").Single();
	}

	// Each saved row as "Type:text|...", a bold cell marked with "*".
	string[] Rows()
	{
		return Sheet().Descendants(ss + "Row").Select(r => string.Join("|", r.Elements().Select(c =>
			((string)c.Attribute(ss + "StyleID") == "b" ? "*" : "") + c.Element(ss + "Data").Attribute(ss + "Type").Value + ":" + c.Value))).ToArray();
	}

	[Fact]
	public void ExportsArray()
	{
		CExportToExcel.ExportToExcel(new object[,] { { "Name", "Pay" }, { "Ann", 12.5 } }, "Staff", true, m_sFile, true);
		Assert.Equal("Staff", Sheet().Attribute(ss + "Name").Value);
		Assert.Equal(new[] { "*String:Name|*String:Pay", "String:Ann|Number:12.5" }, Rows());
	}

	[Fact]
	public void ExportsDataTableValuesAsTheirKind()
	{
		DataTable table = new DataTable();
		table.Columns.Add("Name");
		table.Columns.Add("Born", typeof(DateTime));
		table.Columns.Add("Pay", typeof(double));
		// The rows cover a value of each kind, DBNull and null. Both nulls are expected as empty
		// strings, and 1E-30 keeps its exponent form.
		table.Rows.Add("Ann", new DateTime(1980, 5, 1), 1E-30);
		table.Rows.Add("", DBNull.Value, DBNull.Value);
		table.Rows.Add("", null, 1E+30);
		CExportToExcel.ExportToExcel(table, "Staff", true, m_sFile, true);
		Assert.Equal(new[] { "*String:Name|*String:Born|*String:Pay", "String:Ann|DateTime:1980-05-01T00:00:00|Number:1E-30",
			"String:|String:|String:", "String:|String:|Number:1E+30" }, Rows());
	}

	[Theory]
	[InlineData("  Staff  ", "Staff")]
	[InlineData("0123456789012345678901234567890123", "0123456789012345678901234567890")]
	[InlineData("a/b", "Sheet1")]
	[InlineData("   ", "Sheet1")]
	public void NamesSheet(string sName, string sExpected)
	{
		// The cases expect trimming, a cut to 31 characters, and Sheet1 for a name with a slash or
		// one of only blanks.
		CExportToExcel.ExportToExcel(new object[,] { { 1 } }, sName, false, m_sFile, true);
		Assert.Equal(sExpected, Sheet().Attribute(ss + "Name").Value);
	}

	[Fact]
	public void WritesAllOf28ColumnsWithoutBoldWhenNoHeadings()
	{
		object[,] values = new object[2, 28];
		for (int i = 0; i < 56; i++)
		{
			// Values 0 to 55 fill two rows of 28, so row 2 ends in 55. Column 28 is AB, past the
			// single letters.
			values[i / 28, i % 28] = i;
		}
		CExportToExcel.ExportToExcel(values, "Wide", false, m_sFile, true);
		string[] rows = Rows();
		Assert.Equal(28, rows[1].Split('|').Length);
		Assert.EndsWith("|Number:55", rows[1]);
		Assert.DoesNotContain("*", string.Join("", rows));
	}

	[Fact]
	public void WritesNoFileForEmptyArray()
	{
		CExportToExcel.ExportToExcel(new object[0, 3], "Empty", true, m_sFile, true);
		Assert.False(File.Exists(m_sFile));
	}

	[Fact]
	public void ExportsQueryResultAndKeepsItAndCallersCultureWithoutOverwrite()
	{
		CDbObjectFactory factory = StaffDb();
		string[] expected = { "*String:name|*String:pay", "String:Ann|Number:1234.5" };
		// The second query selects only name and runs under Finnish culture, so finding both
		// columns afterwards shows the file was kept when overwriting is off.
		CExportToExcel.DoReportSelect(factory, "select * from staff", "Staff", true, m_sFile, false);
		Assert.Equal(expected, Rows());
		CultureInfo before = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
		CExportToExcel.DoReportSelect(factory, "select name from staff", "Staff", true, m_sFile, false);
		Assert.Equal("fi-FI", Thread.CurrentThread.CurrentCulture.Name);
		Thread.CurrentThread.CurrentCulture = before;
		Assert.Equal(expected, Rows());
	}

	[Fact]
	public void TracesBadQueryWithItsSqlAndWritesNoFile()
	{
		StringWriter trace = new StringWriter();
		TraceListener listener = new TextWriterTraceListener(trace);
		Trace.Listeners.Add(listener);
		// The misspelt keyword makes the query fail, and the trace must then hold the SQL.
		CExportToExcel.DoReportSelect(StaffDb(), "selec * from staff", "Staff", true, m_sFile, true);
		Trace.Listeners.Remove(listener);
		Assert.Contains("selec * from staff", trace.ToString());
		Assert.False(File.Exists(m_sFile));
	}
}
