// SQL Server stand-in: turns the tokens of a T-SQL expression or statement into SQLite's SQL. Variables become
// SQLite parameters; T-SQL's functions, TOP, + on text, table hints, [names], dbo. and db.dbo. names are rewritten.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServer
{
    class Translator
    {
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IS", "LIKE", "IN", "BETWEEN", "AS", "ON", "JOIN", "INNER",
            "LEFT", "RIGHT", "OUTER", "FULL", "CROSS", "GROUP", "ORDER", "BY", "HAVING", "UNION", "ALL", "DISTINCT",
            "SET", "VALUES", "INTO", "INSERT", "UPDATE", "DELETE", "WHEN", "THEN", "ELSE", "END", "EXISTS", "ASC",
            "DESC", "TOP", "WITH", "ESCAPE", "DEFAULT", "EXCEPT", "INTERSECT", "ANY", "SOME", "PERCENT"
        };

        /// <summary>
        /// Table hints named here are dropped from the output, whether written as WITH (...) or as
        /// a bare (...) after a table. They therefore change no locking or isolation in this stub,
        /// unlike SQL Server, which honors them.
        /// </summary>
        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK",
            "XLOCK", "NOWAIT", "READCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD"
        };

        readonly Session session;
        readonly List<Token> t;

        /// <summary>The SQLite parameters the translated text uses, by name.</summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Translator(Session session, List<Token> tokens)
        {
            this.session = session;
            t = tokens;
        }

        /// <summary>An item of a select list: its column name, and the T-SQL type its form tells (worked out when asked).</summary>
        public class SelectItem
        {
            public string Name;
            public Func<string> Type;
        }

        class Piece
        {
            public string Text;
            public bool Operand;
        }

        public List<Token> Tokens
        {
            get { return t; }
        }

        /// <summary>The index of the ')' that closes the '(' at open.</summary>
        public int Match(int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")") && --depth == 0) return i;
            }
            throw Parser.Syntax(t[open]);
        }

        /// <summary>The parts of the range between commas outside parentheses, as (from, to) pairs.</summary>
        public List<int[]> Split(int from, int to)
        {
            List<int[]> parts = new List<int[]>();
            int start = from, depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")")) depth--;
                else if (depth == 0 && t[i].IsSymbol(","))
                {
                    parts.Add(new[] { start, i });
                    start = i + 1;
                }
            }
            if (to > start)
            {
                parts.Add(new[] { start, to });
            }
            return parts;
        }

        /// <summary>The index of the first word at depth 0 in [from, to) that is one of words, or to.</summary>
        public int Find(int from, int to, params string[] words)
        {
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")")) depth--;
                else if (depth == 0 && t[i].Kind == TokenKind.Word && Array.Exists(words, w => t[i].Is(w))) return i;
            }
            return to;
        }

        public static bool IsKeyword(Token token)
        {
            return token.Kind == TokenKind.Word && Keywords.Contains(token.Text);
        }

        public static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>A name quoted for SQLite with backticks: a name that isn't found is an error there, where a
        /// "double-quoted" one would silently become a string.</summary>
        public static string QuoteName(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        bool IsHint(int open, int close)
        {
            if (close == open + 1)
            {
                return false;
            }
            for (int i = open + 1; i < close; i++)
            {
                if (!(t[i].IsSymbol(",") || (t[i].Kind == TokenKind.Word && Hints.Contains(t[i].Text))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Translates the tokens [from, to) into SQLite's SQL.</summary>
        public string Range(int from, int to)
        {
            List<Piece> pieces = new List<Piece>();
            string limit = null;
            bool negate = false;
            int i = from;
            while (i < to)
            {
                Token k = t[i];
                string text;
                bool operand = true;
                int next = i + 1;
                int match;
                if (k.IsSymbol("("))
                {
                    int close = Match(i);
                    if (IsHint(i, close))
                    {
                        i = close + 1;
                        continue;
                    }
                    text = "(" + Range(i + 1, close) + ")";
                    next = close + 1;
                }
                else if (k.Is("WITH") && i + 1 < to && t[i + 1].IsSymbol("(") && IsHint(i + 1, match = Match(i + 1)))
                {
                    i = match + 1;
                    continue;
                }
                else if (k.Kind == TokenKind.String)
                {
                    text = Quote(k.Text);
                }
                else if (k.Kind == TokenKind.Number)
                {
                    text = k.Text;
                }
                else if (k.Kind == TokenKind.Binary)
                {
                    text = "X'" + (k.Text.Length % 2 == 1 ? "0" : "") + k.Text + "'";
                }
                else if (k.Kind == TokenKind.Variable)
                {
                    text = Variable(k.Text);
                }
                else if (k.IsName && (text = TableFunction(i, to, ref next)) != null)
                {
                }
                else if (k.Kind == TokenKind.Word && (k.Is("LEFT") || k.Is("RIGHT")) && i + 1 < to && t[i + 1].IsSymbol("("))
                {
                    int close = Match(i + 1);
                    text = Function(k.Text, i + 2, close);
                    next = close + 1;
                }
                else if (k.Kind == TokenKind.Word && Keywords.Contains(k.Text))
                {
                    operand = false;
                    text = k.Text.ToUpperInvariant();
                    if (k.Is("SELECT"))
                    {
                        if (next < to && (t[next].Is("DISTINCT") || t[next].Is("ALL")))
                        {
                            text += " " + t[next++].Text.ToUpperInvariant();
                        }
                        if (next < to && t[next].Is("TOP"))
                        {
                            Token count = t[next + 1];
                            if (count.IsSymbol("("))
                            {
                                int close = Match(next + 1);
                                limit = "(" + Range(next + 2, close) + ")";
                                next = close + 1;
                            }
                            else
                            {
                                limit = count.Kind == TokenKind.Variable ? Variable(count.Text) : count.Text;
                                next += 2;
                            }
                            // TOP n PERCENT and TOP n WITH TIES are rejected here as syntax
                            // errors, though SQL Server accepts both.
                            if (next < to && (t[next].Is("PERCENT") || t[next].Is("WITH")))
                            {
                                throw Parser.Syntax(t[next]);
                            }
                        }
                    }
                }
                else if (k.Is("CASE"))
                {
                    int end = CaseEnd(i, to);
                    text = "CASE " + Range(i + 1, end) + " END";
                    next = end + 1;
                }
                else if (k.Is("NULL"))
                {
                    text = "NULL";
                }
                else if (k.Kind == TokenKind.Word && i + 1 < to && t[i + 1].IsSymbol("(") && !IsHint(i + 1, match = Match(i + 1)))
                {
                    text = Function(k.Text, i + 2, match);
                    next = match + 1;
                }
                else if (k.IsName)
                {
                    List<Token> parts = new List<Token> { k };
                    int j = i;
                    while (j + 2 <= to && j + 1 < to && t[j + 1].IsSymbol("."))
                    {
                        if (j + 2 < to && t[j + 2].IsSymbol("."))
                        {
                            parts.Add(null);
                            j++;
                        }
                        else if (j + 2 < to && (t[j + 2].IsName || t[j + 2].IsSymbol("*")))
                        {
                            parts.Add(t[j + 2]);
                            j += 2;
                        }
                        else break;
                    }
                    text = Name(parts);
                    next = j + 1;
                }
                else
                {
                    operand = false;
                    text = k.Text;
                    if (text == "-" && (pieces.Count == 0 || !pieces[pieces.Count - 1].Operand))
                    {
                        negate = !negate;
                        i++;
                        continue;
                    }
                    if (text == "!=") text = "<>";
                    else if (text == "!<") text = ">=";
                    else if (text == "!>") text = "<=";
                }
                if (negate && operand)
                {
                    text = "-" + text;
                    negate = false;
                }
                pieces.Add(new Piece { Text = text, Operand = operand });
                i = next;
            }
            return Join(pieces) + (limit != null ? " LIMIT " + limit : "");
        }

        int CaseEnd(int start, int to)
        {
            int depth = 0;
            for (int i = start; i < to; i++)
            {
                if (t[i].Is("CASE")) depth++;
                else if (t[i].Is("END") && --depth == 0) return i;
            }
            throw Parser.Syntax(t[start]);
        }

        static bool IsArithmetic(Piece piece)
        {
            return !piece.Operand && (piece.Text == "+" || piece.Text == "-" || piece.Text == "*" || piece.Text == "/" || piece.Text == "%");
        }

        /// <summary>Joins the pieces; a run of operands joined by arithmetic with a + or - in it becomes tsql_add /
        /// tsql_sub calls (T-SQL's + joins text and adds days to datetimes).</summary>
        static string Join(List<Piece> pieces)
        {
            StringBuilder sql = new StringBuilder();
            int p = 0;
            while (p < pieces.Count)
            {
                if (sql.Length > 0) sql.Append(' ');
                if (!pieces[p].Operand)
                {
                    sql.Append(pieces[p++].Text);
                    continue;
                }
                int q = p;
                bool additive = false;
                while (q + 2 < pieces.Count && IsArithmetic(pieces[q + 1]) && pieces[q + 2].Operand)
                {
                    additive |= pieces[q + 1].Text == "+" || pieces[q + 1].Text == "-";
                    q += 2;
                }
                if (!additive)
                {
                    for (int r = p; r <= q; r++) sql.Append(r > p ? " " : "").Append(pieces[r].Text);
                }
                else
                {
                    string sum = pieces[p].Text;
                    int r = p + 1;
                    while (r < q && (pieces[r].Text == "*" || pieces[r].Text == "/" || pieces[r].Text == "%"))
                    {
                        sum += " " + pieces[r].Text + " " + pieces[r + 1].Text;
                        r += 2;
                    }
                    while (r < q)
                    {
                        string op = pieces[r].Text;
                        string term = pieces[r + 1].Text;
                        r += 2;
                        while (r < q && (pieces[r].Text == "*" || pieces[r].Text == "/" || pieces[r].Text == "%"))
                        {
                            term += " " + pieces[r].Text + " " + pieces[r + 1].Text;
                            r += 2;
                        }
                        sum = (op == "+" ? "tsql_add(" : "tsql_sub(") + sum + ", " + term + ")";
                    }
                    sql.Append(sum);
                }
                p = q + 1;
            }
            return sql.ToString();
        }

        string Parameter(string name, object value)
        {
            Values[name] = value;
            return name;
        }

        string Variable(string name)
        {
            if (name.StartsWith("@@"))
            {
                switch (name.ToUpperInvariant())
                {
                    // @@IDENTITY gives the same session value here as SCOPE_IDENTITY. SQL Server's
                    // @@IDENTITY also counts identity values that triggers made in other scopes.
                    case "@@IDENTITY": return Parameter("@__identity", session.Identity);
                    case "@@ROWCOUNT": return Parameter("@__rowcount", session.RowCount);
                }
                // Any other @@ function, such as @@ERROR, @@TRANCOUNT or @@VERSION, is a syntax
                // error in this stub, where SQL Server returns a value.
                throw Parser.Syntax(new Token { Text = name });
            }
            if (session.IsTableVariable(name))
            {
                return QuoteName(name);
            }
            return Parameter(name, session.GetVariable(name));
        }

        /// <summary>A value known before the statement runs: a literal or a variable.</summary>
        public object Constant(int from, int to)
        {
            Token k = t[from];
            if (to == from + 1)
            {
                if (k.Kind == TokenKind.String || k.Kind == TokenKind.Quoted) return k.Text;
                // A literal with a decimal point becomes float here and a whole number becomes
                // bigint. SQL Server types the first as numeric, and a whole number as int, or as
                // numeric beyond int's range.
                if (k.Kind == TokenKind.Number) return SqlFunctions.Convert_(k.Text.Contains(".") ? "float" : "bigint", k.Text, null);
                if (k.Is("NULL")) return null;
                if (k.Kind == TokenKind.Variable) return session.GetVariable(k.Text);
            }
            throw Parser.Syntax(k);
        }

        /// <summary>The T-SQL type written in [from, to), as "name" or "name(n)" / "name(p,s)" / "name(max)".</summary>
        public string TypeText(int from, int to)
        {
            StringBuilder type = new StringBuilder(t[from].Text.ToLowerInvariant());
            for (int i = from + 1; i < to; i++)
            {
                type.Append(t[i].Text.ToLowerInvariant());
            }
            return type.ToString();
        }

        string Function(string name, int from, int to)
        {
            List<int[]> args = Split(from, to);
            Func<int, string> arg = n =>
            {
                if (n >= args.Count) throw new SqlServerError(174, "The " + name + " function requires more arguments.", 15);
                return Range(args[n][0], args[n][1]);
            };
            switch (name.ToUpperInvariant())
            {
                case "GETDATE": return "tsql_getdate()";
                case "GETUTCDATE": return "tsql_getutcdate()";
                case "NEWID": return "tsql_newid()";
                // Arguments past the second are ignored here, while SQL Server's ISNULL takes
                // exactly two and rejects a call with more.
                case "ISNULL": return "coalesce(" + arg(0) + ", " + arg(1) + ")";
                case "LEN": return "tsql_len(" + arg(0) + ")";
                case "CHARINDEX": return "tsql_charindex(" + Range(from, to) + ")";
                case "LEFT": return "substr(" + arg(0) + ", 1, " + arg(1) + ")";
                case "RIGHT": return "tsql_right(" + arg(0) + ", " + arg(1) + ")";
                case "SUBSTRING": return "substr(" + Range(from, to) + ")";
                case "DATEADD": return "tsql_dateadd(" + Quote(DatePart(args[0])) + ", " + arg(1) + ", " + arg(2) + ")";
                case "DATEDIFF": return "tsql_datediff(" + Quote(DatePart(args[0])) + ", " + arg(1) + ", " + arg(2) + ")";
                case "DATEPART": return "tsql_datepart(" + Quote(DatePart(args[0])) + ", " + arg(1) + ")";
                case "YEAR": case "MONTH": case "DAY": return "tsql_datepart(" + Quote(name.ToLowerInvariant()) + ", " + arg(0) + ")";
                case "CONVERT":
                    return "tsql_convert(" + Quote(TypeText(args[0][0], args[0][1])) + ", " + arg(1) + (args.Count > 2 ? ", " + arg(2) : "") + ")";
                case "CAST":
                    {
                        int asAt = Find(from, to, "AS");
                        if (asAt == to) throw Parser.Syntax(t[from]);
                        return "tsql_convert(" + Quote(TypeText(asAt + 1, to)) + ", " + Range(from, asAt) + ")";
                    }
                case "SCOPE_IDENTITY": return Parameter("@__identity", session.Identity);
                case "DB_NAME": return Quote(session.Database);
                case "OBJECT_ID":
                    {
                        // a table of the current database, named by one part
                        string table = Convert.ToString(Constant(args[0][0], args[0][1]));
                        // Only a constant one-part name is accepted here, with no object-type
                        // argument. SQL Server also takes two- and three-part names, bracketed
                        // names, #temporary tables, expression arguments and a second argument
                        // naming the object type.
                        if (args.Count > 1 || table.IndexOfAny(new[] { '.', '[', '#' }) >= 0) throw Parser.Syntax(t[args[0][0]]);
                        // The id is looked up only in sys.tables, matching the name without regard
                        // to case, so views, procedures and other objects get no id here. SQL
                        // Server returns ids for those objects too.
                        return Parameter("@__objectid" + from, session.Scalar("SELECT object_id FROM \"sys.tables\" WHERE name = @p0 COLLATE NOCASE", table));
                    }
                case "IS_SRVROLEMEMBER":
                    return Parameter("@__srvrole" + from, session.IsServerRoleMember(Convert.ToString(Constant(args[0][0], args[0][1])),
                        args.Count > 1 ? Convert.ToString(Constant(args[1][0], args[1][1])) : session.LoginName));
                case "IS_ROLEMEMBER":
                    return Parameter("@__member" + from, session.IsMember(Convert.ToString(Constant(args[0][0], args[0][1])),
                        args.Count > 1 ? Convert.ToString(Constant(args[1][0], args[1][1])) : null));
                case "FILEPROPERTY":
                    // 'SpaceUsed' of the database's one file, in 8 KB pages
                    if (!"SpaceUsed".Equals(Constant(args[1][0], args[1][1]) as string, StringComparison.OrdinalIgnoreCase)) throw Parser.Syntax(t[args[1][0]]);
                    // The file-name argument is ignored, and any property other than 'SpaceUsed'
                    // is rejected, while SQL Server reads the named file and answers other
                    // properties such as IsReadOnly or IsLogFile. Used pages times the page size
                    // are rounded up to 8 KB pages: 10 pages with 2 free at 4096 bytes gives
                    // (8*4096+8191)/8192 = 4.
                    return "(SELECT ((p.page_count - f.freelist_count) * s.page_size + 8191) / 8192 FROM pragma_page_count() p, pragma_freelist_count() f, pragma_page_size() s)";
                case "FN_MY_PERMISSIONS":
                    {
                        string securable = Convert.ToString(Constant(args[0][0], args[0][1]));
                        string kind = Convert.ToString(Constant(args[1][0], args[1][1]));
                        List<string> rows = session.MyPermissions(securable, kind).ConvertAll(p =>
                            "SELECT " + Quote(securable ?? "database") + " AS entity_name, '' AS subentity_name, " + Quote(p) + " AS permission_name");
                        return "(" + (rows.Count == 0 ? "SELECT NULL AS entity_name, NULL AS subentity_name, NULL AS permission_name WHERE 0" : string.Join(" UNION ALL ", rows)) + ")";
                    }
            }
            return name + "(" + Range(from, to) + ")";
        }

        /// <summary>At an item of FROM / JOIN: a call [dbo.]name(arguments) of an inline table-valued function, as its
        /// query with each parameter replaced by its argument (next: the token after the call); null for anything else.</summary>
        string TableFunction(int i, int to, ref int next)
        {
            if (i == 0 || !(t[i - 1].Is("FROM") || t[i - 1].Is("JOIN") || t[i - 1].IsSymbol(","))) return null;
            int at = i + 2 < to && t[i].Is("dbo") && t[i + 1].IsSymbol(".") ? i + 2 : i;
            string source = at + 1 < to && t[at + 1].IsSymbol("(") ? session.Scalar("SELECT text FROM sqlsrv_functions WHERE name = @p0", t[at].Text) as string : null;
            if (source == null) return null;
            int close = Match(at + 1);
            List<int[]> args = Split(at + 2, close);
            List<Token> f = Lexer.Tokenize(source);
            Translator function = new Translator(session, f);
            List<int[]> parameters = function.Split(1, function.Match(0));
            List<Token> query = new List<Token>();
            for (int b = function.Find(0, f.Count, "RETURN") + 1; b < f.Count; b++)
            {
                int n = parameters.FindIndex(p => f[b].Kind == TokenKind.Variable && f[p[0]].Text.Equals(f[b].Text, StringComparison.OrdinalIgnoreCase));
                if (n < 0)
                {
                    query.Add(f[b]);
                    continue;
                }
                if (n >= args.Count) throw new SqlServerError(313, "An insufficient number of arguments were supplied for the procedure or function " + t[at].Text + ".");
                query.Add(new Token { Kind = TokenKind.Symbol, Text = "(" });
                query.AddRange(t.GetRange(args[n][0], args[n][1] - args[n][0]));
                query.Add(new Token { Kind = TokenKind.Symbol, Text = ")" });
            }
            Translator inner = new Translator(session, query);
            string sql = inner.Range(0, query.Count);
            foreach (KeyValuePair<string, object> value in inner.Values) Values[value.Key] = value.Value;
            next = close + 1;
            return query[0].IsSymbol("(") && inner.Match(0) == query.Count - 1 ? sql : "(" + sql + ")";
        }

        /// <summary>CONVERT and CAST to a character type without a length make it 30 long.</summary>
        static string DefaultLength(string type)
        {
            return type.EndsWith("char") ? type + "(30)" : type;
        }

        string DatePart(int[] range)
        {
            try
            {
                return SqlFunctions.Part(t[range[0]].Text);
            }
            catch (ArgumentException)
            {
                throw new SqlServerError(155, "'" + t[range[0]].Text + "' is not a recognized datepart option.", 15);
            }
        }

        /// <summary>A name of one to four parts (server names aside): dbo. and the current database drop, another
        /// database becomes its attached schema, sys. and INFORMATION_SCHEMA. views keep their dotted name.</summary>
        string Name(List<Token> parts)
        {
            Func<Token, string> one = p => p.IsSymbol("*") ? "*" : QuoteName(p.Text);
            int n = parts.Count;
            if (n == 1)
            {
                return session.Qualify(parts[0].Text);
            }
            string first = parts[0].Text;
            if (n == 2)
            {
                if (first.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    return session.Qualify(parts[1].Text);
                }
                if (first.Equals("sys", StringComparison.OrdinalIgnoreCase) || first.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
                {
                    return session.Qualify(first + "." + parts[1].Text);
                }
                return one(parts[0]) + "." + one(parts[1]);
            }
            if (parts[1] == null || parts[1].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) || parts[1].Text.Equals("sys", StringComparison.OrdinalIgnoreCase))
            {
                string table = parts[1] != null && parts[1].Text.Equals("sys", StringComparison.OrdinalIgnoreCase) ? "sys." + parts[2].Text : parts[2].Text;
                string qualified = session.Qualify(table, first);
                return n == 3 ? qualified : qualified + "." + one(parts[3]);
            }
            if (n == 3 && first.Equals("dbo", StringComparison.OrdinalIgnoreCase))
            {
                return session.Qualify(parts[1].Text) + "." + one(parts[2]);
            }
            // A three- or four-part name whose schema is neither dbo nor sys, and that is not the
            // dbo.table.column form, is reported here as invalid object error 208. SQL Server
            // resolves such names against user-created schemas.
            throw new SqlServerError(208, "Invalid object name '" + string.Join(".", parts.ConvertAll(p => p == null ? "" : p.Text)) + "'.");
        }

        /// <summary>Where the select list of the SELECT at select begins: after DISTINCT or ALL and TOP n or TOP (n).</summary>
        public int ListStart(int select, int to)
        {
            int from = select + 1;
            if (from < to && (t[from].Is("DISTINCT") || t[from].Is("ALL"))) from++;
            if (from < to && t[from].Is("TOP")) from += t[from + 1].IsSymbol("(") ? Match(from + 1) - from + 1 : 2;
            return from;
        }

        /// <summary>For each item of the select list that starts at the SELECT at select: its column name (alias,
        /// or the column's name; "" for an expression) and the T-SQL type its expression has, when the tokens
        /// tell it (null when only the values can). A * over derived tables (FROM (SELECT ...) AS a) gives their
        /// items; null when the list has a * over a table.</summary>
        public List<SelectItem> SelectItems(int select, int to, Func<string, string> columnType)
        {
            int from = ListStart(select, to);
            int end = Find(from, to, "FROM", "INTO", "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "EXCEPT", "INTERSECT");
            List<SelectItem> items = new List<SelectItem>();
            foreach (int[] item in Split(from, end))
            {
                int a = item[0], b = item[1];
                if (t[b - 1].IsSymbol("*"))
                {
                    int count = items.Count, stop = Find(end, to, "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "EXCEPT", "INTERSECT");
                    for (int i = end + 1; i < stop; i++)
                    {
                        int close = t[i].IsSymbol("(") ? Match(i) : i, name = close + 1 < stop && t[close + 1].Is("AS") ? close + 2 : close + 1;
                        bool source = t[i - 1].Is("FROM") || t[i - 1].Is("JOIN") || t[i - 1].Is("APPLY") || t[i - 1].IsSymbol(",");
                        if (source && (b - a == 1 || (name < stop && t[name].Text.Equals(t[a].Text, StringComparison.OrdinalIgnoreCase))))
                        {
                            List<SelectItem> inner = close > i && t[i + 1].Is("SELECT") ? SelectItems(i + 1, close, columnType) : null;
                            if (inner == null) return null;
                            items.AddRange(inner);
                        }
                        i = close;
                    }
                    if (items.Count == count) return null;
                    continue;
                }
                string alias = null;
                if (b - a >= 3 && t[b - 2].Is("AS"))
                {
                    alias = t[b - 1].Text;
                    b -= 2;
                }
                else if (b - a >= 2 && (t[b - 1].IsName || t[b - 1].Kind == TokenKind.String) && !t[b - 2].IsSymbol(".") && !Keywords.Contains(t[b - 1].Text)
                    && !t[b - 1].Is("END") && (t[b - 2].IsSymbol(")") || t[b - 2].IsName || t[b - 2].Kind != TokenKind.Symbol))
                {
                    alias = t[b - 1].Text;
                    b -= 1;
                }
                else if (b - a >= 3 && t[a].IsName && t[a + 1].IsSymbol("="))
                {
                    alias = t[a].Text;
                    a += 2;
                }
                bool column = t[b - 1].IsName && (b - a == 1 || (b - a >= 3 && t[b - 2].IsSymbol("."))) && !t[b - 1].Is("NULL");
                int first = a, last = b;
                items.Add(new SelectItem { Name = alias ?? (column ? t[b - 1].Text : ""), Type = () => TypeOf(first, last, columnType) });
            }
            return items;
        }

        /// <summary>The T-SQL type of the expression [from, to) where its form tells it.</summary>
        public string TypeOf(int from, int to, Func<string, string> columnType)
        {
            Token k = t[from];
            if (to == from + 1)
            {
                switch (k.Kind)
                {
                    // A literal with a point is typed numeric with precision 38 and its written
                    // scale: 1.25 gives length 4 minus point index 1 minus 1, so numeric(38,2).
                    // SQL Server uses the digit count instead, numeric(3,2). A whole number above
                    // int's range is bigint here but numeric in SQL Server.
                    case TokenKind.Number: return k.Text.Contains(".") ? "numeric(38," + (k.Text.Length - k.Text.IndexOf('.') - 1) + ")" : long.Parse(k.Text) > int.MaxValue ? "bigint" : "int";
                    case TokenKind.String: return k.Unicode ? "nvarchar(" + Math.Max(1, k.Text.Length) + ")" : "varchar(" + Math.Max(1, k.Text.Length) + ")";
                    case TokenKind.Variable:
                        if (k.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) return "numeric(38,0)";
                        if (k.Text.StartsWith("@@")) return "int";
                        return session.VariableType(k.Text);
                    case TokenKind.Word: case TokenKind.Quoted: return k.Is("NULL") ? "int" : columnType(k.Text);
                }
                return null;
            }
            if (k.IsSymbol("(") && Match(from) == to - 1)
            {
                int select = from + 1;
                if (t[select].Is("SELECT"))
                {
                    List<SelectItem> inner = SelectItems(select, to - 1, columnType);
                    return inner != null && inner.Count == 1 ? inner[0].Type() : null;
                }
                return TypeOf(from + 1, to - 1, columnType);
            }
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")")) depth--;
                else if (depth == 0 && i > from && (t[i].IsSymbol("+") || t[i].IsSymbol("-")) && (t[i - 1].Kind != TokenKind.Symbol || t[i - 1].IsSymbol(")")))
                {
                    // datetime plus or minus days stays a datetime; text joined to text stays text
                    string first = TypeOf(from, i, columnType);
                    // Text joined to text is typed nvarchar(4000) here. SQL Server adds the
                    // lengths and keeps varchar when both sides are varchar, so varchar(3) +
                    // varchar(4) is varchar(7).
                    return first == "datetime" ? first : first != null && first.Contains("char") ? "nvarchar(4000)" : null;
                }
            }
            if (k.IsName && to - from == 3 && t[from + 1].IsSymbol("."))
            {
                return columnType(t[from + 2].Text);
            }
            if (k.Is("CASE"))
            {
                int then = Find(from + 1, to, "THEN");
                int stop = Find(then + 1, to, "WHEN", "ELSE", "END");
                string type = then < to ? TypeOf(then + 1, stop, columnType) : null;
                return type != null && type.Contains("char") ? null : type;
            }
            if (k.Kind != TokenKind.Word || from + 1 >= to || !t[from + 1].IsSymbol("(") || Match(from + 1) != to - 1)
            {
                return null;
            }
            List<int[]> args = Split(from + 2, to - 1);
            switch (k.Text.ToUpperInvariant())
            {
                case "COUNT": case "LEN": case "DATEDIFF": case "DATEPART": case "CHARINDEX": case "YEAR": case "MONTH": case "DAY":
                case "IS_SRVROLEMEMBER": case "IS_ROLEMEMBER": case "OBJECT_ID":
                    return "int";
                case "GETDATE": case "GETUTCDATE": case "DATEADD": return "datetime";
                case "NEWID": return "uniqueidentifier";
                case "SCOPE_IDENTITY": return "numeric(38,0)";
                case "DB_NAME": return "nvarchar(128)";
                case "CONVERT": return DefaultLength(TypeText(args[0][0], args[0][1]));
                case "CAST": return DefaultLength(TypeText(Find(from + 2, to - 1, "AS") + 1, to - 1));
                case "ISNULL": case "COALESCE": case "MAX": case "MIN": case "SUM": case "AVG": case "ABS": case "ROUND":
                    {
                        string type = TypeOf(args[0][0], args[0][1], columnType);
                        return type == null && args.Count > 1 ? TypeOf(args[1][0], args[1][1], columnType) : type;
                    }
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "LEFT": case "RIGHT": case "SUBSTRING": case "REPLACE":
                    // These string functions are typed nvarchar(4000) here whatever their
                    // argument. SQL Server gives varchar for a varchar argument, so UPPER of a
                    // varchar(10) is varchar(10).
                    return "nvarchar(4000)";
            }
            return null;
        }
    }
}
