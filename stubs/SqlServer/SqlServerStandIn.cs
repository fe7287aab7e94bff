// Stand-in for Microsoft SQL Server, which can't be had here: an ADO.NET provider, registered
// through DbProviderFactories, that takes the program's T-SQL as written, rewrites it into
// MariaDB's dialect (TSqlRewriter) and runs it through MySqlConnector against MariaDB.
// Columns made by cast(x as bit) come back as System.Boolean, as they do from SQL Server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace SqlServerStandIn
{
	public sealed class StandInFactory : DbProviderFactory
	{
		public static readonly StandInFactory Instance = new StandInFactory();

		public override DbConnection CreateConnection()
		{
			return new StandInConnection();
		}
		public override DbCommand CreateCommand()
		{
			return new StandInCommand();
		}
		public override DbDataAdapter CreateDataAdapter()
		{
			return new StandInDataAdapter();
		}
		/// <summary>
		/// Gives a MySqlParameter, where SqlClientFactory gives a SqlParameter, so SqlDbType and
		/// the other SqlParameter-only members are not there.
		/// </summary>
		public override DbParameter CreateParameter()
		{
			return new MySqlParameter();
		}
	}

	/// <summary>
	/// Adds nothing to DbDataAdapter, so it has none of SqlDataAdapter's SqlCommand-typed command
	/// properties or its RowUpdating and RowUpdated events.
	/// </summary>
	public sealed class StandInDataAdapter : DbDataAdapter
	{
	}

	public sealed class StandInConnection : DbConnection
	{
		internal readonly MySqlConnection Inner = new MySqlConnection();
		private static readonly Dictionary<string, IList<string>> Procedures = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);

		// Parameters are sent for the sql_mode that Open sets: backslashes are plain text.
		public override string ConnectionString
		{
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = new MySqlConnectionStringBuilder(value) { NoBackslashEscapes = true }.ConnectionString; }
		}
		public override string Database
		{
			get { return Inner.Database; }
		}
		public override string DataSource
		{
			get { return Inner.DataSource; }
		}
		public override string ServerVersion
		{
			get { return Inner.ServerVersion; }
		}
		public override ConnectionState State
		{
			get { return Inner.State; }
		}
		public override void ChangeDatabase(string databaseName)
		{
			Inner.ChangeDatabase(databaseName);
		}
		public override void Open()
		{
			Inner.Open();
			using (var c = new MySqlCommand("set sql_mode='MSSQL,NO_BACKSLASH_ESCAPES'", Inner))
				c.ExecuteNonQuery();
		}
		public override void Close()
		{
			Inner.Close();
		}
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
		}
		protected override DbCommand CreateDbCommand()
		{
			return new StandInCommand { Connection = this };
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}

		// A procedure's parameter names in declared order, from MariaDB's information_schema.
		internal IList<string> ProcedureParameters(string name, MySqlTransaction transaction)
		{
			lock (Procedures)
			{
				IList<string> names;
				if (Procedures.TryGetValue(name, out names))
					return names;
				names = new List<string>();
				using (var c = new MySqlCommand("select parameter_name from information_schema.parameters where specific_schema=database() and specific_name=@name and routine_type='PROCEDURE' order by ordinal_position", Inner, transaction))
				{
					c.Parameters.AddWithValue("@name", name);
					using (var r = c.ExecuteReader())
						while (r.Read())
							names.Add(r.GetString(0));
				}
				Procedures[name] = names;
				return names;
			}
		}
	}

	public sealed class StandInTransaction : DbTransaction
	{
		private readonly StandInConnection connection;
		internal readonly MySqlTransaction Inner;

		internal StandInTransaction(StandInConnection connection, MySqlTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}
		protected override DbConnection DbConnection
		{
			get { return connection; }
		}
		public override IsolationLevel IsolationLevel
		{
			get { return Inner.IsolationLevel; }
		}
		public override void Commit()
		{
			Inner.Commit();
		}
		public override void Rollback()
		{
			Inner.Rollback();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class StandInCommand : DbCommand
	{
		private readonly MySqlCommand inner = new MySqlCommand();
		private StandInConnection connection;
		private StandInTransaction transaction;

		public override string CommandText { get; set; }
		public override int CommandTimeout
		{
			get { return inner.CommandTimeout; }
			set { inner.CommandTimeout = value; }
		}
		/// <summary>
		/// Always Text, and the setter drops the value, unlike SqlCommand, where
		/// CommandType.StoredProcedure makes CommandText a procedure name; here a bare procedure
		/// name or an exec in the text is turned into a call by TSqlRewriter instead.
		/// </summary>
		public override CommandType CommandType
		{
			get { return CommandType.Text; }
			set { }
		}
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (StandInConnection)value; }
		}
		protected override DbParameterCollection DbParameterCollection
		{
			get { return inner.Parameters; }
		}
		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (StandInTransaction)value; }
		}
		public override void Cancel()
		{
			inner.Cancel();
		}
		/// <summary>
		/// Does nothing, unlike SqlCommand.Prepare, which makes a prepared version of the command
		/// on the server.
		/// </summary>
		public override void Prepare()
		{
		}
		protected override DbParameter CreateDbParameter()
		{
			return new MySqlParameter();
		}

		private HashSet<string> Translate()
		{
			var boolColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			MySqlTransaction tx = transaction == null ? null : transaction.Inner;
			inner.Connection = connection.Inner;
			inner.Transaction = tx;
			inner.CommandText = TSqlRewriter.Rewrite(CommandText, name => connection.ProcedureParameters(name, tx), boolColumns);
			return boolColumns;
		}
		public override int ExecuteNonQuery()
		{
			Translate();
			return inner.ExecuteNonQuery();
		}
		public override object ExecuteScalar()
		{
			using (DbDataReader r = ExecuteDbDataReader(CommandBehavior.Default))
			{
				do
				{
					if (r.FieldCount > 0)
						return r.Read() ? r.GetValue(0) : null;
				} while (r.NextResult());
				return null;
			}
		}
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			HashSet<string> boolColumns = Translate();
			return new BitReader(inner.ExecuteReader(behavior), boolColumns);
		}
	}

	// Hands on MariaDB's rows, turning the columns that cast(x as bit) made into Booleans.
	internal sealed class BitReader : DbDataReader
	{
		private readonly MySqlDataReader inner;
		private readonly HashSet<string> boolColumns;

		internal BitReader(MySqlDataReader inner, HashSet<string> boolColumns)
		{
			this.inner = inner;
			this.boolColumns = boolColumns;
		}
		private bool IsBit(int i)
		{
			return boolColumns.Count > 0 && boolColumns.Contains(inner.GetName(i));
		}
		public override object GetValue(int i)
		{
			object v = inner.GetValue(i);
			return IsBit(i) && !(v is DBNull) ? (object)(Convert.ToInt64(v) != 0) : v;
		}
		public override int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}
		public override Type GetFieldType(int i)
		{
			return IsBit(i) ? typeof(bool) : inner.GetFieldType(i);
		}
		public override DataTable GetSchemaTable()
		{
			DataTable schema = inner.GetSchemaTable();
			if (schema != null)
				foreach (DataRow row in schema.Rows)
					if (boolColumns.Contains(Convert.ToString(row["ColumnName"])))
						row["DataType"] = typeof(bool);
			return schema;
		}
		public override bool GetBoolean(int i)
		{
			return IsBit(i) ? (bool)GetValue(i) : inner.GetBoolean(i);
		}
		public override object this[int i] { get { return GetValue(i); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }
		public override byte GetByte(int i) { return inner.GetByte(i); }
		public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(i, offset, buffer, bufferOffset, length); }
		public override char GetChar(int i) { return inner.GetChar(i); }
		public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(i, offset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int i) { return IsBit(i) ? "BIT" : inner.GetDataTypeName(i); }
		public override DateTime GetDateTime(int i) { return inner.GetDateTime(i); }
		public override decimal GetDecimal(int i) { return inner.GetDecimal(i); }
		public override double GetDouble(int i) { return inner.GetDouble(i); }
		public override float GetFloat(int i) { return inner.GetFloat(i); }
		public override Guid GetGuid(int i) { return inner.GetGuid(i); }
		public override short GetInt16(int i) { return inner.GetInt16(i); }
		public override int GetInt32(int i) { return inner.GetInt32(i); }
		public override long GetInt64(int i) { return inner.GetInt64(i); }
		public override string GetName(int i) { return inner.GetName(i); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override string GetString(int i) { return inner.GetString(i); }
		public override bool IsDBNull(int i) { return inner.IsDBNull(i); }
		public override bool NextResult() { return inner.NextResult(); }
		public override bool Read() { return inner.Read(); }
		public override void Close() { inner.Close(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
