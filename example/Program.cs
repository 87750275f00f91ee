using System.Diagnostics;
using Concevis.Data.Common;
using EVSARA.Office;

// Example.exe <provider> <connection string> <query> <sheet name> <file>
public static class Program
{
	public static void Main(string[] args)
	{
		Trace.Listeners.Add(new ConsoleTraceListener());
		CExportToExcel.DoReportSelect(new CDbObjectFactory(args[0], args[1]), args[2], args[3], true, args[4], false);
	}
}
