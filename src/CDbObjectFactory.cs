/*
 * Builds ADO.NET commands for one provider and connection string. Each command gets its own new,
 * unopened connection, which the caller must open and close.
 */
using System.Data.Common;

namespace Concevis.Data.Common
{
	public class CDbObjectFactory
	{
		private DbProviderFactory m_factory;
		private string m_sConnectionString;

		public CDbObjectFactory(string sProviderName, string sConnectionString)
		{
			// GetFactory throws when no provider is registered under this name.
			m_factory = DbProviderFactories.GetFactory(sProviderName);
			m_sConnectionString = sConnectionString;
		}

		public DbCommand CreateCommand(string sSql)
		{
			DbCommand command = m_factory.CreateCommand();
			command.CommandText = sSql;
			command.Connection = m_factory.CreateConnection();
			command.Connection.ConnectionString = m_sConnectionString;
			return command;
		}
	}
}
