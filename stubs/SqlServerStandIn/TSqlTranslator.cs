// Stand-in for SQL Server on MariaDB: rewrites the T-SQL the application and EF6's SQL Server
// generator send (and the CREATE TABLE / INSERT forms of App_Data/*.sql) into MariaDB SQL.
// A token and parenthesis-group rewriter, not a full parser.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Translates T-SQL text into MariaDB SQL.</summary>
    public static class TSqlTranslator
    {
        #region tokens

        private enum Kind { Space, Comment, Str, Ident, QuotedIdent, Number, Param, Punct, Group, Raw }

        private sealed class Node
        {
            public Kind Kind;
            public string Text;          // for Group: unused
            public List<Node> Children;  // for Group

            public Node(Kind kind, string text) { Kind = kind; Text = text; }

            public static Node Group(List<Node> children) { return new Node(Kind.Group, null) { Children = children }; }

            public bool IsWord(string word)
            {
                return Kind == Kind.Ident && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }

            public bool IsPunct(string p) { return Kind == Kind.Punct && Text == p; }

            public bool Trivia { get { return Kind == Kind.Space || Kind == Kind.Comment; } }

            /// <summary>Identifier name without quotes (for Ident and QuotedIdent).</summary>
            public string Name
            {
                get
                {
                    if (Kind == Kind.QuotedIdent) return Text.Substring(1, Text.Length - 2);
                    return Text;
                }
            }
        }

        private static List<Node> Tokenize(string sql)
        {
            var list = new List<Node>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    list.Add(new Node(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    list.Add(new Node(Kind.Comment, sql.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    list.Add(new Node(Kind.Comment, sql.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    // T-SQL string: '' is a quote inside; N'..' is a Unicode string.
                    if (c != '\'') i++;
                    i++;
                    var sb = new StringBuilder();
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append("''"); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i]);
                        i++;
                    }
                    // body kept in T-SQL form; rendered for MariaDB (backslashes doubled) below
                    list.Add(new Node(Kind.Str, sb.ToString()));
                }
                else if (c == '[')
                {
                    int end = sql.IndexOf(']', i + 1);
                    i = end < 0 ? n : end + 1;
                    list.Add(new Node(Kind.QuotedIdent, sql.Substring(start, i - start)));
                }
                else if (c == '"' || c == '`')
                {
                    int end = sql.IndexOf(c, i + 1);
                    i = end < 0 ? n : end + 1;
                    list.Add(new Node(Kind.QuotedIdent, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    list.Add(new Node(Kind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < n && (sql[j] == '+' || sql[j] == '-')) j++;
                        if (j < n && char.IsDigit(sql[j])) { i = j; while (i < n && char.IsDigit(sql[i])) i++; }
                    }
                    list.Add(new Node(Kind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    list.Add(new Node(Kind.Ident, sql.Substring(start, i - start)));
                }
                else
                {
                    // two-character operators kept together
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>")
                    {
                        i += 2;
                        list.Add(new Node(Kind.Punct, two));
                    }
                    else
                    {
                        i++;
                        list.Add(new Node(Kind.Punct, c.ToString()));
                    }
                }
            }
            return list;
        }

        /// <summary>Nests tokens into parenthesis groups.</summary>
        private static List<Node> Nest(List<Node> tokens)
        {
            var stack = new Stack<List<Node>>();
            var current = new List<Node>();
            foreach (var t in tokens)
            {
                if (t.IsPunct("("))
                {
                    stack.Push(current);
                    current = new List<Node>();
                }
                else if (t.IsPunct(")") && stack.Count > 0)
                {
                    var g = Node.Group(current);
                    current = stack.Pop();
                    current.Add(g);
                }
                else
                {
                    current.Add(t);
                }
            }
            while (stack.Count > 0)
            {
                var g = Node.Group(current);
                current = stack.Pop();
                current.Add(g);
            }
            return current;
        }

        private static void Render(List<Node> nodes, StringBuilder sb)
        {
            foreach (var node in nodes) Render(node, sb);
        }

        private static void Render(Node node, StringBuilder sb)
        {
            switch (node.Kind)
            {
                case Kind.Group:
                    sb.Append('(');
                    Render(node.Children, sb);
                    sb.Append(')');
                    break;
                case Kind.Str:
                    // MariaDB treats backslash as an escape inside strings; T-SQL does not.
                    sb.Append('\'').Append(node.Text.Replace("\\", "\\\\")).Append('\'');
                    break;
                case Kind.QuotedIdent:
                    sb.Append('`').Append(node.Name.Replace("`", "``")).Append('`');
                    break;
                case Kind.Comment:
                    // dropped: MariaDB wants "-- " with a space, and a ';' added after a line comment would vanish
                    sb.Append(node.Text.StartsWith("--") ? "\n" : " ");
                    break;
                default:
                    sb.Append(node.Text);
                    break;
            }
        }

        private static string RenderText(List<Node> nodes)
        {
            var sb = new StringBuilder();
            Render(nodes, sb);
            return sb.ToString().Trim();
        }

        private static Node Raw(string text) { return new Node(Kind.Raw, text); }

        #endregion

        /// <summary>
        /// Translates one T-SQL batch. <paramref name="stringParams"/> names (without @) of parameters whose
        /// values are strings, so that <c>@a + @b</c> becomes CONCAT.
        /// </summary>
        public static string Translate(string sql, ICollection<string> stringParams = null)
        {
            if (string.IsNullOrWhiteSpace(sql)) return sql;
            var nodes = Nest(Tokenize(sql));
            var statements = SplitStatements(nodes);
            var output = new List<string>();
            foreach (var st in statements)
            {
                if (IsDroppedStatement(st)) continue;
                var tr = TranslateList(st, stringParams ?? new string[0], true);
                string text = RenderText(tr);
                if (text.Length > 0) output.Add(text);
            }
            return string.Join(";\n", output);
        }

        /// <summary>Splits a script on lines holding only GO (the batch separator of SQL Server tools).</summary>
        public static List<string> SplitBatches(string script)
        {
            var batches = new List<string>();
            var sb = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(line).Append('\n');
                }
            }
            if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
            return batches;
        }

        #region statements

        private static readonly string[] StatementStarts = { "INSERT", "UPDATE", "DELETE", "SELECT", "CREATE", "DROP", "ALTER", "SET", "DECLARE", "USE", "TRUNCATE", "IF", "PRINT" };

        /// <summary>
        /// Splits the top level into statements: on ';' and where T-SQL starts a new statement without one
        /// (EF's "INSERT ... VALUES (...) SELECT ..." or "UPDATE ... SELECT ...").
        /// </summary>
        private static List<List<Node>> SplitStatements(List<Node> nodes)
        {
            var result = new List<List<Node>>();
            var current = new List<Node>();
            string head = null;
            bool sawValues = false, sawSet = false;
            foreach (var node in nodes)
            {
                if (node.IsPunct(";"))
                {
                    result.Add(current);
                    current = new List<Node>();
                    head = null;
                    sawValues = false;
                    sawSet = false;
                    continue;
                }
                if (node.Kind == Kind.Ident)
                {
                    string word = node.Text.ToUpperInvariant();
                    if (head == null)
                    {
                        head = word;
                    }
                    else if (!AfterOn(current) && (word == "SET" ? (head != "UPDATE" || sawSet) : (StatementStarts.Contains(word) && word != "IF" && StartsNew(head, word, sawValues))))
                    {
                        // SET starts a statement except the one of UPDATE ... SET
                        result.Add(current);
                        current = new List<Node>();
                        head = word;
                        sawValues = false;
                        sawSet = false;
                    }
                    if (word == "VALUES") sawValues = true;
                    if (word == "SET" && head == "UPDATE") sawSet = true;
                }
                current.Add(node);
            }
            result.Add(current);
            return result.Where(s => s.Any(x => !x.Trivia)).ToList();
        }

        /// <summary>ON DELETE / ON UPDATE [SET NULL] of a foreign key.</summary>
        private static bool AfterOn(List<Node> current)
        {
            int p = PrevSignificant(current, current.Count);
            if (p < 0) return false;
            if (current[p].IsWord("ON")) return true;
            if (current[p].IsWord("DELETE") || current[p].IsWord("UPDATE"))
            {
                int pp = PrevSignificant(current, p);
                return pp >= 0 && current[pp].IsWord("ON");
            }
            return false;
        }

        private static bool StartsNew(string head, string word, bool sawValues)
        {
            switch (head)
            {
                case "INSERT": return word != "SELECT" || sawValues;
                case "UPDATE":
                case "DELETE": return true;
                case "SELECT": return word != "SELECT";
                case "CREATE":
                case "DROP":
                case "ALTER":
                case "USE":
                case "SET":
                case "DECLARE":
                case "PRINT":
                case "TRUNCATE": return word != "SELECT" || head == "USE" || head == "SET";
                default: return false;
            }
        }

        /// <summary>SQL Server session settings and batch commands with no meaning for MariaDB.</summary>
        private static bool IsDroppedStatement(List<Node> st)
        {
            var words = st.Where(x => !x.Trivia).Take(2).ToList();
            if (words.Count == 0) return true;
            // USE is dropped, so every statement runs against the database the connection opened,
            // not the one named. PRINT is dropped as well, so its message goes nowhere.
            if (words[0].IsWord("USE") || words[0].IsWord("PRINT")) return true;
            if (words[0].IsWord("SET") && words.Count > 1 && words[1].Kind == Kind.Ident)
            {
                string w = words[1].Text.ToUpperInvariant();
                return w == "IDENTITY_INSERT" || w == "ANSI_NULLS" || w == "QUOTED_IDENTIFIER" || w == "NOCOUNT"
                    || w == "ANSI_PADDING" || w == "ANSI_WARNINGS" || w == "ARITHABORT" || w == "XACT_ABORT";
            }
            return false;
        }

        #endregion

        #region list translation

        /// <summary>Translates one node list (a statement or the inside of a parenthesis group).</summary>
        private static List<Node> TranslateList(List<Node> input, ICollection<string> stringParams, bool statementLevel)
        {
            // 1. children first, then calls and single tokens
            var nodes = new List<Node>();
            for (int i = 0; i < input.Count; i++)
            {
                var node = input[i];
                if (node.Kind == Kind.Group)
                {
                    nodes.Add(Node.Group(TranslateList(node.Children, stringParams, false)));
                    continue;
                }
                if (node.Kind == Kind.Ident || node.Kind == Kind.QuotedIdent)
                {
                    // [dbo].[Table] / dbo.Table: MariaDB has no schema inside the database
                    int dot = NextSignificant(input, i);
                    if (node.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && dot >= 0 && input[dot].IsPunct(".")
                        && !(PrevSignificant(nodes, nodes.Count) >= 0 && nodes[PrevSignificant(nodes, nodes.Count)].IsPunct(".")))
                    {
                        i = dot;
                        continue;
                    }
                }
                if (node.Kind == Kind.Ident)
                {
                    int next = NextSignificant(input, i);
                    bool call = next >= 0 && input[next].Kind == Kind.Group;
                    bool afterDot = PrevSignificant(nodes, nodes.Count) >= 0 && nodes[PrevSignificant(nodes, nodes.Count)].IsPunct(".");
                    if (call && !afterDot && Calls.Contains(node.Text))
                    {
                        var args = SplitArgs(TranslateList(input[next].Children, stringParams, false));
                        var repl = TranslateCall(node.Text, args, input, i, statementLevel);
                        if (repl != null)
                        {
                            nodes.Add(repl);
                            i = next;
                            continue;
                        }
                    }
                }
                if (node.Kind == Kind.Param && node.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                {
                    nodes.Add(Raw("ROW_COUNT()"));
                    continue;
                }
                if (node.Kind == Kind.Param && node.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    nodes.Add(Raw("LAST_INSERT_ID()"));
                    continue;
                }
                nodes.Add(node);
            }

            // 2. clause-level rewrites
            if (statementLevel && IsCreateTable(nodes))
            {
                nodes = TranslateColumnTypes(nodes);
            }
            nodes = RewriteConcat(nodes, stringParams);
            nodes = RewriteSelectStar(nodes);
            nodes = RewriteDeleteFrom(nodes);
            nodes = RewriteOffsetFetch(nodes);
            nodes = RewriteTop(nodes);
            return nodes;
        }

        private static int NextSignificant(List<Node> nodes, int i)
        {
            for (int j = i + 1; j < nodes.Count; j++) if (!nodes[j].Trivia) return j;
            return -1;
        }

        private static int PrevSignificant(List<Node> nodes, int i)
        {
            for (int j = i - 1; j >= 0; j--) if (!nodes[j].Trivia) return j;
            return -1;
        }

        /// <summary>Splits a group's (translated) content on top-level commas.</summary>
        private static List<List<Node>> SplitArgs(List<Node> nodes)
        {
            var args = new List<List<Node>>();
            var cur = new List<Node>();
            foreach (var n in nodes)
            {
                if (n.IsPunct(",")) { args.Add(cur); cur = new List<Node>(); }
                else cur.Add(n);
            }
            if (cur.Count > 0 || args.Count > 0) args.Add(cur);
            return args;
        }

        #endregion

        #region functions

        private static readonly HashSet<string> Calls = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GETDATE", "CURRENT_TIMESTAMP", "SYSDATETIME", "GETUTCDATE", "SYSUTCDATETIME", "SCOPE_IDENTITY", "IDENT_CURRENT",
            "NEWID", "ISNULL", "LEN", "DATALENGTH", "CHARINDEX", "DATEADD", "DATEDIFF", "DATEPART", "CONVERT", "TRY_CONVERT",
            "CAST", "TRY_CAST", "IDENTITY", "SQUARE", "COUNT_BIG"
        };

        private static Node TranslateCall(string name, List<List<Node>> args, List<Node> input, int index, bool statementLevel)
        {
            string fn = name.ToUpperInvariant();
            var a = args.Select(RenderText).ToList();
            switch (fn)
            {
                case "GETDATE":
                case "CURRENT_TIMESTAMP":
                    return a.Count == 0 ? Raw("NOW()") : null;
                case "SYSDATETIME":
                    // NOW(6) keeps microseconds. SQL Server's SYSDATETIME has 100-nanosecond
                    // precision, so the seventh fractional digit is lost.
                    return a.Count == 0 ? Raw("NOW(6)") : null;
                case "GETUTCDATE":
                    return a.Count == 0 ? Raw("UTC_TIMESTAMP()") : null;
                case "SYSUTCDATETIME":
                    return a.Count == 0 ? Raw("UTC_TIMESTAMP(6)") : null;
                case "SCOPE_IDENTITY":
                case "IDENT_CURRENT":
                    // IDENT_CURRENT's table argument is ignored, and both functions become
                    // LAST_INSERT_ID(), the last value generated on this connection. SQL Server's
                    // IDENT_CURRENT gives the last identity of the named table from any session.
                    return Raw("LAST_INSERT_ID()");
                case "NEWID":
                    return a.Count == 0 ? Raw("UUID()") : null;
                case "ISNULL":
                    // SQL Server's ISNULL returns the type and length of its first argument, so a
                    // longer replacement is cut to that length. MariaDB's IFNULL does not cut it.
                    return a.Count == 2 ? Raw("IFNULL(" + a[0] + ", " + a[1] + ")") : null;
                case "LEN":
                    return a.Count == 1 ? Raw("CHAR_LENGTH(RTRIM(" + a[0] + "))") : null;
                case "DATALENGTH":
                    // LENGTH counts bytes in the column's MariaDB character set, for example one
                    // to four per character in utf8. SQL Server's DATALENGTH counts two bytes per
                    // nvarchar character.
                    return a.Count == 1 ? Raw("LENGTH(" + a[0] + ")") : null;
                case "CHARINDEX":
                    return a.Count >= 2 ? Raw("LOCATE(" + string.Join(", ", a) + ")") : null;
                case "DATEADD":
                    if (a.Count != 3) return null;
                    if (Unit(a[0]) == "MILLISECOND") return Raw("DATE_ADD(" + a[2] + ", INTERVAL (" + a[1] + ") * 1000 MICROSECOND)");
                    return Raw("DATE_ADD(" + a[2] + ", INTERVAL (" + a[1] + ") " + IntervalUnit(a[0]) + ")");
                case "DATEDIFF":
                    return a.Count == 3 ? Raw(DateDiff(a[0], a[1], a[2])) : null;
                case "DATEPART":
                    return a.Count == 2 ? Raw(DatePart(a[0], a[1])) : null;
                case "CONVERT":
                    return a.Count >= 2 ? Raw(Convert(args[0], a[1], a.Count > 2 ? a[2] : null)) : null;
                case "TRY_CONVERT":
                    // TRY_CONVERT is translated exactly like CONVERT. Nothing here returns NULL
                    // for a failed conversion the way SQL Server's TRY_CONVERT does.
                    return a.Count >= 2 ? Raw(Convert(args[0], a[1], a.Count > 2 ? a[2] : null)) : null;
                case "CAST":
                case "TRY_CAST":
                    // TRY_CAST is translated exactly like CAST, with no separate NULL-on-failure
                    // path.
                    return args.Count == 1 ? Raw(Cast(args[0])) : null;
                case "IDENTITY":
                    // column definition: INT IDENTITY(1,1) -> INT AUTO_INCREMENT
                    return Raw("AUTO_INCREMENT");
                case "COUNT_BIG":
                    return Raw("COUNT(" + string.Join(", ", a) + ")");
                case "SQUARE":
                    return a.Count == 1 ? Raw("POWER(" + a[0] + ", 2)") : null;
                default:
                    return null;
            }
        }

        private static string Unit(string unit)
        {
            switch (unit.Trim().Trim('\'', '`').ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "YEAR";
                case "quarter": case "qq": case "q": return "QUARTER";
                case "month": case "mm": case "m": return "MONTH";
                case "dayofyear": case "dy": case "y": return "DAYOFYEAR";
                case "day": case "dd": case "d": return "DAY";
                case "week": case "wk": case "ww": return "WEEK";
                case "weekday": case "dw": case "w": return "WEEKDAY";
                case "hour": case "hh": return "HOUR";
                case "minute": case "mi": case "n": return "MINUTE";
                case "second": case "ss": case "s": return "SECOND";
                case "millisecond": case "ms": return "MILLISECOND";
                case "microsecond": case "mcs": return "MICROSECOND";
                default: return unit.Trim().ToUpperInvariant();
            }
        }

        private static string IntervalUnit(string unit)
        {
            string u = Unit(unit);
            if (u == "DAYOFYEAR" || u == "WEEKDAY") return "DAY";
            return u;
        }

        /// <summary>SQL Server's DATEDIFF counts unit boundaries crossed between start and end.</summary>
        private static string DateDiff(string unit, string start, string end)
        {
            switch (Unit(unit))
            {
                case "YEAR":
                    return "(YEAR(" + end + ") - YEAR(" + start + "))";
                case "QUARTER":
                    return "((YEAR(" + end + ") * 4 + QUARTER(" + end + ")) - (YEAR(" + start + ") * 4 + QUARTER(" + start + ")))";
                case "MONTH":
                    return "((YEAR(" + end + ") * 12 + MONTH(" + end + ")) - (YEAR(" + start + ") * 12 + MONTH(" + start + ")))";
                case "DAY":
                case "DAYOFYEAR":
                    return "DATEDIFF(" + end + ", " + start + ")";
                case "WEEK":
                    return "FLOOR((TO_DAYS(" + end + ") - DAYOFWEEK(" + end + ") - TO_DAYS(" + start + ") + DAYOFWEEK(" + start + ")) / 7)";
                case "HOUR":
                    return "TIMESTAMPDIFF(HOUR, DATE_FORMAT(" + start + ", '%Y-%m-%d %H:00:00'), DATE_FORMAT(" + end + ", '%Y-%m-%d %H:00:00'))";
                case "MINUTE":
                    return "TIMESTAMPDIFF(MINUTE, DATE_FORMAT(" + start + ", '%Y-%m-%d %H:%i:00'), DATE_FORMAT(" + end + ", '%Y-%m-%d %H:%i:00'))";
                case "SECOND":
                    return "TIMESTAMPDIFF(SECOND, DATE_FORMAT(" + start + ", '%Y-%m-%d %H:%i:%s'), DATE_FORMAT(" + end + ", '%Y-%m-%d %H:%i:%s'))";
                case "MILLISECOND":
                    return "FLOOR(TIMESTAMPDIFF(MICROSECOND, " + start + ", " + end + ") / 1000)";
                default:
                    return "TIMESTAMPDIFF(" + Unit(unit) + ", " + start + ", " + end + ")";
            }
        }

        private static string DatePart(string unit, string value)
        {
            switch (Unit(unit))
            {
                case "YEAR": return "YEAR(" + value + ")";
                case "QUARTER": return "QUARTER(" + value + ")";
                case "MONTH": return "MONTH(" + value + ")";
                case "DAYOFYEAR": return "DAYOFYEAR(" + value + ")";
                case "DAY": return "DAYOFMONTH(" + value + ")";
                // With MariaDB's default week format, WEEK() gives 0 for the days before the
                // year's first Sunday. SQL Server's week part counts January 1 as week 1.
                case "WEEK": return "WEEK(" + value + ")";
                // DAYOFWEEK always numbers Sunday as 1. SQL Server's weekday part follows SET
                // DATEFIRST, so the two agree only when DATEFIRST is 7.
                case "WEEKDAY": return "DAYOFWEEK(" + value + ")";
                case "HOUR": return "HOUR(" + value + ")";
                case "MINUTE": return "MINUTE(" + value + ")";
                case "SECOND": return "SECOND(" + value + ")";
                case "MILLISECOND": return "FLOOR(MICROSECOND(" + value + ") / 1000)";
                default: return "EXTRACT(" + Unit(unit) + " FROM " + value + ")";
            }
        }

        /// <summary>CONVERT(type, value[, style]).</summary>
        private static string Convert(List<Node> typeNodes, string value, string style)
        {
            string type = RenderText(typeNodes).ToLowerInvariant().Replace(" ", "");
            bool stringType = type.StartsWith("varchar") || type.StartsWith("nvarchar") || type.StartsWith("char") || type.StartsWith("nchar");
            if (stringType && style != null)
            {
                string fmt = null;
                switch (style.Trim())
                {
                    case "20": case "120": fmt = "%Y-%m-%d %H:%i:%s"; break;
                    case "21": case "121": fmt = "%Y-%m-%d %H:%i:%s.%f"; break;
                    case "23": fmt = "%Y-%m-%d"; break;
                    case "102": fmt = "%Y.%m.%d"; break;
                    case "111": fmt = "%Y/%m/%d"; break;
                    case "112": fmt = "%Y%m%d"; break;
                    case "108": case "8": fmt = "%H:%i:%s"; break;
                }
                if (fmt != null)
                {
                    string formatted = "DATE_FORMAT(" + value + ", '" + fmt + "')";
                    int len = TypeLength(type);
                    return len > 0 ? "LEFT(" + formatted + ", " + len + ")" : formatted;
                }
            }
            // A style outside the listed ones is dropped, and so is any style on a non-string
            // target. The value then takes MariaDB's default text or type conversion instead of
            // SQL Server's styled format.
            return "CAST(" + value + " AS " + CastType(type) + ")";
        }

        private static int TypeLength(string type)
        {
            int open = type.IndexOf('(');
            int close = type.IndexOf(')');
            int len;
            if (open > 0 && close > open && int.TryParse(type.Substring(open + 1, close - open - 1), out len)) return len;
            return 0;
        }

        /// <summary>CAST(value AS type): the type follows the last top-level AS.</summary>
        private static string Cast(List<Node> inner)
        {
            int asIndex = -1;
            for (int i = 0; i < inner.Count; i++) if (inner[i].IsWord("AS")) asIndex = i;
            if (asIndex < 0) return "CAST(" + RenderText(inner) + ")";
            string value = RenderText(inner.Take(asIndex).ToList());
            string type = RenderText(inner.Skip(asIndex + 1).ToList()).ToLowerInvariant().Replace(" ", "");
            if (type == "bit")
            {
                if (value == "1" || value == "0") return value;
                // The CASE compares numerically. A string such as 'TRUE', which SQL Server casts
                // to bit 1, is compared as a number here instead.
                return "(CASE WHEN (" + value + ") IS NULL THEN NULL WHEN (" + value + ") <> 0 THEN 1 ELSE 0 END)";
            }
            return "CAST(" + value + " AS " + CastType(type) + ")";
        }

        private static string CastType(string type)
        {
            string baseType = type;
            string args = "";
            int open = type.IndexOf('(');
            if (open > 0) { baseType = type.Substring(0, open); args = type.Substring(open); }
            switch (baseType)
            {
                // Every integer type becomes SIGNED, MariaDB's 64-bit integer, so CAST or CONVERT
                // to int, smallint or tinyint gets no narrower range. CONVERT to bit also reaches
                // this line: CONVERT(bit, 5) gives 5, where SQL Server gives 1.
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit": return "SIGNED";
                case "decimal": case "numeric": return "DECIMAL" + args;
                case "money": case "smallmoney": return "DECIMAL(19,4)";
                case "float": case "real": return "DOUBLE";
                case "date": return "DATE";
                case "time": return "TIME";
                case "datetime": case "smalldatetime": return "DATETIME";
                // MariaDB's DATETIME stores no time-zone offset, so the offset part of a
                // datetimeoffset value is lost.
                case "datetime2": case "datetimeoffset": return "DATETIME(6)";
                case "uniqueidentifier": return "CHAR(36)";
                case "varbinary": case "binary": case "image": return "BINARY";
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext":
                    return args == "" || args == "(max)" ? "CHAR" : "CHAR" + args;
                default: return type.ToUpperInvariant();
            }
        }

        #endregion

        #region CREATE TABLE

        private static bool IsCreateTable(List<Node> nodes)
        {
            var words = nodes.Where(x => !x.Trivia).Take(2).ToList();
            return words.Count == 2 && words[0].IsWord("CREATE") && words[1].IsWord("TABLE");
        }

        /// <summary>Column types and table options of a CREATE TABLE statement.</summary>
        private static List<Node> TranslateColumnTypes(List<Node> nodes)
        {
            var result = new List<Node>();
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                if (node.Kind == Kind.Group)
                {
                    result.Add(Node.Group(TranslateColumnTypes(node.Children)));
                    continue;
                }
                if (node.Kind == Kind.Ident || node.Kind == Kind.QuotedIdent)
                {
                    string word = node.Name.ToUpperInvariant();
                    int next = NextSignificant(nodes, i);
                    bool hasArgs = next >= 0 && nodes[next].Kind == Kind.Group;
                    string args = hasArgs ? RenderText(nodes[next].Children).ToUpperInvariant().Replace(" ", "") : null;
                    bool isType = IsTypePosition(result);
                    if (isType)
                    {
                        string mapped = null;
                        switch (word)
                        {
                            // The national types map to the plain ones. Whether the column holds
                            // Unicode then depends on the table's MariaDB character set, not on
                            // the N prefix.
                            case "NVARCHAR":
                            case "VARCHAR":
                                if (args == "MAX") mapped = "LONGTEXT";
                                else if (args != null) { int len; mapped = int.TryParse(args, out len) && len > 4000 ? "MEDIUMTEXT" : "VARCHAR(" + args + ")"; }
                                break;
                            case "NCHAR":
                            case "CHAR":
                                mapped = args != null ? "CHAR(" + args + ")" : "CHAR(1)";
                                break;
                            case "NTEXT":
                            case "TEXT":
                                mapped = "LONGTEXT";
                                break;
                            case "BIT":
                                mapped = "TINYINT(1)";
                                break;
                            case "DATETIME":
                            case "SMALLDATETIME":
                                mapped = "DATETIME";
                                break;
                            case "DATETIME2":
                            case "DATETIMEOFFSET":
                                mapped = "DATETIME(6)";
                                break;
                            case "MONEY":
                                mapped = "DECIMAL(19,4)";
                                break;
                            case "UNIQUEIDENTIFIER":
                                mapped = "CHAR(36)";
                                break;
                            case "IMAGE":
                                mapped = "LONGBLOB";
                                break;
                            case "TINYINT":
                                // SQL Server's tinyint is 0..255
                                mapped = "TINYINT UNSIGNED";
                                break;
                            case "VARBINARY":
                                mapped = args == "MAX" ? "LONGBLOB" : null;
                                break;
                        }
                        if (mapped != null)
                        {
                            result.Add(Raw(mapped));
                            if (hasArgs) i = next;
                            continue;
                        }
                        if (node.Kind == Kind.QuotedIdent)
                        {
                            // [int], [decimal](18, 2): a type name is not quoted in MariaDB
                            result.Add(Raw(node.Name));
                            continue;
                        }
                    }
                    if (word == "CLUSTERED" || word == "NONCLUSTERED") continue;
                    // WITH (PAD_INDEX = OFF, ...), ON [PRIMARY], TEXTIMAGE_ON [PRIMARY]
                    if (word == "WITH" && hasArgs && RenderText(nodes[next].Children).ToUpperInvariant().Contains("="))
                    {
                        i = next;
                        continue;
                    }
                    if ((word == "ON" || word == "TEXTIMAGE_ON") && next >= 0 && nodes[next].Name.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase))
                    {
                        i = next;
                        continue;
                    }
                    // PRIMARY KEY (id ASC): ASC/DESC are accepted by MariaDB as well
                }
                result.Add(node);
            }
            return result;
        }

        /// <summary>A type follows a column name: start of a definition list item.</summary>
        private static bool IsTypePosition(List<Node> before)
        {
            int p = PrevSignificant(before, before.Count);
            if (p < 0) return false;
            if (before[p].Kind != Kind.Ident && before[p].Kind != Kind.QuotedIdent) return false;
            int pp = PrevSignificant(before, p);
            return pp < 0 || before[pp].IsPunct(",");
        }

        #endregion

        #region clause rewrites

        /// <summary>
        /// T-SQL string concatenation with +: a chain of operands joined by + where one operand is a string
        /// (literal or string-valued parameter) becomes CONCAT(...).
        /// </summary>
        private static List<Node> RewriteConcat(List<Node> nodes, ICollection<string> stringParams)
        {
            if (!nodes.Any(x => x.IsPunct("+"))) return nodes;
            var result = new List<Node>();
            int i = 0;
            while (i < nodes.Count)
            {
                int end;
                var operands = ReadChain(nodes, i, out end);
                if (operands != null && operands.Count > 1 && operands.Any(o => IsStringOperand(o, stringParams)))
                {
                    result.Add(Raw("CONCAT(" + string.Join(", ", operands.Select(RenderText)) + ")"));
                    i = end;
                }
                else
                {
                    result.Add(nodes[i]);
                    i++;
                }
            }
            return result;
        }

        /// <summary>Reads operand (+ operand)* starting at i; null when no operand starts there.</summary>
        private static List<List<Node>> ReadChain(List<Node> nodes, int i, out int end)
        {
            end = i;
            if (i > 0)
            {
                // only start a chain at an operand that does not follow '.' (qualified name) or another operand part
                int p = PrevSignificant(nodes, i);
                if (p >= 0 && (nodes[p].IsPunct(".") || nodes[p].IsPunct("+"))) return null;
            }
            int opEnd;
            var first = ReadOperand(nodes, i, out opEnd);
            if (first == null) return null;
            var operands = new List<List<Node>> { first };
            end = opEnd;
            while (true)
            {
                int plus = NextSignificantFrom(nodes, end);
                if (plus < 0 || !nodes[plus].IsPunct("+")) break;
                int start = NextSignificantFrom(nodes, plus + 1);
                if (start < 0) break;
                var op = ReadOperand(nodes, start, out opEnd);
                if (op == null) break;
                operands.Add(op);
                end = opEnd;
            }
            return operands;
        }

        private static int NextSignificantFrom(List<Node> nodes, int i)
        {
            for (int j = i; j < nodes.Count; j++) if (!nodes[j].Trivia) return j;
            return -1;
        }

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "ON", "JOIN", "INNER", "LEFT", "RIGHT",
            "OUTER", "CROSS", "AS", "ORDER", "BY", "GROUP", "HAVING", "UNION", "ALL", "SET", "VALUES", "INSERT", "INTO",
            "UPDATE", "DELETE", "CASE", "WHEN", "THEN", "ELSE", "END", "EXISTS", "BETWEEN", "DISTINCT", "TOP", "ESCAPE",
            "ASC", "DESC", "LIMIT", "OFFSET"
        };

        /// <summary>An operand: literal, parameter, (qualified) name, function call or parenthesised group.</summary>
        private static List<Node> ReadOperand(List<Node> nodes, int i, out int end)
        {
            end = i;
            if (i < 0 || i >= nodes.Count) return null;
            var n = nodes[i];
            var op = new List<Node>();
            if (n.Kind == Kind.Str || n.Kind == Kind.Number || n.Kind == Kind.Param || n.Kind == Kind.Raw || n.Kind == Kind.Group)
            {
                op.Add(n);
                end = i + 1;
                if (n.Kind == Kind.Raw || n.Kind == Kind.Group) return op;
                return op;
            }
            if ((n.Kind == Kind.Ident && !Keywords.Contains(n.Text)) || n.Kind == Kind.QuotedIdent)
            {
                op.Add(n);
                int j = i + 1;
                // a.b.c
                while (j + 1 < nodes.Count && nodes[j].IsPunct(".") && (nodes[j + 1].Kind == Kind.Ident || nodes[j + 1].Kind == Kind.QuotedIdent))
                {
                    op.Add(nodes[j]);
                    op.Add(nodes[j + 1]);
                    j += 2;
                }
                if (j < nodes.Count && nodes[j].Kind == Kind.Group)
                {
                    op.Add(nodes[j]);
                    j++;
                }
                end = j;
                return op;
            }
            return null;
        }

        private static bool IsStringOperand(List<Node> op, ICollection<string> stringParams)
        {
            if (op.Count != 1) return false;
            var n = op[0];
            if (n.Kind == Kind.Str) return true;
            if (n.Kind == Kind.Param && !n.Text.StartsWith("@@"))
            {
                string name = n.Text.Substring(1);
                return stringParams.Contains(name);
            }
            if (n.Kind == Kind.Raw) return n.Text.StartsWith("CONCAT(") || n.Text.StartsWith("DATE_FORMAT(") || n.Text.StartsWith("LEFT(DATE_FORMAT(");
            return false;
        }

        /// <summary>
        /// "SELECT ROW_NUMBER() OVER (...) AS rownumber, * FROM t": MariaDB takes a bare * only as the first
        /// select item, so it is moved there (columns are read by name).
        /// </summary>
        private static List<Node> RewriteSelectStar(List<Node> nodes)
        {
            for (int s = 0; s < nodes.Count; s++)
            {
                if (!nodes[s].IsWord("SELECT")) continue;
                // select list: up to FROM at this level
                int from = -1;
                for (int j = s + 1; j < nodes.Count; j++)
                {
                    if (nodes[j].IsWord("FROM") || nodes[j].IsWord("SELECT")) { from = j; break; }
                }
                if (from < 0) from = nodes.Count;
                int listStart = s + 1;
                // skip DISTINCT / TOP n
                int k = NextSignificantFrom(nodes, listStart);
                while (k >= 0 && k < from && (nodes[k].IsWord("DISTINCT") || nodes[k].IsWord("TOP")))
                {
                    if (nodes[k].IsWord("TOP"))
                    {
                        int v = NextSignificantFrom(nodes, k + 1);
                        k = v + 1;
                        int pct = NextSignificantFrom(nodes, k);
                        if (pct >= 0 && pct < from && nodes[pct].IsWord("PERCENT")) k = pct + 1;
                    }
                    else k++;
                    listStart = k;
                    k = NextSignificantFrom(nodes, k);
                }
                // items split on commas
                var commas = new List<int>();
                for (int j = listStart; j < from; j++) if (nodes[j].IsPunct(",")) commas.Add(j);
                if (commas.Count == 0) continue;
                var bounds = new List<Tuple<int, int>>();
                int a = listStart;
                foreach (int c in commas) { bounds.Add(Tuple.Create(a, c)); a = c + 1; }
                bounds.Add(Tuple.Create(a, from));
                int starItem = -1;
                for (int b = 1; b < bounds.Count; b++)
                {
                    var sig = nodes.Skip(bounds[b].Item1).Take(bounds[b].Item2 - bounds[b].Item1).Where(x => !x.Trivia).ToList();
                    if (sig.Count == 1 && sig[0].IsPunct("*")) { starItem = b; break; }
                }
                if (starItem < 0) continue;
                var items = bounds.Select(bd => nodes.Skip(bd.Item1).Take(bd.Item2 - bd.Item1).ToList()).ToList();
                var star = items[starItem];
                items.RemoveAt(starItem);
                items.Insert(0, star);
                var rebuilt = new List<Node>();
                rebuilt.AddRange(nodes.Take(listStart));
                rebuilt.Add(new Node(Kind.Space, " "));
                for (int b = 0; b < items.Count; b++)
                {
                    if (b > 0) rebuilt.Add(new Node(Kind.Punct, ","));
                    rebuilt.AddRange(items[b]);
                }
                rebuilt.Add(new Node(Kind.Space, " "));
                rebuilt.AddRange(nodes.Skip(from));
                nodes = rebuilt;
            }
            return nodes;
        }

        /// <summary>T-SQL's "DELETE t WHERE ..." needs FROM in MariaDB.</summary>
        private static List<Node> RewriteDeleteFrom(List<Node> nodes)
        {
            int first = NextSignificantFrom(nodes, 0);
            if (first < 0 || !nodes[first].IsWord("DELETE")) return nodes;
            int next = NextSignificantFrom(nodes, first + 1);
            if (next < 0 || nodes[next].IsWord("FROM") || nodes.Skip(next).Any(x => x.IsWord("FROM"))) return nodes;
            var result = new List<Node>(nodes);
            result.Insert(first + 1, new Node(Kind.Ident, " FROM"));
            return result;
        }

        /// <summary>ORDER BY ... OFFSET n ROWS FETCH NEXT m ROWS ONLY -> ORDER BY ... LIMIT m OFFSET n.</summary>
        private static List<Node> RewriteOffsetFetch(List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!nodes[i].IsWord("OFFSET")) continue;
                int v = NextSignificantFrom(nodes, i + 1);
                int rows = v < 0 ? -1 : NextSignificantFrom(nodes, v + 1);
                if (rows < 0 || !(nodes[rows].IsWord("ROWS") || nodes[rows].IsWord("ROW"))) continue;
                string offset = RenderText(new List<Node> { nodes[v] });
                int end = rows + 1;
                string limit = "18446744073709551615";
                int fetch = NextSignificantFrom(nodes, end);
                if (fetch >= 0 && nodes[fetch].IsWord("FETCH"))
                {
                    int nextw = NextSignificantFrom(nodes, fetch + 1);           // NEXT / FIRST
                    int cnt = NextSignificantFrom(nodes, nextw + 1);
                    int rows2 = NextSignificantFrom(nodes, cnt + 1);             // ROWS
                    int only = NextSignificantFrom(nodes, rows2 + 1);            // ONLY
                    limit = RenderText(new List<Node> { nodes[cnt] });
                    end = only + 1;
                }
                var result = new List<Node>(nodes.Take(i));
                result.Add(Raw("LIMIT " + Unparen(limit) + " OFFSET " + Unparen(offset)));
                result.AddRange(nodes.Skip(end));
                return result;
            }
            return nodes;
        }

        private static string Unparen(string s)
        {
            s = s.Trim();
            while (s.StartsWith("(") && s.EndsWith(")")) s = s.Substring(1, s.Length - 2).Trim();
            return s;
        }

        /// <summary>
        /// SELECT [DISTINCT] TOP n|(n) ... -> SELECT ... LIMIT n at the end of that select (this list level).
        /// A paged select over "rownumber" without ORDER BY gets ORDER BY rownumber, the order SQL Server
        /// returns such rows in.
        /// </summary>
        private static List<Node> RewriteTop(List<Node> nodes)
        {
            string limit = null;
            int selectAt = -1;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!nodes[i].IsWord("SELECT")) continue;
                if (selectAt < 0) selectAt = i;
                int k = NextSignificantFrom(nodes, i + 1);
                if (k >= 0 && nodes[k].IsWord("DISTINCT")) k = NextSignificantFrom(nodes, k + 1);
                if (k < 0 || !nodes[k].IsWord("TOP")) continue;
                int v = NextSignificantFrom(nodes, k + 1);
                if (v < 0) continue;
                limit = Unparen(RenderText(new List<Node> { nodes[v] }));
                nodes = nodes.Take(k).Concat(nodes.Skip(v + 1)).ToList();
                break;
            }
            bool orderBy = false, whereRownumber = false, hasLimit = false;
            bool inWhere = false;
            foreach (var n in nodes)
            {
                if (n.IsWord("ORDER")) orderBy = true;
                if (n.IsWord("WHERE")) inWhere = true;
                if (inWhere && (n.IsWord("rownumber") || (n.Kind == Kind.QuotedIdent && n.Name.Equals("rownumber", StringComparison.OrdinalIgnoreCase)))) whereRownumber = true;
                if (n.IsWord("LIMIT") || (n.Kind == Kind.Raw && n.Text.StartsWith("LIMIT "))) hasLimit = true;
            }
            bool isSelect = selectAt >= 0 && nodes.Take(selectAt).All(x => x.Trivia);
            if (!isSelect) return nodes;
            var tail = new StringBuilder();
            if (whereRownumber && !orderBy && !hasLimit) tail.Append(" ORDER BY rownumber");
            if (limit != null) tail.Append(" LIMIT " + limit);
            if (tail.Length == 0) return nodes;
            var result = new List<Node>(nodes);
            // keep trailing whitespace after the appended clause
            int last = result.Count;
            while (last > 0 && result[last - 1].Trivia && result[last - 1].Kind == Kind.Space) last--;
            result.Insert(last, Raw(tail.ToString()));
            return result;
        }

        #endregion
    }
}
