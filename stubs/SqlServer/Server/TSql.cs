// Stand-in for SQL Server's T-SQL front end: splits T-SQL into tokens and rewrites the dialect bits SQLite lacks.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Devart.Data.SqlServer
{
	internal static class TSql
	{
		private static readonly string[] SelectListEnds = { "FROM", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "INTO", ";" };
		private static readonly string[] SelectEnds = { "UNION", "EXCEPT", "INTERSECT", ";" };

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
				else if (c == '\'' || c == '[' || c == '"' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
				{
					if (c != '\'' && c != '[' && c != '"')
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
				else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
				{
					while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
						i++;
				}
				else if (i + 1 < n && ((c == '<' && (sql[i + 1] == '>' || sql[i + 1] == '=')) || ((c == '>' || c == '!') && sql[i + 1] == '=') || (c == '|' && sql[i + 1] == '|')))
					i += 2;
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

		/// <summary>Indexes of the commas (or of the given word) at the top level between two parentheses.</summary>
		public static List<int> Split(List<string> t, int open, int close, string separator = ",")
		{
			List<int> result = new List<int>();
			int depth = 0;
			for (int i = open + 1; i < close; i++)
			{
				if (t[i] == "(")
					depth++;
				else if (t[i] == ")")
					depth--;
				else if (depth == 0 && Is(t, i, separator))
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
				case '"':
					return token.Substring(1, token.Length - 2).Replace("\"\"", "\"");
			}
			return token;
		}

		/// <summary>
		/// T-SQL to SQLite: N'' literals, [names], 0x literals, WITH (NOLOCK), CONVERT, CAST types, SERVERPROPERTY,
		/// sys.fn_xe_file_target_read_file, + next to a string literal, select-list alias = expr and TOP n.
		/// </summary>
		public static string ToSqlite(List<string> tokens, Func<string, string> eventFileRows)
		{
			List<string> t = new List<string>(tokens);
			for (int i = 0; i < t.Count; i++)
			{
				string s = t[i];
				if (s.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
					t[i] = s.Substring(1);
				else if (s[0] == '[')
					t[i] = "\"" + Unquote(s).Replace("\"", "\"\"") + "\"";
				else if (Regex.IsMatch(s, "^0x[0-9A-Fa-f]*$"))
					t[i] = "X'" + (s.Length % 2 == 1 ? "0" : string.Empty) + s.Substring(2) + "'";
			}
			for (int i = 0; i < t.Count; i++)
			{
				if (!IsSignificant(t[i]))
					continue;
				int j = Next(t, i);
				if (Is(t, i, "WITH") && j < t.Count && t[j] == "(" && Is(t, Next(t, j), "NOLOCK") && Next(t, Next(t, j)) < t.Count && t[Next(t, Next(t, j))] == ")")
				{
					t.RemoveRange(i, Next(t, Next(t, j)) - i + 1);
					continue;
				}
				if (t[i] == "+" && (t[Previous(t, i)].StartsWith("'", StringComparison.Ordinal) || (j < t.Count && t[j].StartsWith("'", StringComparison.Ordinal))))
					t[i] = "||";
				if (j >= t.Count || t[j] != "(")
					continue;
				int k = Close(t, j);
				List<int> commas = Split(t, j, k);
				if (Is(t, i, "CONVERT") && commas.Count > 0)
				{
					List<string> cast = new List<string> { "CAST", "(" };
					cast.AddRange(t.GetRange(commas[0] + 1, (commas.Count > 1 ? commas[1] : k) - commas[0] - 1));
					cast.Add(" AS " + MapType(Join(t, j + 1, commas[0])));
					cast.Add(")");
					t.RemoveRange(i, k - i + 1);
					t.InsertRange(i, cast);
				}
				else if (Is(t, i, "CAST"))
				{
					List<int> asWords = Split(t, j, k, "AS");
					if (asWords.Count > 0)
					{
						string type = MapType(Join(t, asWords[0] + 1, k));
						t.RemoveRange(asWords[0] + 1, k - asWords[0] - 1);
						t.Insert(asWords[0] + 1, " " + type);
					}
				}
				else if (Is(t, i, "SERVERPROPERTY"))
				{
					string name = Join(t, j + 1, k);
					t.RemoveRange(i, k - i + 1);
					t.Insert(i, "(SELECT value FROM sys.serverproperty_values WHERE name = " + name + ")");
				}
				else if (Is(t, i, "fn_xe_file_target_read_file") && commas.Count == 3)
				{
					string pattern = eventFileRows(Join(t, j + 1, commas[0]));
					string file = Join(t, commas[1] + 1, commas[2]), offset = Join(t, commas[2] + 1, k);
					int start = i >= 2 && t[i - 1] == "." && Is(t, i - 2, "sys") ? i - 2 : i;
					t.RemoveRange(start, k - start + 1);
					t.Insert(start, string.Format("(SELECT module_guid, package_guid, object_name, event_data, file_name, file_offset FROM sys.xe_file_rows WHERE file_name LIKE {0} AND ({1} IS NULL OR file_name > {1} OR (file_name = {1} AND file_offset > {2})) ORDER BY file_name, file_offset)", pattern, file, offset));
					i = start;
				}
			}
			List<int> selects = new List<int>();
			for (int i = 0; i < t.Count; i++)
			{
				if (Is(t, i, "SELECT"))
					selects.Add(i);
			}
			for (int s = selects.Count - 1; s >= 0; s--)
				RewriteSelect(t, selects[s]);
			return string.Concat(t);
		}

		private static int Previous(List<string> t, int i)
		{
			for (i--; i > 0 && !IsSignificant(t[i]); i--)
			{
			}
			return Math.Max(i, 0);
		}

		private static string MapType(string type)
		{
			switch (Regex.Match(type, "^[A-Za-z0-9_]*").Value.ToLowerInvariant())
			{
				case "int":
				case "bigint":
				case "smallint":
				case "tinyint":
				case "bit":
					return "INTEGER";
				case "float":
				case "real":
					return "REAL";
				case "decimal":
				case "numeric":
				case "money":
					return "NUMERIC";
				case "binary":
				case "varbinary":
					return "BLOB";
			}
			return "TEXT";
		}

		/// <summary>Select-list items "alias = expr" become "expr AS alias"; TOP n becomes LIMIT n.</summary>
		private static void RewriteSelect(List<string> t, int select)
		{
			int i = Next(t, select);
			if (Is(t, i, "DISTINCT", "ALL"))
				i = Next(t, i);
			string top = null;
			if (Is(t, i, "TOP"))
			{
				int j = Next(t, i);
				int last = j < t.Count && t[j] == "(" ? Close(t, j) : j;
				top = j < t.Count && t[j] == "(" ? Join(t, j + 1, last) : t[j];
				t.RemoveRange(i, last - i + 1);
				if (i < t.Count && !IsSignificant(t[i]))
					i = Next(t, i);
			}
			List<int> itemStarts = new List<int> { i }, commas = new List<int>();
			int depth = 0;
			for (; i < t.Count; i = Next(t, i))
			{
				if (t[i] == "(")
					depth++;
				else if (t[i] == ")" && depth-- == 0)
					break;
				else if (depth == 0 && Is(t, i, SelectListEnds))
					break;
				else if (depth == 0 && t[i] == ",")
				{
					commas.Add(i);
					itemStarts.Add(Next(t, i));
				}
			}
			int listEnd = i;
			if (top != null)
			{
				for (depth = 0; i < t.Count; i = Next(t, i))
				{
					if (t[i] == "(")
						depth++;
					else if ((t[i] == ")" && depth-- == 0) || (depth == 0 && Is(t, i, SelectEnds)))
						break;
				}
				t.Insert(i, " LIMIT " + top + " ");
			}
			for (int n = itemStarts.Count - 1; n >= 0; n--)
			{
				int first = itemStarts[n], equals = Next(t, first);
				int end = n < commas.Count ? commas[n] : listEnd;
				while (end > first && !IsSignificant(t[end - 1]))
					end--;
				if (first >= end || equals >= end || t[equals] != "=" || !Regex.IsMatch(t[first], "^([A-Za-z_][A-Za-z0-9_$#]*|\".*\")$"))
					continue;
				string expression = Join(t, Next(t, equals), end);
				string alias = t[first];
				t.RemoveRange(first, end - first);
				t.Insert(first, expression + " AS " + alias);
			}
		}
	}
}
