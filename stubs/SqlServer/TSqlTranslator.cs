// SQL Server stand-in (part of stubs/SqlServer, not Microsoft's code): turns the T-SQL that the
// data layer issues into PostgreSQL. It reads the statement as tokens and rewrites what differs:
// [names], N'..', data types where a type stands (CREATE TABLE, ALTER TABLE ADD/ALTER COLUMN, CAST,
// CONVERT), IDENTITY, CLUSTERED/NONCLUSTERED, TOP, Count(..) as int, table-qualified SET columns,
// DROP INDEX T.IX, LIKE patterns (with [..] classes, case-insensitive), NULLs sorting first, the
// built-in functions (ISNULL, GETDATE, NEWID, LEN, SCOPE_IDENTITY, SYSTEM_USER, SERVERPROPERTY..),
// INFORMATION_SCHEMA.COLUMNS (with SQL Server's type names, PostgresCatalog) and the database
// statements (CREATE/DROP/ALTER DATABASE). Strings stay case-insensitive through
// the citext type; bit is the 0/1 number PostgreSQL calls smallint.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlClient
{
	internal sealed class TSqlTranslation
	{
		/// <summary>The PostgreSQL text to run; null when the T-SQL has nothing to do here.</summary>
		public string Sql;
		/// <summary>Parameters (lower case, without @) that stand as LIKE patterns.</summary>
		public HashSet<string> LikeParameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public bool DropsDatabase;
		/// <summary>Set when the statement has no PostgreSQL counterpart.</summary>
		public string NotSupported;
	}

	internal static class TSqlTranslator
	{
		private enum Kind { Word, Param, String, QuotedId, Number, Punct }

		private sealed class Token
		{
			public Kind Kind;
			public string Text;
			public bool SpaceBefore;

			public Token(Kind kind, string text, bool spaceBefore = true)
			{
				Kind = kind;
				Text = text;
				SpaceBefore = spaceBefore;
			}
		}

		private static readonly ConcurrentDictionary<string, TSqlTranslation> cache = new ConcurrentDictionary<string, TSqlTranslation>();

		public static TSqlTranslation Translate(string tsql, int serverMajorVersion)
		{
			string key = serverMajorVersion + "\n" + tsql;
			TSqlTranslation translation;
			if (cache.TryGetValue(key, out translation))
				return translation;

			translation = new TSqlTranslation();
			List<string> statements = new List<string>();
			foreach (List<Token> statement in SplitStatements(Tokenise(tsql ?? string.Empty)))
			{
				string sql = TranslateStatement(statement, serverMajorVersion, translation);
				if (translation.NotSupported != null)
					break;
				if (!string.IsNullOrEmpty(sql))
					statements.Add(sql);
			}
			translation.Sql = statements.Count == 0 ? null : string.Join("; ", statements.ToArray());

			if (cache.Count > 5000)
				cache.Clear();
			cache[key] = translation;
			return translation;
		}

		/// <summary>A T-SQL LIKE pattern (%, _, [..], [^..]) as a PostgreSQL regular expression.</summary>
		public static string LikePatternToRegex(string pattern)
		{
			StringBuilder regex = new StringBuilder("^");
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (c == '%')
					regex.Append(".*");
				else if (c == '_')
					regex.Append('.');
				else if (c == '[' && pattern.IndexOf(']', i + 1) > i)
				{
					int end = pattern.IndexOf(']', i + 1);
					string set = pattern.Substring(i + 1, end - i - 1);
					regex.Append('[');
					for (int j = 0; j < set.Length; j++)
					{
						if (set[j] == '\\' || (set[j] == '[' ))
							regex.Append('\\');
						regex.Append(set[j]);
					}
					regex.Append(']');
					i = end;
				}
				else
				{
					if ("\\.^$|?*+()[]{}".IndexOf(c) >= 0)
						regex.Append('\\');
					regex.Append(c);
				}
			}
			return regex.Append('$').ToString();
		}

		#region Tokens

		private static List<Token> Tokenise(string sql)
		{
			List<Token> tokens = new List<Token>();
			bool space = false;
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					space = true;
					i++;
					continue;
				}
				if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
				{
					while (i < sql.Length && sql[i] != '\n')
						i++;
					space = true;
					continue;
				}
				if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
				{
					int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? sql.Length : end + 2;
					space = true;
					continue;
				}

				Token token;
				if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
				{
					if (c != '\'')
						i++;
					int from = i;
					i++;
					while (i < sql.Length)
					{
						if (sql[i] == '\'')
						{
							if (i + 1 < sql.Length && sql[i + 1] == '\'')
								i += 2;
							else
								break;
						}
						else
							i++;
					}
					i = Math.Min(i + 1, sql.Length);
					token = new Token(Kind.String, sql.Substring(from, i - from));
				}
				else if (c == '[' || c == '"')
				{
					char close = c == '[' ? ']' : '"';
					StringBuilder name = new StringBuilder();
					i++;
					while (i < sql.Length)
					{
						if (sql[i] == close)
						{
							if (i + 1 < sql.Length && sql[i + 1] == close)
							{
								name.Append(close);
								i += 2;
								continue;
							}
							break;
						}
						name.Append(sql[i++]);
					}
					i = Math.Min(i + 1, sql.Length);
					token = new Token(Kind.QuotedId, name.ToString());
				}
				else if (c == '@')
				{
					i++;
					if (i < sql.Length && sql[i] == '@')
						i++;
					while (i < sql.Length && IsWordChar(sql[i]))
						i++;
					string text = sql.Substring(start, i - start);
					token = new Token(text.StartsWith("@@") ? Kind.Word : Kind.Param, text);
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
				{
					while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
						i++;
					if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
					{
						i += 2;
						while (i < sql.Length && char.IsDigit(sql[i]))
							i++;
					}
					token = new Token(Kind.Number, sql.Substring(start, i - start));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#')
				{
					while (i < sql.Length && IsWordChar(sql[i]))
						i++;
					token = new Token(Kind.Word, sql.Substring(start, i - start));
				}
				else
				{
					string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
					if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "::" || two == "||")
						i += 2;
					else
						i++;
					token = new Token(Kind.Punct, sql.Substring(start, i - start));
				}
				token.SpaceBefore = space;
				space = false;
				tokens.Add(token);
			}
			return tokens;
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
		}

		private static IEnumerable<List<Token>> SplitStatements(List<Token> tokens)
		{
			List<Token> statement = new List<Token>();
			foreach (Token token in tokens)
			{
				if (token.Kind == Kind.Punct && token.Text == ";")
				{
					if (statement.Count > 0)
						yield return statement;
					statement = new List<Token>();
				}
				else
					statement.Add(token);
			}
			if (statement.Count > 0)
				yield return statement;
		}

		private static string Render(List<Token> tokens)
		{
			StringBuilder sql = new StringBuilder();
			foreach (Token token in tokens)
			{
				if (sql.Length > 0 && token.SpaceBefore)
					sql.Append(' ');
				if (token.Kind == Kind.QuotedId)
					sql.Append('"').Append(token.Text.Replace("\"", "\"\"")).Append('"');
				else
					sql.Append(token.Text);
			}
			return sql.ToString();
		}

		private static bool Is(List<Token> t, int i, string word)
		{
			return i >= 0 && i < t.Count && t[i].Kind == Kind.Word && string.Equals(t[i].Text, word, StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsPunct(List<Token> t, int i, string punct)
		{
			return i >= 0 && i < t.Count && t[i].Kind == Kind.Punct && t[i].Text == punct;
		}

		/// <summary>Index of the ")" that closes the "(" at open, or t.Count.</summary>
		private static int Close(List<Token> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (IsPunct(t, i, "("))
					depth++;
				else if (IsPunct(t, i, ")") && --depth == 0)
					return i;
			}
			return t.Count;
		}

		/// <summary>Index of the first "," or ")" at the level of from (or t.Count).</summary>
		private static int ItemEnd(List<Token> t, int from, int limit)
		{
			int depth = 0;
			for (int i = from; i < limit; i++)
			{
				if (IsPunct(t, i, "("))
					depth++;
				else if (IsPunct(t, i, ")"))
				{
					if (depth == 0)
						return i;
					depth--;
				}
				else if (depth == 0 && IsPunct(t, i, ","))
					return i;
			}
			return limit;
		}

		private static Token Word(string text)
		{
			return new Token(Kind.Word, text);
		}

		private static Token Punct(string text, bool spaceBefore = false)
		{
			return new Token(Kind.Punct, text, spaceBefore);
		}

		#endregion

		private static string TranslateStatement(List<Token> t, int serverMajorVersion, TSqlTranslation translation)
		{
			// the database statements keep their names as written, as PostgreSQL database names are
			// case-sensitive and the connection string names them as written
			if ((Is(t, 0, "CREATE") || Is(t, 0, "DROP") || Is(t, 0, "ALTER")) && Is(t, 1, "DATABASE") && t.Count > 2)
				return TranslateDatabaseStatement(t, serverMajorVersion, translation);
			if (Is(t, 0, "RESTORE") || Is(t, 0, "BACKUP"))
			{
				translation.NotSupported = t[0].Text.ToUpperInvariant() + " DATABASE reads and writes SQL Server backup files, which PostgreSQL cannot use.";
				return null;
			}
			if (Is(t, 0, "SET") && t.Count > 2 && (Is(t, 2, "ON") || Is(t, 2, "OFF")))
				return null; // session options (SET NOCOUNT ON…) have no counterpart

			// unquoted names fold to lower case in PostgreSQL; quoted ones are matched the same way
			foreach (Token token in t)
				if (token.Kind == Kind.QuotedId)
					token.Text = token.Text.ToLowerInvariant();

			if (Is(t, 0, "CREATE") && Is(t, 1, "TABLE"))
				TranslateCreateTable(t);
			else if (Is(t, 0, "ALTER") && Is(t, 1, "TABLE"))
				TranslateAlterTable(t);
			else if (Is(t, 0, "DROP") && Is(t, 1, "INDEX") && IsPunct(t, 3, "."))
			{
				t.RemoveRange(2, 2);
				t[2].SpaceBefore = true;
			}
			else if (Is(t, 0, "DROP") && Is(t, 1, "INDEX") && Is(t, 3, "ON"))
				t.RemoveRange(3, t.Count - 3);
			else if (Is(t, 0, "UPDATE"))
				TranslateUpdateSet(t);

			TranslateTokens(t, translation);
			TranslateTop(t);
			TranslateOrderBy(t);
			return Render(t);
		}

		private static string TranslateDatabaseStatement(List<Token> t, int serverMajorVersion, TSqlTranslation translation)
		{
			Token name = t[2];
			string quoted = "\"" + name.Text.Replace("\"", "\"\"") + "\"";
			if (Is(t, 0, "CREATE"))
			{
				// new databases hold text as UTF-8 and fold case through ICU where the server has it
				if (serverMajorVersion >= 15)
					return "CREATE DATABASE " + quoted + " TEMPLATE template0 ENCODING 'UTF8' LOCALE_PROVIDER icu ICU_LOCALE 'und' LC_COLLATE 'C' LC_CTYPE 'C'";
				return "CREATE DATABASE " + quoted + " TEMPLATE template0 ENCODING 'UTF8' LC_COLLATE 'C' LC_CTYPE 'C'";
			}
			if (Is(t, 0, "DROP"))
			{
				translation.DropsDatabase = true;
				return "DROP DATABASE " + quoted;
			}
			// ALTER DATABASE
			if (Is(t, 3, "SET") && (Is(t, 4, "RECOVERY") || Is(t, 4, "AUTO_CLOSE") || Is(t, 4, "AUTO_SHRINK")))
				return null; // PostgreSQL recycles its write-ahead log itself: the simple recovery model is how it always runs
			translation.NotSupported = "ALTER DATABASE " + Render(t.GetRange(3, t.Count - 3)) + " has no PostgreSQL counterpart: PostgreSQL sizes its files itself.";
			return null;
		}

		#region Data definition

		private static readonly string[] TableConstraintWords = { "CONSTRAINT", "PRIMARY", "FOREIGN", "UNIQUE", "CHECK", "INDEX" };

		private static bool IsTableConstraint(List<Token> t, int i)
		{
			foreach (string word in TableConstraintWords)
				if (Is(t, i, word))
					return true;
			return false;
		}

		private static void TranslateCreateTable(List<Token> t)
		{
			int open = 3;
			while (open < t.Count && !IsPunct(t, open, "("))
				open++;
			if (open >= t.Count)
				return;
			int item = open + 1;
			while (item < t.Count)
			{
				if (!IsTableConstraint(t, item))
					TranslateColumnDefinition(t, item);
				int end = ItemEnd(t, item, t.Count);
				if (end >= t.Count || !IsPunct(t, end, ","))
					break;
				item = end + 1;
			}
		}

		private static void TranslateAlterTable(List<Token> t)
		{
			int i = 3;
			if (Is(t, i, "ADD"))
			{
				if (Is(t, i + 1, "COLUMN"))
					i++;
				int item = i + 1;
				while (item < t.Count && !IsTableConstraint(t, item))
				{
					TranslateColumnDefinition(t, item);
					int end = ItemEnd(t, item, t.Count);
					if (end >= t.Count)
						break;
					// T-SQL adds several columns after one ADD; PostgreSQL wants ADD before each
					t.Insert(end + 1, Word("ADD"));
					item = end + 2;
				}
			}
			else if (Is(t, i, "ALTER") && Is(t, i + 1, "COLUMN") && t.Count > i + 3)
			{
				// ALTER COLUMN c type [NULL|NOT NULL] -> ALTER COLUMN c TYPE t USING c::t, ALTER COLUMN c SET/DROP NOT NULL
				Token column = t[i + 2];
				int typeEnd = TranslateType(t, i + 3);
				string type = t[i + 3].Text;
				bool? notNull = null;
				if (Is(t, typeEnd, "NOT") && Is(t, typeEnd + 1, "NULL"))
					notNull = true;
				else if (Is(t, typeEnd, "NULL"))
					notNull = false;
				string columnText = Render(new List<Token> { column });
				List<Token> tail = new List<Token>
				{
					Word("TYPE"), Word(type), Word("USING"), new Token(column.Kind, column.Text), Punct("::"), new Token(Kind.Word, type, false)
				};
				if (notNull != null)
				{
					tail.Add(Punct(","));
					tail.Add(Word("ALTER"));
					tail.Add(Word("COLUMN"));
					tail.Add(new Token(column.Kind, column.Text));
					tail.Add(Word(notNull.Value ? "SET" : "DROP"));
					tail.Add(Word("NOT"));
					tail.Add(Word("NULL"));
				}
				t.RemoveRange(i + 3, t.Count - (i + 3));
				t.AddRange(tail);
			}
		}

		/// <summary>name type [IDENTITY(s,i)] [COLLATE x] [ROWGUIDCOL] [NULL|NOT NULL] …</summary>
		private static void TranslateColumnDefinition(List<Token> t, int item)
		{
			if (item + 1 >= t.Count)
				return;
			int i = TranslateType(t, item + 1);
			int end = ItemEnd(t, i, t.Count);
			while (i < end)
			{
				if (Is(t, i, "IDENTITY"))
				{
					string start = "1", increment = "1";
					int last = i;
					if (IsPunct(t, i + 1, "("))
					{
						last = Close(t, i + 1);
						List<string> values = new List<string>();
						for (int j = i + 2; j < last; j++)
							if (t[j].Kind == Kind.Number || IsPunct(t, j, "-"))
								values.Add(t[j].Text);
						string joined = string.Join(" ", values.ToArray()).Replace("- ", "-");
						string[] parts = joined.Split(' ');
						if (parts.Length == 2)
						{
							start = parts[0];
							increment = parts[1];
						}
					}
					t.RemoveRange(i, last - i + 1);
					Token[] identity = { Word("GENERATED"), Word("BY"), Word("DEFAULT"), Word("AS"), Word("IDENTITY"), Punct("(", true), new Token(Kind.Word, "START", false), Word("WITH"), new Token(Kind.Number, start), Word("INCREMENT"), Word("BY"), new Token(Kind.Number, increment), Punct(")") };
					t.InsertRange(i, identity);
					i += identity.Length;
					end = ItemEnd(t, i, t.Count);
				}
				else if (Is(t, i, "COLLATE") && i + 1 < end)
				{
					t.RemoveRange(i, 2);
					end -= 2;
				}
				else if (Is(t, i, "ROWGUIDCOL"))
				{
					t.RemoveAt(i);
					end--;
				}
				else
					i++;
			}
		}

		/// <summary>Replaces the T-SQL type at i by its PostgreSQL type; returns the index after it.</summary>
		private static int TranslateType(List<Token> t, int i)
		{
			if (i >= t.Count || t[i].Kind != Kind.Word)
				return i;
			int end = i + 1;
			List<string> args = new List<string>();
			if (IsPunct(t, i + 1, "("))
			{
				end = Close(t, i + 1);
				for (int j = i + 2; j < end; j++)
					if (!IsPunct(t, j, ","))
						args.Add(t[j].Text);
				end = Math.Min(end + 1, t.Count);
			}
			string type = MapType(t[i].Text, args);
			if (type == null)
				return end;
			Token replacement = new Token(Kind.Word, type, t[i].SpaceBefore);
			t.RemoveRange(i, end - i);
			t.Insert(i, replacement);
			return i + 1;
		}

		private static string MapType(string name, List<string> args)
		{
			switch (name.ToLowerInvariant())
			{
				case "int":
				case "integer":
				case "smallint":
				case "tinyint":
					return "integer";
				case "bigint":
					return "bigint";
				case "bit":
					return "smallint";
				case "float":
					int bits;
					if (args.Count == 1 && int.TryParse(args[0], out bits) && bits <= 24)
						return "real";
					return "double precision";
				case "real":
					return "real";
				case "decimal":
				case "numeric":
				case "dec":
					return args.Count == 0 ? "numeric(18,0)" : "numeric(" + string.Join(",", args.ToArray()) + ")";
				case "money":
					return "numeric(19,4)";
				case "smallmoney":
					return "numeric(10,4)";
				case "datetime":
				case "datetime2":
				case "smalldatetime":
					return "timestamp";
				case "date":
					return "date";
				case "time":
					return "time";
				case "datetimeoffset":
					return "timestamptz";
				case "char":
				case "varchar":
				case "nchar":
				case "nvarchar":
				case "text":
				case "ntext":
				case "xml":
				case "sysname":
					return "citext";
				case "binary":
				case "varbinary":
				case "image":
					return "bytea";
				case "uniqueidentifier":
					return "uuid";
				default:
					return null;
			}
		}

		private static void TranslateUpdateSet(List<Token> t)
		{
			int set = 1;
			while (set < t.Count && !Is(t, set, "SET"))
				set++;
			int i = set + 1;
			while (i < t.Count)
			{
				// T.column = … -> column = …
				if (t[i].Kind != Kind.Punct && IsPunct(t, i + 1, ".") && i + 3 < t.Count && IsPunct(t, i + 3, "="))
				{
					t[i + 2].SpaceBefore = t[i].SpaceBefore;
					t.RemoveRange(i, 2);
				}
				int end = ItemEnd(t, i, t.Count);
				// the last assignment runs on to FROM or WHERE
				for (int j = i; j < end; j++)
					if (Is(t, j, "FROM") || Is(t, j, "WHERE"))
						return;
				if (end >= t.Count || !IsPunct(t, end, ","))
					return;
				i = end + 1;
			}
		}

		#endregion

		#region Expressions

		private static void TranslateTokens(List<Token> t, TSqlTranslation translation)
		{
			for (int i = 0; i < t.Count; i++)
			{
				Token token = t[i];
				if (token.Kind == Kind.QuotedId && token.Text == "dbo" && IsPunct(t, i + 1, "."))
					token.Kind = Kind.Word;
				if (token.Kind == Kind.Word)
				{
					string word = token.Text.ToUpperInvariant();
					bool call = IsPunct(t, i + 1, "(");
					if (word == "CLUSTERED" || word == "NONCLUSTERED")
					{
						t.RemoveAt(i--);
						continue;
					}
					if (word == "DBO" && IsPunct(t, i + 1, "."))
						token.Text = "public";
					else if (word == "INFORMATION_SCHEMA" && IsPunct(t, i + 1, ".") && Is(t, i + 2, "COLUMNS"))
					{
						token.Text = "sys";
						t[i + 2].Text = "information_schema_columns";
					}
					else if (word == "SYSTEM_USER" || (word == "SUSER_SNAME" && call))
					{
						if (call)
							t.RemoveRange(i + 1, Close(t, i + 1) - i);
						token.Text = "CAST(session_user AS text)";
					}
					else if (word == "@@IDENTITY")
						token.Text = "lastval()";
					else if (word == "@@VERSION")
						token.Text = "version()";
					else if (word == "LIKE" && i + 1 < t.Count)
						TranslateLike(t, i, translation);
					else if (call)
					{
						switch (word)
						{
							case "ISNULL":
								token.Text = "COALESCE";
								break;
							case "LEN":
								token.Text = "length";
								break;
							case "NEWID":
								token.Text = "gen_random_uuid";
								break;
							case "SCOPE_IDENTITY":
							case "IDENT_CURRENT":
								t.RemoveRange(i + 1, Close(t, i + 1) - i);
								token.Text = "lastval()";
								break;
							case "GETDATE":
							case "SYSDATETIME":
								t.RemoveRange(i + 1, Close(t, i + 1) - i);
								token.Text = "LOCALTIMESTAMP";
								break;
							case "GETUTCDATE":
							case "SYSUTCDATETIME":
								t.RemoveRange(i + 1, Close(t, i + 1) - i);
								token.Text = "(now() AT TIME ZONE 'utc')";
								break;
							case "SERVERPROPERTY":
							case "FILEPROPERTY":
							case "DB_NAME":
								token.Text = "sys." + token.Text.ToLowerInvariant();
								break;
							case "COUNT":
							{
								// Count(..) is an int in SQL Server, a bigint in PostgreSQL
								int close = Close(t, i + 1);
								if (IsPunct(t, i - 1, "(") && Is(t, i - 2, "CAST"))
									break;
								t.Insert(Math.Min(close + 1, t.Count), Punct(")"));
								t.Insert(Math.Min(close + 1, t.Count), Word("integer"));
								t.Insert(Math.Min(close + 1, t.Count), Word("AS"));
								t.Insert(i, new Token(Kind.Word, "CAST", token.SpaceBefore));
								t.Insert(i + 1, Punct("("));
								token.SpaceBefore = false;
								i += 2;
								break;
							}
							case "CAST":
							{
								int close = Close(t, i + 1);
								int depth = 0;
								for (int j = i + 2; j < close; j++)
								{
									if (IsPunct(t, j, "("))
										depth++;
									else if (IsPunct(t, j, ")"))
										depth--;
									else if (depth == 0 && Is(t, j, "AS"))
									{
										TranslateType(t, j + 1);
										break;
									}
								}
								break;
							}
							case "CONVERT":
							{
								// CONVERT(type, expression[, style]) -> CAST(expression AS type)
								int close = Close(t, i + 1);
								int typeEnd = ItemEnd(t, i + 2, close);
								if (typeEnd >= close)
									break;
								int expressionEnd = ItemEnd(t, typeEnd + 1, close);
								List<Token> type = t.GetRange(i + 2, typeEnd - (i + 2));
								List<Token> expression = t.GetRange(typeEnd + 1, expressionEnd - (typeEnd + 1));
								List<Token> cast = new List<Token>();
								cast.AddRange(expression);
								cast[0].SpaceBefore = false;
								cast.Add(Word("AS"));
								int typeAt = cast.Count;
								cast.AddRange(type);
								cast[typeAt].SpaceBefore = true;
								TranslateType(cast, typeAt);
								t.RemoveRange(i + 2, close - (i + 2));
								t.InsertRange(i + 2, cast);
								token.Text = "CAST";
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// SQL Server's LIKE ignores case and knows [..] classes: it becomes a case-insensitive regular
		/// expression match (~*), the pattern turned into a regular expression (a parameter's value is
		/// turned when it is bound).
		/// </summary>
		private static void TranslateLike(List<Token> t, int i, TSqlTranslation translation)
		{
			Token pattern = t[i + 1];
			if (Is(t, i + 2, "ESCAPE"))
				return;
			bool not = Is(t, i - 1, "NOT");
			if (pattern.Kind == Kind.Param)
				translation.LikeParameters.Add(pattern.Text.TrimStart('@'));
			else if (pattern.Kind == Kind.String)
				pattern.Text = "'" + LikePatternToRegex(pattern.Text.Substring(1, pattern.Text.Length - 2).Replace("''", "'")).Replace("'", "''") + "'";
			else
				return;
			t[i].Text = not ? "!~*" : "~*";
			t[i].Kind = Kind.Punct;
			if (not)
			{
				t[i].SpaceBefore = t[i - 1].SpaceBefore;
				t.RemoveAt(i - 1);
			}
		}

		/// <summary>SELECT [DISTINCT] TOP n / TOP (n) … -> SELECT [DISTINCT] … LIMIT n, at the end of that query.</summary>
		private static void TranslateTop(List<Token> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				if (!Is(t, i, "SELECT"))
					continue;
				int top = i + 1;
				if (Is(t, top, "DISTINCT") || Is(t, top, "ALL"))
					top++;
				if (!Is(t, top, "TOP") || top + 1 >= t.Count)
					continue;
				List<Token> count;
				int after;
				if (IsPunct(t, top + 1, "("))
				{
					int close = Close(t, top + 1);
					count = t.GetRange(top + 2, close - (top + 2));
					after = close + 1;
				}
				else
				{
					count = t.GetRange(top + 1, 1);
					after = top + 2;
				}
				if (Is(t, after, "PERCENT") || (Is(t, after, "WITH") && Is(t, after + 1, "TIES")))
					continue;
				t.RemoveRange(top, after - top);

				int end = top, depth = 0;
				for (; end < t.Count; end++)
				{
					if (IsPunct(t, end, "("))
						depth++;
					else if (IsPunct(t, end, ")") && depth-- == 0)
						break;
				}
				List<Token> limit = new List<Token> { Word("LIMIT") };
				foreach (Token c in count)
					limit.Add(new Token(c.Kind, c.Text, c.SpaceBefore));
				limit[1].SpaceBefore = true;
				t.InsertRange(end, limit);
			}
		}

		private static readonly string[] OrderByEndWords = { "LIMIT", "OFFSET", "FETCH", "FOR", "UNION", "EXCEPT", "INTERSECT", "ROWS", "RANGE", "OPTION" };

		/// <summary>SQL Server sorts NULL first going up and last going down; PostgreSQL the other way round.</summary>
		private static void TranslateOrderBy(List<Token> t)
		{
			for (int i = 0; i + 1 < t.Count; i++)
			{
				if (!Is(t, i, "ORDER") || !Is(t, i + 1, "BY"))
					continue;
				int item = i + 2;
				while (item < t.Count)
				{
					int end = item, depth = 0;
					bool ended = false;
					for (; end < t.Count; end++)
					{
						if (IsPunct(t, end, "("))
							depth++;
						else if (IsPunct(t, end, ")"))
						{
							if (depth == 0)
							{
								ended = true;
								break;
							}
							depth--;
						}
						else if (depth == 0 && IsPunct(t, end, ","))
							break;
						else if (depth == 0 && Array.Exists(OrderByEndWords, w => Is(t, end, w)))
						{
							ended = true;
							break;
						}
					}
					bool hasNulls = false;
					for (int j = item; j < end; j++)
						if (Is(t, j, "NULLS"))
							hasNulls = true;
					if (!hasNulls && end > item)
					{
						bool descending = Is(t, end - 1, "DESC");
						t.Insert(end, Word(descending ? "LAST" : "FIRST"));
						t.Insert(end, Word("NULLS"));
						end += 2;
					}
					if (ended || end >= t.Count)
						break;
					item = end + 1;
				}
			}
		}

		#endregion
	}
}
