// Stand-in for SQL Server Compact's SQL dialect: the one place where the SQL the code sends is read
// into SQLite's dialect (a small token rewriter plus SQLite functions), where the
// INFORMATION_SCHEMA views are supplied, and where values are put in the form SQLite stores.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeSql
    {
        // ---- values ----------------------------------------------------------------------

        // Dates are stored as text "yyyy-MM-dd HH:mm:ss[.fff]", which compares in date order and
        // reads back as DateTime from a DATETIME column; booleans as 1/0.
        internal static object ToStorage(object value, DbType type)
        {
            if (value == null || value is DBNull) return value;
            if (value is DateTime) return FormatDate((DateTime)value);
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Guid) return ((Guid)value).ToString().ToUpperInvariant();
            DateTime d;
            if (type == DbType.DateTime && value is string && IsDateText((string)value, out d)) return FormatDate(d);
            if (type == DbType.Boolean && value is string)
            {
                bool b;
                if (bool.TryParse((string)value, out b)) return b ? 1L : 0L;
            }
            return value;
        }

        internal static DbType StorageType(object v)
        {
            if (v is string) return DbType.String;
            if (v is long || v is int || v is short || v is byte || v is sbyte || v is ushort || v is uint) return DbType.Int64;
            if (v is decimal) return DbType.Decimal;
            if (v is double || v is float) return DbType.Double;
            if (v is byte[]) return DbType.Binary;
            return DbType.String;
        }

        internal static string FormatDate(DateTime d)
        {
            return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{1,2}-\d{1,2}( \d{1,2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$");

        // A text that reads as a date (e.g. '2024-3-5' or '2024-03-05 10:00:00').
        internal static bool IsDateText(string s, out DateTime d)
        {
            d = DateTime.MinValue;
            return s != null && s.Length <= 27 && DateText.IsMatch(s)
                && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        // A date argument of a date function: a date text, or a number of days after 1900-01-01.
        internal static DateTime? ToDate(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime) return (DateTime)v;
            if (v is long || v is double || v is int || v is decimal) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v));
            DateTime d;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            double n;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) return new DateTime(1900, 1, 1).AddDays(n);
            return null;
        }

        // ---- connection set-up ------------------------------------------------------------

        private static bool registered;

        // SQLite functions for the SQL Server Compact ones; registered once, before a connection opens.
        internal static void Register()
        {
            if (registered) return;
            registered = true;
            foreach (var t in new[] { typeof(GetDateFunction), typeof(NewIdFunction), typeof(DateAddFunction), typeof(DateDiffFunction),
                                      typeof(DatePartFunction), typeof(YearFunction), typeof(MonthFunction), typeof(DayFunction), typeof(DateCastFunction) })
                SqliteFunction.RegisterFunction(t);
        }

        // The INFORMATION_SCHEMA views, as temporary views over SQLite's own catalogue.
        private static readonly string[] SchemaViews =
        {
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_TABLES] AS
              SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME,
                     CASE m.type WHEN 'view' THEN 'VIEW' ELSE 'TABLE' END AS TABLE_TYPE
              FROM main.sqlite_master m WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite\_%' ESCAPE '\'",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_VIEWS] AS
              SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME, m.sql AS VIEW_DEFINITION
              FROM main.sqlite_master m WHERE m.type = 'view'",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_COLUMNS] AS
              SELECT TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_HASDEFAULT, COLUMN_DEFAULT,
                     IS_NULLABLE, DATA_TYPE,
                     CASE WHEN DATA_TYPE IN ('nvarchar','nchar','varchar','char','binary','varbinary') AND instr(T,'(') > 0
                          THEN CAST(substr(T, instr(T,'(') + 1) AS INTEGER)
                          WHEN DATA_TYPE IN ('ntext','text','image') THEN 536870911 END AS CHARACTER_MAXIMUM_LENGTH,
                     CASE WHEN DATA_TYPE IN ('numeric','decimal') AND instr(T,'(') > 0
                          THEN CAST(substr(T, instr(T,'(') + 1) AS INTEGER) END AS NUMERIC_PRECISION,
                     CASE WHEN DATA_TYPE IN ('numeric','decimal') AND instr(T,',') > 0
                          THEN CAST(substr(T, instr(T,',') + 1) AS INTEGER) END AS NUMERIC_SCALE,
                     AUTOINC_SEED, AUTOINC_INCREMENT
              FROM (SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME, c.name AS COLUMN_NAME,
                           c.cid + 1 AS ORDINAL_POSITION, c.dflt_value IS NOT NULL AS COLUMN_HASDEFAULT, c.dflt_value AS COLUMN_DEFAULT,
                           CASE WHEN c.[notnull] OR c.pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
                           lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) AS DATA_TYPE, c.type AS T,
                           CASE WHEN c.pk = 1 AND upper(c.type) = 'INTEGER' THEN 1 END AS AUTOINC_SEED,
                           CASE WHEN c.pk = 1 AND upper(c.type) = 'INTEGER' THEN 1 END AS AUTOINC_INCREMENT
                    FROM main.sqlite_master m JOIN pragma_table_info(m.name) c
                    WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite\_%' ESCAPE '\')",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_INDEXES] AS
              SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME, il.name AS INDEX_NAME,
                     il.origin = 'pk' AS PRIMARY_KEY, il.[unique] AS [UNIQUE], 0 AS [CLUSTERED],
                     ii.seqno + 1 AS ORDINAL_POSITION, ii.name AS COLUMN_NAME
              FROM main.sqlite_master m JOIN pragma_index_list(m.name) il JOIN pragma_index_info(il.name) ii
              WHERE m.type = 'table'
              UNION ALL
              SELECT NULL, NULL, m.name, 'PK_' || m.name, 1, 1, 0, c.pk, c.name
              FROM main.sqlite_master m JOIN pragma_table_info(m.name) c
              WHERE m.type = 'table' AND c.pk > 0 AND m.name NOT LIKE 'sqlite\_%' ESCAPE '\'
                AND NOT EXISTS (SELECT 1 FROM pragma_index_list(m.name) x WHERE x.origin = 'pk')",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_TABLE_CONSTRAINTS] AS
              SELECT DISTINCT NULL AS CONSTRAINT_CATALOG, NULL AS CONSTRAINT_SCHEMA, INDEX_NAME AS CONSTRAINT_NAME,
                     NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, TABLE_NAME,
                     CASE WHEN PRIMARY_KEY THEN 'PRIMARY KEY' ELSE 'UNIQUE' END AS CONSTRAINT_TYPE
              FROM temp.[INFORMATION_SCHEMA_INDEXES] WHERE PRIMARY_KEY OR [UNIQUE]
              UNION ALL
              SELECT DISTINCT NULL, NULL, 'FK_' || m.name || '_' || f.id, NULL, NULL, m.name, 'FOREIGN KEY'
              FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_KEY_COLUMN_USAGE] AS
              SELECT NULL AS CONSTRAINT_CATALOG, NULL AS CONSTRAINT_SCHEMA, INDEX_NAME AS CONSTRAINT_NAME,
                     NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION
              FROM temp.[INFORMATION_SCHEMA_INDEXES] WHERE PRIMARY_KEY OR [UNIQUE]
              UNION ALL
              SELECT NULL, NULL, 'FK_' || m.name || '_' || f.id, NULL, NULL, m.name, f.[from], f.seq + 1
              FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
            @"CREATE TEMP VIEW [INFORMATION_SCHEMA_REFERENTIAL_CONSTRAINTS] AS
              SELECT DISTINCT NULL AS CONSTRAINT_CATALOG, NULL AS CONSTRAINT_SCHEMA, 'FK_' || m.name || '_' || f.id AS CONSTRAINT_NAME,
                     m.name AS CONSTRAINT_TABLE_NAME, NULL AS UNIQUE_CONSTRAINT_CATALOG, NULL AS UNIQUE_CONSTRAINT_SCHEMA,
                     'PK_' || f.[table] AS UNIQUE_CONSTRAINT_NAME, f.[table] AS UNIQUE_CONSTRAINT_TABLE_NAME,
                     f.on_update AS UPDATE_RULE, f.on_delete AS DELETE_RULE
              FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table' AND f.seq = 0",
        };

        // After opening: foreign keys enforced as SQL Server Compact does, and the schema views.
        internal static void Prepare(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_keys = ON";
                cmd.ExecuteNonQuery();
                // The constraint names these views report are SQLite's index names or are built
                // from PK_ or FK_ plus the table name and key number, so they need not match the
                // names given in CONSTRAINT clauses, which SQL Server Compact reports.
                foreach (string view in SchemaViews)
                {
                    cmd.CommandText = view;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ---- the rewriter -----------------------------------------------------------------

        private enum TokenKind { Space, Str, Ident, Word, Num, Param, Sym }

        private sealed class Tok
        {
            public TokenKind Kind;
            public string Text;
            public Tok(TokenKind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public bool IsSym(string s) { return Kind == TokenKind.Sym && Text == s; }
            public override string ToString() { return Text; }
        }

        private static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    list.Add(new Tok(TokenKind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    list.Add(new Tok(TokenKind.Space, " "));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    list.Add(new Tok(TokenKind.Space, " "));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'' && (i == 0 || !IsWordChar(sql[i - 1]))))
                {
                    // N'...' is read as '...': SQLite's text is Unicode already.
                    if (c != '\'') i++;
                    int q = i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') i += 2; else { i++; break; } }
                        else i++;
                    }
                    list.Add(new Tok(TokenKind.Str, sql.Substring(q, i - q)));
                }
                else if (c == '[')
                {
                    int end = sql.IndexOf(']', i + 1);
                    while (end >= 0 && end + 1 < n && sql[end + 1] == ']') end = sql.IndexOf(']', end + 2);
                    i = end < 0 ? n : end + 1;
                    list.Add(new Tok(TokenKind.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '"')
                {
                    int end = sql.IndexOf('"', i + 1);
                    i = end < 0 ? n : end + 1;
                    list.Add(new Tok(TokenKind.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && (IsWordChar(sql[i]) || sql[i] == '@')) i++;
                    list.Add(new Tok(TokenKind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    // a number ends where its digits do (0AND reads as 0 AND, as SQL Server reads it);
                    // 0x... binary and 1E5 exponents stay whole
                    if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(sql[i])) i++; }
                    else
                    {
                        while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                        if (i + 1 < n && (sql[i] == 'e' || sql[i] == 'E') && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < n && char.IsDigit(sql[i + 2]))))
                            for (i += 2; i < n && char.IsDigit(sql[i]); ) i++;
                    }
                    list.Add(new Tok(TokenKind.Num, sql.Substring(start, i - start)));
                    if (i < n && IsWordChar(sql[i])) list.Add(new Tok(TokenKind.Space, " "));
                }
                else if (IsWordChar(c))
                {
                    while (i < n && IsWordChar(sql[i])) i++;
                    list.Add(new Tok(TokenKind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||") i += 2; else i++;
                    list.Add(new Tok(TokenKind.Sym, sql.Substring(start, i - start)));
                }
            }
            return list;
        }

        private static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$'; }

        // The next (or previous) token that is not white space.
        private static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].Kind == TokenKind.Space) i++; return i; }
        private static int Prev(List<Tok> t, int i) { i--; while (i >= 0 && t[i].Kind == TokenKind.Space) i--; return i; }
        private static bool At(List<Tok> t, int i, string word) { return i >= 0 && i < t.Count && t[i].Is(word); }
        private static bool AtSym(List<Tok> t, int i, string sym) { return i >= 0 && i < t.Count && t[i].IsSym(sym); }

        // The index of the ')' closing the '(' at i.
        private static int Close(List<Tok> t, int i)
        {
            int depth = 0;
            for (int j = i; j < t.Count; j++)
            {
                if (t[j].IsSym("(")) depth++;
                else if (t[j].IsSym(")") && --depth == 0) return j;
            }
            return t.Count;
        }

        private static readonly HashSet<string> DateTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "datetime", "date", "smalldatetime", "datetime2" };
        private static readonly HashSet<string> Compare = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=" };

        // Reads SQL Server Compact SQL as SQLite SQL.
        internal static string Translate(string sql, SqliteConnection connection)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            var t = Tokenize(sql);

            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.Kind == TokenKind.Str)
                {
                    DateTime d;
                    string inner = k.Text.Length >= 2 ? k.Text.Substring(1, k.Text.Length - 2) : "";
                    // Every literal that reads as a date is rewritten to the stored date form,
                    // also where it goes into a text column: '2024-3-5' written to an nvarchar
                    // column is stored as '2024-03-05 00:00:00', where SQL Server Compact keeps
                    // the text as written.
                    if (IsDateText(inner, out d)) k.Text = "'" + FormatDate(d) + "'";
                    // bit compared with 'TRUE' / 'FALSE'
                    int p = Prev(t, i);
                    if (p >= 0 && t[p].Kind == TokenKind.Sym && Compare.Contains(t[p].Text))
                    {
                        if (inner.Equals("true", StringComparison.OrdinalIgnoreCase)) k.Text = "1";
                        else if (inner.Equals("false", StringComparison.OrdinalIgnoreCase)) k.Text = "0";
                    }
                }
                else if (k.Kind == TokenKind.Param && k.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    k.Kind = TokenKind.Word; k.Text = "last_insert_rowid()";
                }
                else if (k.IsSym("+"))
                {
                    // string concatenation: + next to a text literal
                    int p = Prev(t, i), q = Next(t, i);
                    // Only a + beside a quoted literal becomes ||; two text columns joined with +
                    // stay an addition in SQLite, which turns text that is not a number into 0,
                    // where SQL Server Compact concatenates them.
                    if ((p >= 0 && t[p].Kind == TokenKind.Str && t[p].Text.StartsWith("'")) || (q < t.Count && t[q].Kind == TokenKind.Str && t[q].Text.StartsWith("'")))
                        k.Text = "||";
                }
                else if (k.Kind == TokenKind.Word)
                {
                    int q = Next(t, i);
                    bool call = AtSym(t, q, "(");
                    if (call && k.Is("ISNULL")) k.Text = "IFNULL";
                    else if (call && (k.Is("DATEADD") || k.Is("DATEDIFF") || k.Is("DATEPART")))
                    {
                        int a = Next(t, q);
                        if (a < t.Count && t[a].Kind == TokenKind.Word) { t[a].Kind = TokenKind.Str; t[a].Text = "'" + t[a].Text + "'"; }
                    }
                    else if (call && k.Is("CAST"))
                    {
                        int close = Close(t, q), type = Prev(t, close), asWord = Prev(t, type);
                        // Only CASTs to a date type are rewritten; other CASTs go to SQLite as
                        // written, and SQLite's CAST turns text that is not a number into 0 where
                        // SQL Server Compact raises a conversion error.
                        if (close < t.Count && type > q && t[type].Kind == TokenKind.Word && DateTypes.Contains(t[type].Text) && At(t, asWord, "AS"))
                        {
                            k.Text = "CE_DATETIME";
                            for (int j = asWord; j < close; j++) t[j].Text = "";
                        }
                    }
                    else if (k.Is("INFORMATION_SCHEMA") && AtSym(t, q, "."))
                    {
                        int v = Next(t, q);
                        if (v < t.Count && (t[v].Kind == TokenKind.Word || t[v].Kind == TokenKind.Ident))
                        {
                            k.Kind = TokenKind.Ident;
                            k.Text = "temp.[INFORMATION_SCHEMA_" + t[v].Text.Trim('[', ']', '"').ToUpperInvariant() + "]";
                            for (int j = i + 1; j <= v; j++) t[j].Text = "";
                        }
                    }
                    else if (k.Is("TOP") && (At(t, Prev(t, i), "SELECT") || At(t, Prev(t, i), "DISTINCT") || At(t, Prev(t, i), "ALL")))
                        Top(t, i);
                }
            }

            NestedJoins(t);
            Statements(t, connection);

            var sb = new StringBuilder(sql.Length + 16);
            foreach (Tok k in t) sb.Append(k.Text);
            return sb.ToString();
        }

        // SELECT TOP n / TOP (n) ... -> SELECT ... LIMIT n, the LIMIT closing that SELECT.
        private static void Top(List<Tok> t, int i)
        {
            int a = Next(t, i), last;
            string count;
            if (AtSym(t, a, "("))
            {
                last = Close(t, a);
                var sb = new StringBuilder();
                for (int j = a + 1; j < last && j < t.Count; j++) sb.Append(t[j].Text);
                count = sb.ToString().Trim();
            }
            else
            {
                last = a;
                count = a < t.Count ? t[a].Text : "";
            }
            if (last >= t.Count) return;
            for (int j = i; j <= last; j++) t[j].Text = "";
            // the end of this SELECT: ')' leaving its level, ';', a set operator at its level, or the end
            int depth = 0, end = t.Count;
            for (int j = last + 1; j < t.Count; j++)
            {
                if (t[j].IsSym("(")) depth++;
                else if (t[j].IsSym(")")) { if (depth == 0) { end = j; break; } depth--; }
                else if (depth == 0 && (t[j].IsSym(";") || t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT"))) { end = j; break; }
            }
            t.Insert(end, new Tok(TokenKind.Word, " LIMIT " + count + " "));
        }

        // A JOIN B JOIN C ON c2 ON c1 (the ONs closing the inner joins first) -> A JOIN (B JOIN C ON c2) ON c1.
        // A JOIN met while an earlier JOIN of the same level still waits for its ON nests in its right side.
        private static void NestedJoins(List<Tok> t)
        {
            var open = new List<List<int[]>> { new List<int[]>() }; // per level: {right side start, nested}
            for (int i = 0; i < t.Count; i++)
            {
                List<int[]> level = open[open.Count - 1];
                if (t[i].IsSym("(")) open.Add(new List<int[]>());
                else if (t[i].IsSym(")")) { if (open.Count > 1) open.RemoveAt(open.Count - 1); }
                else if (t[i].Is("JOIN") && !At(t, Prev(t, i), "CROSS"))
                {
                    if (level.Count > 0) level[level.Count - 1][1] = 1;
                    level.Add(new[] { Next(t, i), 0 });
                }
                else if (t[i].Is("ON") && level.Count > 0)
                {
                    int[] join = level[level.Count - 1];
                    level.RemoveAt(level.Count - 1);
                    if (join[1] == 1 && join[0] < t.Count) { t[join[0]].Text = "(" + t[join[0]].Text; t[i].Text = ") " + t[i].Text; }
                }
                else if (t[i].Is("SELECT") || t[i].Is("WHERE") || t[i].Is("GROUP") || t[i].Is("ORDER") || t[i].Is("UNION")) level.Clear();
            }
        }

        // Statement forms: DELETE without FROM, INSERT with DEFAULT values, identity reseed.
        private static void Statements(List<Tok> t, SqliteConnection connection)
        {
            int s = Next(t, -1);
            while (s < t.Count)
            {
                int e = s;
                int depth = 0;
                while (e < t.Count && !(depth == 0 && t[e].IsSym(";")))
                {
                    if (t[e].IsSym("(")) depth++;
                    else if (t[e].IsSym(")")) depth--;
                    e++;
                }
                if (t[s].Is("DELETE"))
                {
                    int a = Next(t, s);
                    if (a < e && !t[a].Is("FROM")) t[s].Text += " FROM";
                }
                else if (t[s].Is("INSERT"))
                    InsertDefaults(t, s, e);
                else if (t[s].Is("ALTER"))
                    Reseed(t, s, e, connection);
                s = Next(t, e);
            }
        }

        // INSERT INTO T (a,b) VALUES (DEFAULT, 1) -> INSERT INTO T (b) VALUES (1);
        // INSERT INTO T () VALUES () -> INSERT INTO T DEFAULT VALUES.
        private static void InsertDefaults(List<Tok> t, int s, int e)
        {
            int open = -1;
            for (int j = s; j < e; j++) if (t[j].IsSym("(")) { open = j; break; }
            if (open < 0) return;
            int close = Close(t, open);
            int values = Next(t, close);
            if (!At(t, values, "VALUES")) return;
            int vOpen = Next(t, values);
            if (!AtSym(t, vOpen, "(")) return;
            int vClose = Close(t, vOpen);
            if (vClose >= e) return;
            var cols = Split(t, open, close);
            var vals = Split(t, vOpen, vClose);
            if (cols.Count != vals.Count) return;
            bool any = cols.Count == 0;
            var keptCols = new List<string>();
            var keptVals = new List<string>();
            for (int j = 0; j < vals.Count; j++)
            {
                if (vals[j].Trim().Equals("DEFAULT", StringComparison.OrdinalIgnoreCase)) { any = true; continue; }
                keptCols.Add(cols[j]);
                keptVals.Add(vals[j]);
            }
            if (!any) return;
            for (int j = open; j <= vClose; j++) t[j].Text = "";
            t[open].Text = keptCols.Count == 0 ? " DEFAULT VALUES" : " (" + string.Join(",", keptCols) + ") VALUES (" + string.Join(",", keptVals) + ")";
        }

        // The parts of a parenthesised list, split at its top-level commas.
        private static List<string> Split(List<Tok> t, int open, int close)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            int depth = 0;
            bool any = false;
            for (int j = open + 1; j < close; j++)
            {
                if (t[j].IsSym("(")) depth++;
                else if (t[j].IsSym(")")) depth--;
                if (depth == 0 && t[j].IsSym(",")) { parts.Add(sb.ToString()); sb.Clear(); continue; }
                if (t[j].Kind != TokenKind.Space) any = true;
                sb.Append(t[j].Text);
            }
            if (any || parts.Count > 0) parts.Add(sb.ToString());
            return parts;
        }

        // ALTER TABLE T ALTER COLUMN C IDENTITY (1,1): numbering starts again after the rows left.
        private static void Reseed(List<Tok> t, int s, int e, SqliteConnection connection)
        {
            int a = Next(t, s);
            if (!At(t, a, "TABLE")) return;
            int name = Next(t, a);
            int alter = Next(t, name);
            if (!At(t, alter, "ALTER")) return;
            bool identity = false;
            for (int j = alter; j < e; j++) if (t[j].Is("IDENTITY")) identity = true;
            if (!identity || name >= e) return;
            string table = t[name].Text.Trim('[', ']', '"').Replace("'", "''");
            bool hasSequence;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = 'sqlite_sequence'";
                hasSequence = Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
            for (int j = s; j < e; j++) t[j].Text = "";
            // The seed and increment written in IDENTITY (…) are ignored: numbering goes on after
            // the highest rowid left rather than at the given seed with the given step as in SQL
            // Server Compact, and without an sqlite_sequence table the statement becomes SELECT 0
            // and changes nothing.
            t[s].Text = hasSequence ? "DELETE FROM sqlite_sequence WHERE name = '" + table + "'" : "SELECT 0";
        }

        // ---- functions --------------------------------------------------------------------

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDateFunction : SqliteFunction
        {
            /// <summary>
            /// GETDATE gives text in the stored date form, not a datetime value as in SQL Server
            /// Compact.
            /// </summary>
            public override object Invoke(object[] args) { return FormatDate(DateTime.Now); }
        }

        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class NewIdFunction : SqliteFunction
        {
            /// <summary>
            /// NEWID gives upper-case text rather than a uniqueidentifier value.
            /// </summary>
            public override object Invoke(object[] args) { return Guid.NewGuid().ToString().ToUpperInvariant(); }
        }

        [SqliteFunction(Name = "CE_DATETIME", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class DateCastFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = ToDate(args[0]);
                // Text that does not read as a date gives NULL here, where SQL Server Compact
                // raises a conversion error.
                return d.HasValue ? (object)FormatDate(d.Value) : DBNull.Value;
            }
        }

        private static string Part(object p)
        {
            switch (Convert.ToString(p, CultureInfo.InvariantCulture).Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new ArgumentException("Unknown date part: " + p);
            }
        }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAddFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = ToDate(args[2]);
                if (!d.HasValue || args[1] == null || args[1] is DBNull) return DBNull.Value;
                int number = (int)Math.Truncate(Convert.ToDouble(args[1], CultureInfo.InvariantCulture));
                DateTime r;
                switch (Part(args[0]))
                {
                    case "year": r = d.Value.AddYears(number); break;
                    case "quarter": r = d.Value.AddMonths(3 * number); break;
                    case "month": r = d.Value.AddMonths(number); break;
                    case "week": r = d.Value.AddDays(7 * number); break;
                    case "hour": r = d.Value.AddHours(number); break;
                    case "minute": r = d.Value.AddMinutes(number); break;
                    case "second": r = d.Value.AddSeconds(number); break;
                    case "millisecond": r = d.Value.AddMilliseconds(number); break;
                    default: r = d.Value.AddDays(number); break;
                }
                return FormatDate(r);
            }
        }

        // Counts the boundaries of the given part crossed between the two dates.
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiffFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? a = ToDate(args[1]), b = ToDate(args[2]);
                if (!a.HasValue || !b.HasValue) return DBNull.Value;
                DateTime x = a.Value, y = b.Value;
                switch (Part(args[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3);
                    case "month": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                    case "hour": return (long)Math.Floor((Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)).TotalHours);
                    case "minute": return (long)Math.Floor((Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)).TotalMinutes);
                    case "second": return (long)Math.Floor((Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)).TotalSeconds);
                    case "millisecond": return (long)(y - x).TotalMilliseconds;
                    default: return (long)(y.Date - x.Date).Days;
                }
            }
            private static DateTime Trunc(DateTime d, long ticks) { return new DateTime(d.Ticks - d.Ticks % ticks); }
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class DatePartFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? v = ToDate(args[1]);
                if (!v.HasValue) return DBNull.Value;
                DateTime d = v.Value;
                switch (Part(args[0]))
                {
                    case "year": return (long)d.Year;
                    case "quarter": return (long)((d.Month - 1) / 3 + 1);
                    case "month": return (long)d.Month;
                    case "dayofyear": return (long)d.DayOfYear;
                    case "week": return (long)((d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1);
                    case "weekday": return (long)((int)d.DayOfWeek + 1);
                    case "hour": return (long)d.Hour;
                    case "minute": return (long)d.Minute;
                    case "second": return (long)d.Second;
                    case "millisecond": return (long)d.Millisecond;
                    default: return (long)d.Day;
                }
            }
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class YearFunction : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = ToDate(args[0]); return d.HasValue ? (object)(long)d.Value.Year : DBNull.Value; }
        }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class MonthFunction : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = ToDate(args[0]); return d.HasValue ? (object)(long)d.Value.Month : DBNull.Value; }
        }

        [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class DayFunction : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = ToDate(args[0]); return d.HasValue ? (object)(long)d.Value.Day : DBNull.Value; }
        }
    }
}
