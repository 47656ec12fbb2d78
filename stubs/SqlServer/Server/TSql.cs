// Stand-in for SQL Server's T-SQL front end: splits T-SQL into tokens and rewrites the dialect bits SQLite lacks.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Devart.Data.SqlServer
{
	internal static class TSql
	{
		/// <summary>Tokens keep every character (blanks and comments too), so joining them gives the text back.</summary>
		public static List<string> Tokenize(string sql)
		{
			List<string> tokens = new List<string>();
			int i = 0, n = sql.Length;
			while (i < n)
			{
				char c = sql[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					while (i < n && char.IsWhiteSpace(sql[i]))
						i++;
				}
				else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
				{
					while (i < n && sql[i] != '\n')
						i++;
				}
				else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
				{
					int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? n : end + 2;
				}
				else if (c == '\'' || c == '[' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
				{
					if (c != '\'' && c != '[')
						i++;
					char close = sql[i] == '[' ? ']' : sql[i];
					for (i++; i < n; i++)
					{
						if (sql[i] != close)
							continue;
						if (i + 1 < n && sql[i + 1] == close)
							i++;
						else
							break;
					}
					i = Math.Min(i + 1, n);
				}
				else if (char.IsLetterOrDigit(c) || c == '_' || c == '@')
				{
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@'))
						i++;
				}
				else
					i++;
				tokens.Add(sql.Substring(start, i - start));
			}
			return tokens;
		}

		public static bool IsSignificant(string token)
		{
			return token.Length > 0 && !char.IsWhiteSpace(token[0]) && !token.StartsWith("--", StringComparison.Ordinal) && !token.StartsWith("/*", StringComparison.Ordinal);
		}

		public static int Next(List<string> t, int i)
		{
			for (i++; i < t.Count && !IsSignificant(t[i]); i++)
			{
			}
			return i;
		}

		public static bool Is(List<string> t, int i, params string[] words)
		{
			return i >= 0 && i < t.Count && Array.Exists(words, w => string.Equals(t[i], w, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Index of the ')' that closes the '(' at <paramref name="open"/>.</summary>
		public static int Close(List<string> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (t[i] == "(")
					depth++;
				else if (t[i] == ")" && --depth == 0)
					return i;
			}
			throw new SqlException("Incorrect syntax near '('.");
		}

		/// <summary>Indexes of the commas at the top level between two parentheses.</summary>
		public static List<int> Split(List<string> t, int open, int close)
		{
			List<int> result = new List<int>();
			int depth = 0;
			for (int i = open + 1; i < close; i++)
			{
				if (t[i] == "(")
					depth++;
				else if (t[i] == ")")
					depth--;
				else if (depth == 0 && t[i] == ",")
					result.Add(i);
			}
			return result;
		}

		public static string Join(List<string> t, int from, int to)
		{
			return string.Concat(t.GetRange(from, Math.Max(0, to - from))).Trim();
		}

		/// <summary>The value of a string literal, or the name in a quoted identifier.</summary>
		public static string Unquote(string token)
		{
			if (token.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
				token = token.Substring(1);
			if (token.Length < 2)
				return token;
			switch (token[0])
			{
				case '\'':
					return token.Substring(1, token.Length - 2).Replace("''", "'");
				case '[':
					return token.Substring(1, token.Length - 2).Replace("]]", "]");
			}
			return token;
		}

		/// <summary>
		/// T-SQL to SQLite: 0x literals, WITH (NOLOCK), CONVERT, SERVERPROPERTY, sys.fn_xe_file_target_read_file and
		/// select-list alias = expr. The path argument of sys.fn_xe_file_target_read_file goes to <paramref name="loadEventFiles"/>.
		/// </summary>
		public static string ToSqlite(List<string> tokens, Action<string> loadEventFiles)
		{
			List<string> t = new List<string>(tokens);
			for (int i = 0; i < t.Count; i++)
			{
				if (!IsSignificant(t[i]))
					continue;
				// An odd number of hex digits, which T-SQL accepts, gives an X'' literal that
				// SQLite rejects.
				if (Regex.IsMatch(t[i], "^0x[0-9A-Fa-f]*$"))
					t[i] = "X'" + t[i].Substring(2) + "'";
				int j = Next(t, i);
				if (Is(t, i, "WITH") && j < t.Count && t[j] == "(" && Is(t, Next(t, j), "NOLOCK") && Next(t, Next(t, j)) < t.Count && t[Next(t, Next(t, j))] == ")")
				{
					t.RemoveRange(i, Next(t, Next(t, j)) - i + 1);
					continue;
				}
				if (j >= t.Count || t[j] != "(")
					continue;
				int k = Close(t, j);
				List<int> commas = Split(t, j, k);
				// CONVERT with a third style argument is left as it is, whereas T-SQL accepts it.
				if (Is(t, i, "CONVERT") && commas.Count == 1)
				{
					string type = Join(t, j + 1, commas[0]), value = Join(t, commas[0] + 1, k);
					t.RemoveRange(i, k - i + 1);
					t.Insert(i, "CAST(" + value + " AS " + type + ")");
				}
				else if (Is(t, i, "SERVERPROPERTY"))
				{
					string name = Join(t, j + 1, k);
					t.RemoveRange(i, k - i + 1);
					t.Insert(i, "(SELECT value FROM sys.serverproperty_values WHERE name = " + name + ")");
				}
				else if (Is(t, i, "fn_xe_file_target_read_file") && commas.Count == 3)
				{
					loadEventFiles(Join(t, j + 1, commas[0]));
					string file = Join(t, commas[1] + 1, commas[2]), offset = Join(t, commas[2] + 1, k);
					int start = i >= 2 && t[i - 1] == "." && Is(t, i - 2, "sys") ? i - 2 : i;
					t.RemoveRange(start, k - start + 1);
					t.Insert(start, string.Format("(SELECT module_guid, package_guid, object_name, event_data, file_name, file_offset FROM sys.xe_file_rows WHERE {0} IS NULL OR file_name > {0} OR (file_name = {0} AND file_offset > {1}) ORDER BY file_name, file_offset)", file, offset));
					i = start;
				}
			}
			for (int i = t.Count - 1; i >= 0; i--)
			{
				if (Is(t, i, "SELECT"))
					RewriteSelect(t, i);
			}
			return string.Concat(t);
		}

		/// <summary>Select-list items "alias = expr" become "expr AS alias".</summary>
		private static void RewriteSelect(List<string> t, int select)
		{
			int i = Next(t, select);
			List<int> itemStarts = new List<int> { i }, commas = new List<int>();
			int depth = 0;
			for (; i < t.Count; i = Next(t, i))
			{
				if (t[i] == "(")
					depth++;
				else if ((t[i] == ")" && depth-- == 0) || (depth == 0 && Is(t, i, "FROM")))
					break;
				else if (depth == 0 && t[i] == ",")
				{
					commas.Add(i);
					itemStarts.Add(Next(t, i));
				}
			}
			for (int n = itemStarts.Count - 1; n >= 0; n--)
			{
				int first = itemStarts[n], equals = Next(t, first);
				int end = n < commas.Count ? commas[n] : i;
				while (end > first && !IsSignificant(t[end - 1]))
					end--;
				if (first >= end || equals >= end || t[equals] != "=" || !Regex.IsMatch(t[first], "^[A-Za-z_][A-Za-z0-9_]*$"))
					continue;
				string expression = Join(t, Next(t, equals), end);
				string alias = t[first];
				t.RemoveRange(first, end - first);
				t.Insert(first, expression + " AS " + alias);
			}
		}
	}
}
