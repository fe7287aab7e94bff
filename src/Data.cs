/*
 * Gives every caller a fresh connection built from the "ZhiBan" connection string and its provider
 * factory. It binds positional values as parameters and returns results as a DataSet, a DataTable
 * or the text of one cell. Several statements can run in one transaction, and lenient conversions
 * turn database values into strings and numbers. No connection or command outlives a single public
 * call.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace BXD
{
	/// <summary>
	/// Data 数据访问类：经 App.config 中名为 ZhiBan 的连接（DbProviderFactories 提供者）读写数据库。
	/// </summary>
	public class Data
	{
		// 在第一次使用时读取：Mono 在调用 Web Service 之后会换掉配置的读取方式
		private static readonly ConnectionStringSettings Setting = ConfigurationManager.ConnectionStrings["ZhiBan"];
		/// <summary>
		/// Both fields are set when the class is first used. If App.config has no "ZhiBan" entry,
		/// Setting is null, and that first use fails with a TypeInitializationException.
		/// </summary>
		private static readonly DbProviderFactory Factory = DbProviderFactories.GetFactory(Setting.ProviderName);

		/// <summary>
		/// The caller owns the opened connection. Every public method here disposes it with using,
		/// so no connection is kept between calls.
		/// </summary>
		private static DbConnection Open()
		{
			DbConnection conn = Factory.CreateConnection();
			conn.ConnectionString = Setting.ConnectionString;
			conn.Open();
			return conn;
		}

		// 参数值依次绑定为 @p0、@p1 …
		private static DbCommand Command(DbConnection conn, DbTransaction tran, string sql, object[] values)
		{
			DbCommand cmd = conn.CreateCommand();
			cmd.Transaction = tran;
			cmd.CommandText = sql;
			// A null values array binds no parameters. In Execute the same array is bound to every
			// statement, so @p0 means the same value in each one.
			for (int i = 0; values != null && i < values.Length; i++)
			{
				DbParameter p = cmd.CreateParameter();
				p.ParameterName = "@p" + i;
				// A null element becomes DBNull, so it reaches SQL as NULL and is not dropped.
				p.Value = values[i] ?? DBNull.Value;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		/// <summary>
		/// 公司名称（部门编号 001）
		/// </summary>
		public static string CompanyName
		{
			// Runs a query on every read and gives "" when department 001 is missing.
			get { return GetOneResult("select cDeptName from sb_Department where cDeptCode=@p0", "001"); }
		}

		public static DataSet GetDataSet(string sql, params object[] values)
		{
			using (DbConnection conn = Open())
			{
				// The adapter fills the DataSet while the connection is open, and the DataSet
				// stays usable after the connection is disposed. SQL that returns several result
				// sets gives several tables.
				DbDataAdapter adapter = Factory.CreateDataAdapter();
				adapter.SelectCommand = Command(conn, null, sql, values);
				DataSet ds = new DataSet();
				adapter.Fill(ds);
				return ds;
			}
		}

		public static DataTable GetDataTable(string sql, params object[] values)
		{
			DataSet ds = GetDataSet(sql, values);
			// A statement that returns no rowset, such as an UPDATE, leaves the DataSet without
			// tables, so an empty table is returned instead of failing on Tables[0].
			return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
		}

		/// <summary>
		/// 第一行第一列的文本；无记录或为 NULL 时为空串
		/// </summary>
		public static string GetOneResult(string sql, params object[] values)
		{
			// ExecuteScalar gives null when there is no row and DBNull for a NULL cell.
			// ParseToString maps both to "".
			using (DbConnection conn = Open())
				return ParseToString(Command(conn, null, sql, values).ExecuteScalar());
		}

		public static bool ExecuteNoneQuery(string sql, params object[] values)
		{
			// The single statement goes through the list path so that it also runs inside a
			// transaction and a DbException becomes false.
			ArrayList one = new ArrayList();
			one.Add(sql);
			return ExecuteNoneQueryMulti(one, values);
		}

		/// <summary>
		/// 在一个事务中执行全部语句；任一失败则全部回滚并返回 false
		/// </summary>
		public static bool ExecuteNoneQueryMulti(ArrayList sqls, params object[] values)
		{
			// Only DbException is caught. Other exceptions still reach the caller after the
			// rollback in Execute, for example an InvalidCastException when the list holds a
			// non-string.
			try
			{
				Execute(sqls, values);
				return true;
			}
			catch (DbException)
			{
				return false;
			}
		}

		/// <summary>
		/// 在一个事务中执行全部语句，返回最后一条语句结果的第一格
		/// </summary>
		public static string ExecuteMultiResult(ArrayList sqls, params object[] values)
		{
			// Unlike ExecuteNoneQueryMulti, any failure reaches the caller after the rollback.
			return Execute(sqls, values);
		}

		private static string Execute(ArrayList sqls, object[] values)
		{
			using (DbConnection conn = Open())
			using (DbTransaction tran = conn.BeginTransaction())
			{
				object last = null;
				try
				{
					// Every statement runs through ExecuteScalar, and each result overwrites the
					// last, so only the final statement's first cell is kept. An empty list
					// commits nothing and returns "".
					foreach (string sql in sqls)
						last = Command(conn, tran, sql, values).ExecuteScalar();
					tran.Commit();
				}
				catch
				{
					// Rolls back before rethrowing. The bare throw keeps the original exception
					// and its stack trace.
					tran.Rollback();
					throw;
				}
				return ParseToString(last);
			}
		}

		public static string ParseToString(object value)
		{
			return value == null || value is DBNull ? "" : value.ToString();
		}

		public static decimal ParseToDecimal(object value)
		{
			decimal result;
			// Trims, then parses with the current thread culture, which Program.SetCulture sets. "
			// 12.5 " gives 12.5, while "", NULL or "abc" give 0.
			return decimal.TryParse(ParseToString(value).Trim(), out result) ? result : 0;
		}

		public static double ParseToDouble(object value)
		{
			double result;
			return double.TryParse(ParseToString(value).Trim(), out result) ? result : 0;
		}

		public static int ParseToInt32(object value)
		{
			// Truncates toward zero, so "-3.7" gives -3. A value outside the int range throws
			// OverflowException in the cast.
			return (int)Math.Truncate(ParseToDecimal(value));
		}
	}
}
