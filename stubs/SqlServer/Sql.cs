// Part of the SQL Server stand-in (see Program.cs): turns the T-SQL text that the programs send into
// PostgreSQL statements. It rewrites only the T-SQL forms that PostgreSQL lacks:
//   exec name args        -> select * from name(args)   (@p = v -> p => v)
//   select top N ...      -> select ... limit N
//   [name], "name"        -> "name" in lower case (T-SQL names ignore case), kept as written after AS
//   N'text'               -> 'text'
//   @param                -> $n (parameters of sp_executesql)
//   begin/commit/rollback tran[saction] -> begin/commit/rollback;  set ... and use ... -> nothing
//   name args (a procedure called without exec, first in its batch) -> as exec name args
//   exec db..name, exec ..name -> the name without its catalog
//   delete table where ...  -> delete from table where ...
//   @@trancount            -> the number of open client transactions (1 inside BEGIN TRAN, else 0)
//   convert(type, expr[, style]) -> cast(expr as type); with a date style: to_char/to_timestamp(expr, its format)
//   set fmtonly on <select> set fmtonly off -> the select's columns without its rows
//   insert bulk table (...) -> a bulk load into table follows (SqlBulkCopy; see Executor.BulkLoad)
//   (select list from ... [order by keys] for xml path('')) -> (select string_agg((list)::text, '' [order by keys]) from ...)
// Everything else goes to PostgreSQL as it is; tsql.sql supplies in each database what T-SQL has and
// PostgreSQL names otherwise (the sys.objects view, object_id, ...).
using System.Text;

namespace SqlServerStandIn;

enum StatementKind { Sql, NoOp, Begin, Commit, Rollback, BulkInsert }

sealed class Statement
{
    public StatementKind Kind;
    public string Text = "";
    public List<int> Parameters = new();                       // $1.. -> index into the request's parameters
    public Dictionary<string, string> Names = new();           // lower case -> as written, for column names
}

static class Sql
{
    enum T { Space, Str, Ident, Quoted, Var, Num, Sym, Semi }

    sealed class Token
    {
        public T Kind;
        public string Text;
        public string Lower => Text.ToLowerInvariant();
        public Token(T kind, string text) { Kind = kind; Text = text; }
    }

    static List<Token> Tokenize(string s)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                list.Add(new Token(T.Space, s[start..i]));
            }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                list.Add(new Token(T.Space, " "));
            }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 2;
                list.Add(new Token(T.Space, " "));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                int open = i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') i += 2;
                    else if (s[i] == '\'') { i++; break; }
                    else i++;
                }
                list.Add(new Token(T.Str, s[open..i]));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var name = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close && i + 1 < s.Length && s[i + 1] == close) { name.Append(close); i += 2; }
                    else if (s[i] == close) { i++; break; }
                    else name.Append(s[i++]);
                }
                list.Add(new Token(T.Quoted, name.ToString()));
            }
            else if (c == '@')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#')) i++;
                list.Add(new Token(T.Var, s[start..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                list.Add(new Token(T.Ident, s[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                list.Add(new Token(T.Num, s[start..i]));
            }
            else if (c == ';')
            {
                i++;
                list.Add(new Token(T.Semi, ";"));
            }
            else
            {
                i++;
                if (i < s.Length && ((c == '<' && (s[i] == '=' || s[i] == '>')) || (c == '>' && s[i] == '=') || (c == '!' && (s[i] == '=' || s[i] == '<' || s[i] == '>')) || (c == ':' && s[i] == ':')))
                    i++;
                list.Add(new Token(T.Sym, s[start..i]));
            }
        }
        return list;
    }

    // parameterNames: the names (with @) of the request's parameters, in order; empty for a plain batch
    public static List<Statement> Translate(string text, IList<string> parameterNames)
    {
        var statements = new List<Statement>();
        var current = new List<Token>();
        foreach (var token in Tokenize(text))
        {
            if (token.Kind == T.Semi) { Add(statements, current, parameterNames); current = new List<Token>(); }
            else current.Add(token);
        }
        Add(statements, current, parameterNames);
        return statements;
    }

    static void Add(List<Statement> statements, List<Token> tokens, IList<string> parameterNames)
    {
        tokens = ConvertCalls(ForXmlPath(tokens));
        var words = tokens.Where(t => t.Kind != T.Space).ToList();
        if (words.Count == 0) return;
        var st = new Statement();
        for (int k = 0; k < words.Count; k++)    // a name as written, an alias after AS as its column's
            if ((words[k].Kind == T.Ident || words[k].Kind == T.Quoted) && (!st.Names.ContainsKey(words[k].Lower) || (k > 0 && words[k - 1].Lower == "as")))
                st.Names[words[k].Lower] = words[k].Text;

        string first = words[0].Kind == T.Ident ? words[0].Lower : "";
        string second = words.Count > 1 && words[1].Kind == T.Ident ? words[1].Lower : "";
        bool tran = second == "tran" || second == "transaction" || second == "work" || words.Count == 1;
        if (first == "set" && second == "fmtonly" && words.Count > 2 && words[2].Lower == "on")
        {
            // SET FMTONLY ON <statement> SET FMTONLY OFF <more>: the statement's columns, no rows
            int start = tokens.IndexOf(words[2]) + 1, end = tokens.Count, resume = tokens.Count;
            for (int k = 3; k + 2 < words.Count; k++)
                if (words[k].Lower == "set" && words[k + 1].Lower == "fmtonly" && words[k + 2].Lower == "off")
                {
                    end = tokens.IndexOf(words[k]);
                    resume = tokens.IndexOf(words[k + 2]) + 1;
                    break;
                }
            var inner = new List<Statement>();
            Add(inner, tokens.GetRange(start, end - start), parameterNames);
            foreach (var s in inner.Where(s => s.Kind == StatementKind.Sql))
                s.Text = "select * from (" + s.Text + ") as fmtonly limit 0";
            statements.AddRange(inner);
            Add(statements, tokens.GetRange(resume, tokens.Count - resume), parameterNames);
            return;
        }
        // SQL Server applies SET options such as NOCOUNT or XACT_ABORT, and USE switches the
        // database. This stub drops both as no-ops, so none of their effects reach PostgreSQL.
        if (first == "set" || first == "use") st.Kind = StatementKind.NoOp;
        else if (first == "insert" && second == "bulk")
        {
            st.Kind = StatementKind.BulkInsert;
            st.Text = string.Concat(words.Skip(2).TakeWhile(w => w.Text != "(")
                .Select(w => w.Kind == T.Quoted ? Quote(w.Text.ToLowerInvariant()) : w.Text));
        }
        else if (first == "delete" && words.Count > 1 && (words[1].Kind == T.Quoted || (words[1].Kind == T.Ident && second != "from" && second != "top")))
        {
            var withFrom = new List<Token>(tokens);
            withFrom.InsertRange(tokens.IndexOf(words[0]) + 1, new[] { new Token(T.Space, " "), new Token(T.Ident, "from") });
            st.Text = Render(withFrom, st, parameterNames);
        }
        else if (statements.Count == 0 && words[0].Kind == T.Ident && !Statements.Contains(first) && (words.Count == 1 || words[1].Kind != T.Sym || words[1].Text == "."))
            st.Text = Exec(new[] { new Token(T.Ident, "exec") }.Concat(words).ToList(), st, parameterNames);
        else if (first == "begin" && (second == "tran" || second == "transaction")) st.Kind = StatementKind.Begin;
        else if (first == "commit" && tran) st.Kind = StatementKind.Commit;
        else if (first == "rollback" && tran) st.Kind = StatementKind.Rollback;
        else if (first == "exec" || first == "execute") st.Text = Exec(words, st, parameterNames);
        else st.Text = Render(tokens, st, parameterNames);
        statements.Add(st);
    }

    // The string aggregation of T-SQL: (select list from ... [order by keys] for xml path('')) gives the
    // list's values of all rows joined; PostgreSQL's string_agg does that
    static List<Token> ForXmlPath(List<Token> tokens)
    {
        while (true)
        {
            var w = Enumerable.Range(0, tokens.Count).Where(i => tokens[i].Kind != T.Space).ToList();
            int at = -1;
            for (int k = 0; k + 5 < w.Count && at < 0; k++)
                if (tokens[w[k]].Lower == "for" && tokens[w[k + 1]].Lower == "xml" && tokens[w[k + 2]].Lower == "path" && tokens[w[k + 3]].Text == "("
                    && tokens[w[k + 4]].Text == "''" && tokens[w[k + 5]].Text == ")")
                    at = k;
            if (at < 0) return tokens;
            int depth = 0, open = -1;
            for (int k = at - 1; k >= 0 && open < 0; k--)
            {
                if (tokens[w[k]].Text == ")") depth++;
                else if (tokens[w[k]].Text == "(" && depth-- == 0) open = k;
            }
            if (open < 0 || open + 2 >= at || tokens[w[open + 1]].Lower != "select") return tokens;
            int from = -1, order = -1;
            depth = 0;
            for (int k = open + 2; k < at; k++)
            {
                if (tokens[w[k]].Text == "(") depth++;
                else if (tokens[w[k]].Text == ")") depth--;
                else if (depth == 0 && from < 0 && tokens[w[k]].Lower == "from") from = k;
                else if (depth == 0 && tokens[w[k]].Lower == "order" && tokens[w[k + 1]].Lower == "by") order = k;
            }
            if (from < 0) return tokens;
            var result = new List<Token>(tokens.Take(w[open + 1] + 1));
            result.AddRange(new[] { new Token(T.Space, " "), new Token(T.Ident, "string_agg"), new Token(T.Sym, "("), new Token(T.Sym, "(") });
            result.AddRange(tokens.GetRange(w[open + 2], w[from] - w[open + 2]));
            result.AddRange(new[] { new Token(T.Sym, ")"), new Token(T.Sym, "::"), new Token(T.Ident, "text"), new Token(T.Sym, ","), new Token(T.Str, "''") });
            if (order >= 0) { result.Add(new Token(T.Space, " ")); result.AddRange(tokens.GetRange(w[order], w[at] - w[order])); }
            result.AddRange(new[] { new Token(T.Sym, ")"), new Token(T.Space, " ") });
            result.AddRange(tokens.GetRange(w[from], (order >= 0 ? w[order] : w[at]) - w[from]));
            result.AddRange(tokens.Skip(w[at + 5] + 1));
            tokens = result;
        }
    }

    // CONVERT(type, expr[, style]) as SQL Server reads it: its type names as PostgreSQL's (nvarchar -> varchar,
    // datetime -> timestamp; (n)(var)char without a length is 30 long); a date style gives a date's text in
    // the style's format (to a string) or reads a text in it (to a date)
    static readonly Dictionary<string, string> DateStyles = new()
    {
        ["101"] = "MM/DD/YYYY", ["102"] = "YYYY.MM.DD", ["103"] = "DD/MM/YYYY", ["104"] = "DD.MM.YYYY", ["105"] = "DD-MM-YYYY",
        ["106"] = "DD Mon YYYY", ["107"] = "Mon DD, YYYY", ["108"] = "HH24:MI:SS", ["110"] = "MM-DD-YYYY", ["111"] = "YYYY/MM/DD",
        ["112"] = "YYYYMMDD", ["120"] = "YYYY-MM-DD HH24:MI:SS", ["121"] = "YYYY-MM-DD HH24:MI:SS.MS"
    };

    static List<Token> ConvertCalls(List<Token> tokens)
    {
        for (int at = tokens.Count - 1; at >= 0; at--)
        {
            int open = Next(tokens, at);
            if (tokens[at].Kind != T.Ident || tokens[at].Lower != "convert" || open >= tokens.Count || tokens[open].Text != "(") continue;
            var args = new List<List<Token>> { new() };
            int depth = 0, close = open + 1;
            for (; close < tokens.Count && (depth > 0 || tokens[close].Text != ")"); close++)
            {
                if (tokens[close].Text == "(") depth++;
                if (tokens[close].Text == ")") depth--;
                if (depth == 0 && tokens[close].Text == ",") args.Add(new());
                else args[^1].Add(tokens[close]);
            }
            if (close >= tokens.Count || args.Count < 2) continue;
            string type = string.Concat(args[0].Where(t => t.Kind != T.Space).Select(t => t.Lower)).Replace("(max)", "");
            if (type.StartsWith("nchar") || type.StartsWith("nvarchar") || type == "ntext") type = type.Substring(1);
            if (type == "char" || type == "varchar") type += "(30)";
            if (type.StartsWith("datetime") || type == "smalldatetime") type = "timestamp";
            string style = args.Count > 2 ? string.Concat(args[2].Where(t => t.Kind != T.Space).Select(t => t.Text)) : "";
            var expr = args[1];
            // A style missing from DateStyles, such as 126, leaves a plain cast with no format.
            // SQL Server applies that style instead, so 126 gives ISO 8601 text.
            if (DateStyles.TryGetValue(style, out var format))
                expr = new[] { new Token(T.Ident, type.Contains("char") || type == "text" ? "to_char" : "to_timestamp"), new Token(T.Sym, "(") }
                    .Concat(expr).Concat(new[] { new Token(T.Sym, ","), new Token(T.Str, "'" + format + "'"), new Token(T.Sym, ")") }).ToList();
            var result = new List<Token>(tokens.Take(at)) { new Token(T.Ident, "cast"), new Token(T.Sym, "(") };
            result.AddRange(expr);
            result.AddRange(new[] { new Token(T.Space, " "), new Token(T.Ident, "as"), new Token(T.Space, " "), new Token(T.Ident, type), new Token(T.Sym, ")") });
            result.AddRange(tokens.Skip(close + 1));
            tokens = result;
        }
        return tokens;
    }

    // the first words of the statements that are not procedure calls without exec
    static readonly HashSet<string> Statements = new()
    {
        "select", "insert", "update", "delete", "merge", "with", "create", "alter", "drop", "truncate", "declare",
        "if", "while", "begin", "commit", "rollback", "save", "print", "raiserror", "throw", "return", "grant",
        "revoke", "deny", "values", "table", "fetch", "open", "close", "deallocate", "waitfor", "goto", "go",
        "dbcc", "backup", "restore", "checkpoint", "kill", "bulk", "readtext", "writetext", "updatetext",
        "explain", "analyze", "vacuum", "copy", "do", "call", "lock", "show", "reset", "prepare", "execute", "exec"
    };

    // exec [[catalog].[schema].]name [arg [, arg ...]]  ->  select * from [schema.]name(arg, ...)
    static string Exec(List<Token> words, Statement st, IList<string> parameterNames)
    {
        int i = 1;
        var parts = new List<string> { "" };
        while (i < words.Count)
        {
            if (words[i].Text == ".") { parts.Add(""); i++; continue; }
            if ((words[i].Kind != T.Ident && words[i].Kind != T.Quoted) || parts[^1] != "") break;
            parts[^1] = words[i].Kind == T.Quoted ? Quote(words[i].Text.ToLowerInvariant()) : words[i].Text;
            if (++i >= words.Count || words[i].Text != ".") break;
        }
        if (parts.Count == 3) parts.RemoveAt(0);
        var name = new StringBuilder(string.Join(".", parts.Where(p => p != "")));
        var args = new List<string>();
        var arg = new List<Token>();
        int depth = 0;
        for (; i <= words.Count; i++)
        {
            if (i == words.Count || (words[i].Text == "," && depth == 0))
            {
                if (arg.Count > 0)
                {
                    if (arg.Count > 2 && arg[0].Kind == T.Var && arg[1].Text == "=")
                        args.Add(arg[0].Text.Substring(1).ToLowerInvariant() + " => " + Render(Spaced(arg.Skip(2)), st, parameterNames));
                    else
                        args.Add(Render(Spaced(arg), st, parameterNames));
                }
                arg = new List<Token>();
                continue;
            }
            if (words[i].Text == "(") depth++;
            if (words[i].Text == ")") depth--;
            arg.Add(words[i]);
        }
        return "select * from " + name + "(" + string.Join(", ", args) + ")";
    }

    static List<Token> Spaced(IEnumerable<Token> words)
    {
        var list = new List<Token>();
        foreach (var w in words) { list.Add(w); list.Add(new Token(T.Space, " ")); }
        return list;
    }

    static string Render(List<Token> tokens, Statement st, IList<string> parameterNames)
    {
        var output = new StringBuilder();
        var limits = new Dictionary<int, string>();
        int depth = 0;
        Token previous = null, beforePrevious = null;
        for (int i = 0; i < tokens.Count; i++)
        {
            var t = tokens[i];
            if (t.Kind == T.Space) { output.Append(t.Text); continue; }

            if (t.Kind == T.Ident && t.Lower == "top" && previous != null &&
                (previous.Lower == "select" || ((previous.Lower == "distinct" || previous.Lower == "all") && beforePrevious?.Lower == "select")))
            {
                int j = Next(tokens, i);
                bool paren = j < tokens.Count && tokens[j].Text == "(";
                if (paren) j = Next(tokens, j);
                if (j < tokens.Count && (tokens[j].Kind == T.Num || tokens[j].Kind == T.Var))
                {
                    limits[depth] = tokens[j].Kind == T.Var ? Parameter(tokens[j], st, parameterNames) : tokens[j].Text;
                    if (paren) j = Next(tokens, j);
                    i = j;
                    continue;
                }
            }

            if (t.Text == "(") depth++;
            if (t.Text == ")")
            {
                if (limits.Remove(depth, out var n)) output.Append(" limit " + n + " ");
                depth--;
            }

            switch (t.Kind)
            {
                case T.Quoted:
                    output.Append(Quote(previous != null && previous.Lower == "as" ? t.Text : t.Text.ToLowerInvariant()));
                    break;
                case T.Str:
                    output.Append(t.Text[0] == '\'' ? t.Text : t.Text.Substring(1));
                    break;
                case T.Var when t.Lower == "@@trancount":
                    // SQL Server raises @@TRANCOUNT by one for each nested BEGIN TRAN. This reads
                    // whatever the standin.trancount setting holds, and gives 0 when that setting
                    // is unset or empty.
                    output.Append("coalesce(nullif(current_setting('standin.trancount', true), ''), '0')::int");
                    break;
                case T.Var:
                    output.Append(Parameter(t, st, parameterNames));
                    break;
                default:
                    output.Append(t.Text);
                    break;
            }
            beforePrevious = previous;
            previous = t;
        }
        if (limits.Remove(0, out var last)) output.Append(" limit " + last);
        return output.ToString();
    }

    static int Next(List<Token> tokens, int i)
    {
        i++;
        while (i < tokens.Count && tokens[i].Kind == T.Space) i++;
        return i;
    }

    static string Parameter(Token t, Statement st, IList<string> parameterNames)
    {
        int index = -1;
        for (int k = 0; k < parameterNames.Count; k++)
            if (string.Equals(parameterNames[k], t.Text, StringComparison.OrdinalIgnoreCase)) { index = k; break; }
        if (index < 0) return t.Text;
        int local = st.Parameters.IndexOf(index);
        if (local < 0) { st.Parameters.Add(index); local = st.Parameters.Count - 1; }
        return "$" + (local + 1);
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
}
