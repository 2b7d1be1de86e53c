// Stand-in for SQL Server on MariaDB: rewrites the T-SQL forms the application and EF6's SQL Server
// generator send (and the CREATE TABLE / INSERT forms of App_Data/*.sql) into MariaDB SQL.
// A token and parenthesis-group rewriter, not a full parser: forms nothing sends are left as they are.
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
                else if (c == '\'' || (c == 'N' && i + 1 < n && sql[i + 1] == '\''))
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
                    // A bracketed name ends at the first ']', so T-SQL's doubled ']]' inside a
                    // name is not read as part of it. An unclosed '[' takes the rest of the text.
                    int end = sql.IndexOf(']', i + 1);
                    i = end < 0 ? n : end + 1;
                    list.Add(new Node(Kind.QuotedIdent, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
                    list.Add(new Node(Kind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    // Only digits and dots form a number. A T-SQL float literal such as 1E5 is
                    // split into the number 1 and the identifier E5.
                    list.Add(new Node(Kind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
                    list.Add(new Node(Kind.Ident, sql.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    list.Add(new Node(Kind.Punct, c.ToString()));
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
                    sb.Append('\n');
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

        /// <summary>Translates one T-SQL batch.</summary>
        public static string Translate(string sql)
        {
            var statements = SplitStatements(Nest(Tokenize(sql)));
            return string.Join(";\n", statements.Select(st => RenderText(TranslateList(st, true))));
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

        /// <summary>
        /// Splits the top level into statements where T-SQL starts a new one without ';':
        /// EF's "INSERT ... VALUES (...) SELECT [id] ...".
        /// </summary>
        private static List<List<Node>> SplitStatements(List<Node> nodes)
        {
            var result = new List<List<Node>>();
            var current = new List<Node>();
            bool sawValues = false;
            foreach (var node in nodes)
            {
                if (sawValues && node.IsWord("SELECT"))
                {
                    result.Add(current);
                    current = new List<Node>();
                    sawValues = false;
                }
                if (node.IsWord("VALUES")) sawValues = true;
                current.Add(node);
            }
            result.Add(current);
            return result;
        }

        #endregion

        #region list translation

        /// <summary>Translates one node list (a statement or the inside of a parenthesis group).</summary>
        private static List<Node> TranslateList(List<Node> input, bool statementLevel)
        {
            // 1. children first, then calls and single tokens
            var nodes = new List<Node>();
            for (int i = 0; i < input.Count; i++)
            {
                var node = input[i];
                if (node.Kind == Kind.Group)
                {
                    nodes.Add(Node.Group(TranslateList(node.Children, false)));
                    continue;
                }
                if (node.Kind == Kind.QuotedIdent)
                {
                    // [dbo].[Table]: MariaDB has no schema inside the database
                    int dot = NextSignificant(input, i);
                    // Only the dbo schema is removed. Any other [schema].[table] becomes
                    // `schema`.`table`, which MariaDB reads as database.table.
                    if (node.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && dot >= 0 && input[dot].IsPunct("."))
                    {
                        i = dot;
                        continue;
                    }
                }
                if (node.Kind == Kind.Ident)
                {
                    int next = NextSignificant(input, i);
                    bool call = next >= 0 && input[next].Kind == Kind.Group;
                    if (call && Calls.Contains(node.Text))
                    {
                        var args = SplitArgs(TranslateList(input[next].Children, false));
                        var repl = TranslateCall(node.Text, args);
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
                nodes.Add(node);
            }

            // 2. clause-level rewrites
            if (statementLevel && IsCreateTable(nodes))
            {
                nodes = TranslateColumnTypes(nodes);
            }
            nodes = RewriteConcat(nodes);
            nodes = RewriteSelectStar(nodes);
            nodes = RewriteDeleteFrom(nodes);
            nodes = RewriteTop(nodes);
            return nodes;
        }

        private static int NextSignificant(List<Node> nodes, int i)
        {
            for (int j = i + 1; j < nodes.Count; j++) if (!nodes[j].Trivia) return j;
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
            "GETDATE", "SCOPE_IDENTITY", "DATEADD", "DATEDIFF", "CONVERT", "IDENTITY"
        };

        private static Node TranslateCall(string name, List<List<Node>> args)
        {
            string fn = name.ToUpperInvariant();
            var a = args.Select(RenderText).ToList();
            // Several forms return null and are kept in T-SQL form: GETDATE with arguments, a
            // CONVERT that is not three arguments with style 20, DATEADD or DATEDIFF without three
            // arguments, and DATEDIFF in units other than day and minute. SQL Server accepts these
            // other styles and units.
            switch (fn)
            {
                case "GETDATE":
                    return a.Count == 0 ? Raw("NOW()") : null;
                case "SCOPE_IDENTITY":
                    return Raw("LAST_INSERT_ID()");
                case "DATEADD":
                    return a.Count == 3 ? Raw("DATE_ADD(" + a[2] + ", INTERVAL (" + a[1] + ") " + Unit(a[0]) + ")") : null;
                case "DATEDIFF":
                    return a.Count == 3 ? DateDiff(a[0], a[1], a[2]) : null;
                case "CONVERT":
                    // CONVERT(varchar(100), value, 20): style 20 is yyyy-mm-dd hh:mi:ss
                    return a.Count == 3 && a[2] == "20" ? Raw("DATE_FORMAT(" + a[1] + ", '%Y-%m-%d %H:%i:%s')") : null;
                case "IDENTITY":
                    // column definition: INT IDENTITY(1,1) -> INT AUTO_INCREMENT
                    return Raw("AUTO_INCREMENT");
                default:
                    return null;
            }
        }

        /// <summary>The date parts the code names: day, minute, mi.</summary>
        private static string Unit(string unit)
        {
            // Only 'mi' is mapped. Other T-SQL abbreviations such as dd or mm are only upper-cased
            // and are not MariaDB interval units.
            return unit.Equals("mi", StringComparison.OrdinalIgnoreCase) ? "MINUTE" : unit.ToUpperInvariant();
        }

        /// <summary>SQL Server's DATEDIFF counts unit boundaries crossed between start and end.</summary>
        private static Node DateDiff(string unit, string start, string end)
        {
            switch (Unit(unit))
            {
                case "DAY":
                    return Raw("DATEDIFF(" + end + ", " + start + ")");
                case "MINUTE":
                    return Raw("TIMESTAMPDIFF(MINUTE, DATE_FORMAT(" + start + ", '%Y-%m-%d %H:%i:00'), DATE_FORMAT(" + end + ", '%Y-%m-%d %H:%i:00'))");
                default:
                    return null;
            }
        }

        #endregion

        #region CREATE TABLE

        private static bool IsCreateTable(List<Node> nodes)
        {
            var words = nodes.Where(x => !x.Trivia).Take(2).ToList();
            return words.Count == 2 && words[0].IsWord("CREATE") && words[1].IsWord("TABLE");
        }

        /// <summary>Column types of a CREATE TABLE statement: NVARCHAR(n) and NVARCHAR(MAX).</summary>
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
                int next = NextSignificant(nodes, i);
                // Only NVARCHAR is mapped. T-SQL-only types such as DATETIME2 or UNIQUEIDENTIFIER
                // are passed on unchanged.
                if (node.IsWord("NVARCHAR") && next >= 0 && nodes[next].Kind == Kind.Group)
                {
                    string args = RenderText(nodes[next].Children);
                    result.Add(Raw(args.Equals("MAX", StringComparison.OrdinalIgnoreCase) ? "LONGTEXT" : "VARCHAR(" + args + ")"));
                    i = next;
                    continue;
                }
                result.Add(node);
            }
            return result;
        }

        #endregion

        #region clause rewrites

        /// <summary>
        /// T-SQL string concatenation with +: a chain of string literals and parameters joined by + where one
        /// operand is a literal ('%' + @title + '%') becomes CONCAT(...).
        /// </summary>
        private static List<Node> RewriteConcat(List<Node> nodes)
        {
            // Only string literals and parameters form a chain, and at least one literal is
            // needed. So 'x' + column or @a + @b keep their '+', which MariaDB evaluates as
            // numeric addition where SQL Server concatenates strings.
            if (!nodes.Any(x => x.IsPunct("+"))) return nodes;
            var result = new List<Node>();
            int i = 0;
            while (i < nodes.Count)
            {
                int end;
                var operands = ReadChain(nodes, i, out end);
                if (operands != null && operands.Count > 1 && operands.Any(o => o[0].Kind == Kind.Str))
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

        /// <summary>An operand: string literal or parameter.</summary>
        private static List<Node> ReadOperand(List<Node> nodes, int i, out int end)
        {
            end = i + 1;
            if (i < 0 || i >= nodes.Count || (nodes[i].Kind != Kind.Str && nodes[i].Kind != Kind.Param)) return null;
            return new List<Node> { nodes[i] };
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

        private static string Unparen(string s)
        {
            s = s.Trim();
            while (s.StartsWith("(") && s.EndsWith(")")) s = s.Substring(1, s.Length - 2).Trim();
            return s;
        }

        /// <summary>
        /// SELECT TOP n|(n) ... -> SELECT ... LIMIT n at the end of that select (this list level).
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
                // Only the first SELECT carrying TOP is rewritten, and the LIMIT goes to the end
                // of this list level. Only the one token after TOP is taken: TOP 10 PERCENT
                // becomes SELECT PERCENT ... LIMIT 10.
                if (k < 0 || !nodes[k].IsWord("TOP")) continue;
                int v = NextSignificantFrom(nodes, k + 1);
                if (v < 0) continue;
                limit = Unparen(RenderText(new List<Node> { nodes[v] }));
                nodes = nodes.Take(k).Concat(nodes.Skip(v + 1)).ToList();
                break;
            }
            bool orderBy = false, whereRownumber = false;
            bool inWhere = false;
            foreach (var n in nodes)
            {
                if (n.IsWord("ORDER")) orderBy = true;
                if (n.IsWord("WHERE")) inWhere = true;
                if (inWhere && n.IsWord("rownumber")) whereRownumber = true;
            }
            bool isSelect = selectAt >= 0 && nodes.Take(selectAt).All(x => x.Trivia);
            if (!isSelect) return nodes;
            var tail = new StringBuilder();
            if (whereRownumber && !orderBy) tail.Append(" ORDER BY rownumber");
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
