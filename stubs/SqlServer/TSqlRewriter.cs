// Part of the SQL Server stand-in: rewrites the program's T-SQL into MariaDB's dialect.
// Only the constructs that BXD's own SQL uses are rewritten; string literals are never touched.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	public static class TSqlRewriter
	{
		private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		private static readonly Regex Literal = new Regex("N?'(?:[^']|'')*'", RegexOptions.Singleline);
		private static readonly Regex Placeholder = new Regex("\u0001(\\d+)\u0002");
		private static readonly Regex Dbo = new Regex(@"\bdbo\.", Opt);
		private static readonly Regex IsNull = new Regex(@"\bisnull\s*\(", Opt);
		private static readonly Regex GetDate = new Regex(@"\bgetdate\s*\(\s*\)", Opt);
		private static readonly Regex ConvertDate = new Regex(@"\bconvert\s*\(\s*n?varchar\s*\(\s*(\d+)\s*\)\s*,\s*([^,()]+?)\s*,\s*20\s*\)", Opt);
		private static readonly Regex IdentCurrent = new Regex(@"\bident_current\s*\(\s*(\u0001\d+\u0002)\s*\)", Opt);
		private static readonly Regex CastBit = new Regex(@"\bcast\s*\(([^()]*?)\s+as\s+bit\s*\)(\s*(?:as\s+)?(\[[^\]]+\]|[^\s,\[\]()]+))", Opt);
		private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s+", Opt);
		private static readonly Regex Batch = new Regex(@"^\s*begin\b(.*)\bend\s*;?\s*$", Opt);
		private static readonly Regex StatementStart = new Regex(@"\b(select|insert|update|delete|declare)\b", Opt);
		private static readonly Regex Declare = new Regex(@"^\s*declare\s+(@\w+)\b.*$", Opt);
		private static readonly Regex SelectInto = new Regex(@"^\s*select\s+(@\w+)\s*=\s*(.*?)\s+from\b(.*)$", Opt);
		private static readonly Regex Call = new Regex(@"^\s*(?:exec(?:ute)?\s+)?([A-Za-z_]\w*)\s*(@.*)?$", Opt);
		private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "select", "insert", "update", "delete", "set", "call", "begin", "end", "create", "drop", "alter", "with", "show", "use", "commit", "rollback", "start", "do" };

		/// <summary>
		/// Rewrites one T-SQL text (a statement, a procedure call or a begin … end batch).
		/// procedureParameters gives a procedure's parameter names in declared order;
		/// boolColumns receives the names of the columns that cast(x as bit) makes.
		/// </summary>
		public static string Rewrite(string sql, Func<string, IList<string>> procedureParameters, ICollection<string> boolColumns)
		{
			var literals = new List<string>();
			string code = Literal.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0002"; });
			var statements = new List<string>();
			Match batch = Batch.Match(code);
			foreach (string statement in batch.Success ? Split(batch.Groups[1].Value) : new List<string> { code })
			{
				string s = RewriteStatement(statement, procedureParameters, boolColumns, literals);
				if (s.Trim().Length > 0)
					statements.Add(s.Trim());
			}
			code = string.Join(";\n", statements);
			return Placeholder.Replace(code, m => literals[int.Parse(m.Groups[1].Value)]);
		}

		// Splits the body of a begin … end batch, which has no semicolons, into its statements.
		private static List<string> Split(string body)
		{
			var result = new List<string>();
			int start = 0, depth = 0;
			for (int i = 0; i < body.Length; i++)
			{
				char c = body[i];
				if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (depth == 0 && c == ';')
				{
					result.Add(body.Substring(start, i - start));
					start = i + 1;
				}
				else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(body[i - 1]) && body[i - 1] != '_' && body[i - 1] != '@'))
				{
					Match m = StatementStart.Match(body, i);
					if (m.Success && m.Index == i && i > start && body.Substring(start, i - start).Trim().Length > 0
						&& !Regex.IsMatch(body.Substring(start, i - start), @"\bunion(\s+all)?\s*$", Opt))
					{
						result.Add(body.Substring(start, i - start));
						start = i;
					}
				}
			}
			result.Add(body.Substring(start));
			return result;
		}

		private static string RewriteStatement(string s, Func<string, IList<string>> procedureParameters, ICollection<string> boolColumns, List<string> literals)
		{
			Match m = Declare.Match(s);
			if (m.Success)
				return "set " + m.Groups[1].Value + "=null";
			m = SelectInto.Match(s);
			if (m.Success)
				s = "select " + m.Groups[2].Value + " into " + m.Groups[1].Value + " from" + m.Groups[3].Value;
			m = Call.Match(s);
			if (m.Success && !Keywords.Contains(m.Groups[1].Value))
				s = CallProcedure(m.Groups[1].Value, m.Groups[2].Value, procedureParameters);
			s = Dbo.Replace(s, "");
			s = IsNull.Replace(s, "ifnull(");
			s = GetDate.Replace(s, "now()");
			s = ConvertDate.Replace(s, "left($2,$1)");
			s = IdentCurrent.Replace(s, "(select auto_increment-1 from information_schema.tables where table_schema=database() and table_name=$1)");
			s = CastBit.Replace(s, m2 =>
			{
				boolColumns.Add(m2.Groups[3].Value.Trim('[', ']'));
				return "cast(" + m2.Groups[1].Value + " as signed)" + m2.Groups[2].Value;
			});
			for (m = Top.Match(s); m.Success; m = Top.Match(s))
			{
				int end = m.Index + m.Length, depth = 0;
				for (; end < s.Length; end++)
				{
					if (s[end] == '(') depth++;
					else if (s[end] == ')' && --depth < 0) break;
				}
				s = s.Substring(0, m.Index) + "select " + s.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
					+ " limit " + m.Groups[1].Value + s.Substring(end);
			}
			return s;
		}

		// NAME @a='x',@b=5 becomes call NAME('x',5), its values in the procedure's declared order.
		private static string CallProcedure(string name, string args, Func<string, IList<string>> procedureParameters)
		{
			var named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			int depth = 0, start = 0;
			args = args ?? "";
			for (int i = 0; i <= args.Length; i++)
			{
				if (i < args.Length && args[i] == '(') depth++;
				else if (i < args.Length && args[i] == ')') depth--;
				else if (i == args.Length || depth == 0 && args[i] == ',')
				{
					string arg = args.Substring(start, i - start).Trim();
					int eq = arg.IndexOf('=');
					if (eq > 0)
						named[arg.Substring(0, eq).Trim().TrimStart('@')] = arg.Substring(eq + 1).Trim();
					start = i + 1;
				}
			}
			var values = new StringBuilder();
			// A parameter that the call does not name gets null here, whereas SQL Server's exec
			// gives it its declared default and fails if it has none.
			foreach (string p in procedureParameters(name))
			{
				string v;
				values.Append(values.Length > 0 ? "," : "").Append(named.TryGetValue(p.TrimStart('@'), out v) ? v : "null");
			}
			return "call " + name + "(" + values + ")";
		}
	}
}
