/*
 * Writes an exception's message, detail and stack trace, in that order, as one trace error.
 */
using System.Diagnostics;

namespace Concevis.Diagnostics
{
	public static class CTrace
	{
		public static void TraceException(string sStackTrace, string sMessage, string sDetail)
		{
			Trace.TraceError("{0}\n{1}\n{2}", sMessage, sDetail, sStackTrace);
		}
	}
}
