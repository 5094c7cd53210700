// SQL Server replacement: rewrites the T-SQL forms the program uses into PostgreSQL's, by form
// (tokens and parentheses), never by matching whole statements.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub;

public enum Tk { Space, Comment, Str, Num, Word, Var, Quoted, Punct }

public sealed class Token
{
    public Tk Kind;
    public string Text;
    public Token(Tk kind, string text) { Kind = kind; Text = text; }
    public bool Is(string word) => (Kind == Tk.Word || Kind == Tk.Punct) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool Blank => Kind == Tk.Space || Kind == Tk.Comment;
    public override string ToString() => Text;
}

public static class TSql
{
    public static List<Token> Lex(string sql)
    {
        var list = new List<Token>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < n && char.IsWhiteSpace(sql[i])) i++;
                list.Add(new Token(Tk.Space, sql[start..i]));
            }
            else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
            {
                while (i < n && sql[i] != '\n') i++;
                list.Add(new Token(Tk.Comment, sql[start..i]));
            }
            else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                    else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                list.Add(new Token(Tk.Comment, sql[start..i]));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
            {
                if (c != '\'') i++;
                i++;
                while (i < n)
                {
                    if (sql[i] == '\'' && i + 1 < n && sql[i + 1] == '\'') i += 2;
                    else if (sql[i] == '\'') { i++; break; }
                    else i++;
                }
                string s = sql[start..i];
                list.Add(new Token(Tk.Str, s[0] == '\'' ? s : s[1..]));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                i++;
                while (i < n && sql[i] != close) i++;
                // Inside brackets a doubled ]] ends the name at its first ], unlike SQL Server,
                // where ]] stands for one ] within the name.
                i++;
                list.Add(new Token(Tk.Quoted, sql[(start + 1)..(i - 1)]));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                list.Add(new Token(Tk.Num, sql[start..i]));
            }
            else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                string w = sql[start..i];
                list.Add(new Token(w[0] == '@' ? Tk.Var : Tk.Word, w));
            }
            else
            {
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                if (two is "<>" or "<=" or ">=" or "!=" or "::") { i += 2; list.Add(new Token(Tk.Punct, two)); }
                else { i++; list.Add(new Token(Tk.Punct, c.ToString())); }
            }
        }
        return list;
    }

    public static string Join(IEnumerable<Token> tokens) => string.Concat(tokens.Select(t => t.Text));

    /// <summary>Splits a batch at top-level semicolons; blank statements are dropped.</summary>
    public static List<List<Token>> Split(List<Token> tokens)
    {
        var result = new List<List<Token>>();
        var cur = new List<Token>();
        int depth = 0;
        foreach (var t in tokens)
        {
            if (t.Is("(")) depth++;
            if (t.Is(")")) depth--;
            if (t.Is(";") && depth == 0)
            {
                if (cur.Any(x => !x.Blank)) result.Add(cur);
                cur = new List<Token>();
                continue;
            }
            cur.Add(t);
        }
        if (cur.Any(x => !x.Blank)) result.Add(cur);
        return result;
    }

    private static int Next(List<Token> t, int i)
    {
        i++;
        while (i < t.Count && t[i].Blank) i++;
        return i;
    }

    private static int Prev(List<Token> t, int i)
    {
        i--;
        while (i >= 0 && t[i].Blank) i--;
        return i;
    }

    /// <summary>Index of the parenthesis closing the one at <paramref name="open"/>.</summary>
    private static int Close(List<Token> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")") && --depth == 0) return i;
        }
        return t.Count - 1;
    }

    /// <summary>SQL Server type name to PostgreSQL's.</summary>
    public static string MapType(string type)
    {
        string t = type.Trim().ToLowerInvariant();
        string baseName = Regex.Match(t, @"^[a-z0-9_]+").Value;
        string args = t[baseName.Length..].Trim();
        switch (baseName)
        {
            case "bit": return "boolean";
            case "tinyint": return "smallint";
            // SQL Server rounds datetime values to steps of about three milliseconds, while
            // timestamp keeps microseconds, so times stored here can hold digits SQL Server would
            // round away.
            case "datetime": case "smalldatetime": case "datetime2": return "timestamp";
            case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname":
                // The length is dropped, so a cast to varchar(3) keeps the whole string, unlike
                // SQL Server, which cuts the value to three characters.
                return "citext";
            case "varbinary": case "binary": case "image": return "bytea";
            case "float": return "double precision";
            case "money": return "numeric(19,4)";
            case "uniqueidentifier": return "uuid";
            default: return baseName + (args.StartsWith("(") && args != "(max)" ? args : "");
        }
    }

    /// <summary>Text of tokens [from, to) with the type words joined, e.g. "DECIMAL(8,3)".</summary>
    private static string TypeText(List<Token> t, int from, int to) =>
        string.Concat(t.Skip(from).Take(to - from).Where(x => !x.Blank).Select(x => x.Text));

    /// <summary>
    /// Rewrites one statement. Variables of DECLARE statements are replaced by their typed values.
    /// </summary>
    public static List<Token> Rewrite(List<Token> t)
    {
        t = new List<Token>(t);
        for (int i = 0; i < t.Count; i++)
        {
            Token tk = t[i];
            // dbo.Name -> Name
            if (tk.Is("dbo") && i + 1 < t.Count && t[i + 1].Is("."))
            {
                t.RemoveRange(i, 2); i--; continue;
            }
            if (tk.Kind == Tk.Quoted)
            {
                t[i] = new Token(Tk.Word, Regex.IsMatch(tk.Text, @"^[A-Za-z_][A-Za-z0-9_]*$") ? tk.Text : "\"" + tk.Text + "\"");
                continue;
            }
            if (tk.Kind != Tk.Word) continue;
            int nx = Next(t, i);
            bool call = nx < t.Count && t[nx].Is("(");

            if (call && (tk.Is("CAST") || tk.Is("TRY_CAST")))
            {
                // CAST(expr AS type): the type is mapped; TRY_CAST gives NULL where CAST fails.
                int close = Close(t, nx);
                int asAt = LastTopLevel(t, nx + 1, close, "AS");
                string type = MapType(TypeText(t, asAt + 1, close));
                var inner = Rewrite(t.GetRange(nx + 1, asAt - nx - 1));
                string text = tk.Is("CAST")
                    ? "CAST(" + Join(inner) + " AS " + type + ")"
                    : "try_cast((" + Join(inner) + ")::text, NULL::" + type + ")";
                Replace(t, i, close, text);
            }
            else if (call && tk.Is("CONVERT"))
            {
                // CONVERT(type, expr [, style]) -> CAST(expr AS type)
                int close = Close(t, nx);
                int comma = FirstTopLevel(t, nx + 1, close, ",");
                int comma2 = FirstTopLevel(t, comma + 1, close, ",");
                string type = MapType(TypeText(t, nx + 1, comma));
                if (type == "citext") type = "varchar";
                // The style argument past the second comma is ignored, so dates and numbers become
                // text the way PostgreSQL's cast writes them, not in the format SQL Server's style
                // code picks.
                var inner = Rewrite(t.GetRange(comma + 1, (comma2 < 0 ? close : comma2) - comma - 1));
                Replace(t, i, close, "CAST(" + Join(inner) + " AS " + type + ")");
            }
            else if (call && (tk.Is("DATEPART") || tk.Is("DATEADD") || tk.Is("DATEDIFF")))
            {
                // The date part is a bare word in T-SQL; it is passed as a string here.
                int part = Next(t, nx);
                t[part] = new Token(Tk.Str, "'" + t[part].Text.ToLowerInvariant() + "'");
            }
            else if (call && tk.Is("COALESCE") && FirstTopLevel(t, FirstTopLevel(t, nx + 1, Close(t, nx), ",") + 1, Close(t, nx), ",") < 0)
            {
                // Two-argument COALESCE types its result as ISNULL does (bit with 0 or 1).
                t[i] = new Token(Tk.Word, "isnull");
            }
            else if ((tk.Is("OUTER") || tk.Is("CROSS")) && nx < t.Count && t[nx].Is("APPLY"))
            {
                // OUTER APPLY (q) a -> LEFT JOIN LATERAL (q) a ON TRUE
                bool outer = tk.Is("OUTER");
                int open = Next(t, nx);
                int close = Close(t, open);
                int alias = Next(t, close);
                if (alias < t.Count && t[alias].Is("AS")) alias = Next(t, alias);
                t.Insert(alias + 1, new Token(Tk.Word, outer ? " ON TRUE" : ""));
                t.RemoveRange(i, nx - i + 1);
                t.Insert(i, new Token(Tk.Word, outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL"));
            }
            else if (tk.Is("LIKE") && nx < t.Count && t[nx].Kind == Tk.Str && t[nx].Text.Contains('['))
            {
                // LIKE with a character class: SIMILAR TO reads %, _ and [..] alike.
                t[i] = new Token(Tk.Word, "SIMILAR TO");
            }
        }
        RewriteTop(t);
        return t;
    }

    private static void Replace(List<Token> t, int from, int to, string text)
    {
        t.RemoveRange(from, to - from + 1);
        t.Insert(from, new Token(Tk.Word, text));
    }

    private static int FirstTopLevel(List<Token> t, int from, int to, string word)
    {
        int depth = 0;
        for (int i = from; i < to; i++)
        {
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
            else if (depth == 0 && t[i].Is(word)) return i;
        }
        return -1;
    }

    private static int LastTopLevel(List<Token> t, int from, int to, string word)
    {
        int depth = 0, found = -1;
        for (int i = from; i < to; i++)
        {
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
            else if (depth == 0 && t[i].Is(word)) found = i;
        }
        return found;
    }

    /// <summary>
    /// SELECT TOP n ... -> SELECT ... LIMIT n at the end of that SELECT; a SELECT that is one
    /// branch of a UNION is put in parentheses first. TOP (n) PERCENT keeps n percent of the rows,
    /// rounded up.
    /// </summary>
    private static void RewriteTop(List<Token> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("TOP")) continue;
            int sel = Prev(t, i);
            if (sel < 0 || !t[sel].Is("SELECT")) continue;
            int a = Next(t, i), end;
            string count;
            if (t[a].Is("("))
            {
                end = Close(t, a);
                count = Join(t.GetRange(a + 1, end - a - 1));
            }
            else { end = a; count = t[a].Text; }
            int after = Next(t, end);
            bool percent = after < t.Count && t[after].Is("PERCENT");
            if (percent) end = after;
            t.RemoveRange(i, end - i + 1);

            // Extent of this SELECT: up to the closing parenthesis or UNION at its own level.
            int depth = 0, stop = t.Count;
            for (int j = sel + 1; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) { if (depth == 0) { stop = j; break; } depth--; }
                else if (depth == 0 && (t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT"))) { stop = j; break; }
            }
            int before = Prev(t, sel);
            bool inUnion = (stop < t.Count && !t[stop].Is(")")) || (before >= 0 && (t[before].Is("ALL") || t[before].Is("UNION")));
            string limit = " LIMIT " + count;
            if (percent)
            {
                int orderAt = LastTopLevel(t, sel + 1, stop, "ORDER");
                string body = Join(t.GetRange(sel, (orderAt < 0 ? stop : orderAt) - sel));
                limit = " LIMIT (SELECT CEIL(COUNT(*) * (" + count + ") / 100.0) FROM (" + body + ") AS top_percent)";
            }
            t.Insert(stop, new Token(Tk.Word, limit + (inUnion ? ")" : "")));
            if (inUnion) t.Insert(sel, new Token(Tk.Punct, "("));
        }
    }

    /// <summary>
    /// Reads DECLARE @a TYPE = expr, ... into substitutions: later uses of @a become CAST(expr AS TYPE).
    /// Returns false when the statement is not a DECLARE.
    /// </summary>
    public static bool ReadDeclare(List<Token> stmt, Dictionary<string, List<Token>> vars)
    {
        var t = stmt.Where(x => !x.Blank).ToList();
        if (t.Count == 0 || !t[0].Is("DECLARE")) return false;
        int i = 1;
        while (i < t.Count)
        {
            string name = t[i].Text;
            int j = i + 1, depth = 0, eq = -1;
            for (; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (depth == 0 && eq < 0 && t[j].Is("=")) eq = j;
                else if (depth == 0 && t[j].Is(",")) break;
            }
            // A DECLARE written with T-SQL's optional AS before the type, as in DECLARE @a AS INT,
            // brings AS into this text, so MapType gets "ASINT", reads "asint" as the type name
            // and returns it unmapped, where SQL Server takes it as int.
            string type = MapType(string.Concat(t.Skip(i + 1).Take((eq < 0 ? j : eq) - i - 1).Select(x => x.Text)));
            var value = eq < 0 ? new List<Token> { new Token(Tk.Word, "NULL") } : Substitute(t.GetRange(eq + 1, j - eq - 1), vars);
            if (type == "citext" && value.Count(x => !x.Blank) == 1 && value.First(x => !x.Blank).Kind == Tk.Var)
            {
                // A string variable set from a parameter stays untyped, so that it compares with
                // numeric columns as SQL Server converts varchar.
                vars[name.ToLowerInvariant()] = value;
                i = j + 1;
                continue;
            }
            var lexed = new List<Token> { new Token(Tk.Word, "CAST(") };
            foreach (var v in value) { lexed.Add(v); lexed.Add(new Token(Tk.Space, " ")); }
            lexed.Add(new Token(Tk.Word, " AS " + type + ")"));
            vars[name.ToLowerInvariant()] = lexed;
            i = j + 1;
        }
        return true;
    }

    public static List<Token> Substitute(List<Token> t, Dictionary<string, List<Token>> vars)
    {
        var r = new List<Token>();
        foreach (var tk in t)
        {
            if (tk.Kind == Tk.Var && vars.TryGetValue(tk.Text.ToLowerInvariant(), out var v)) r.AddRange(v);
            else r.Add(tk);
        }
        return r;
    }

    /// <summary>
    /// Lower-case name to the spelling the SQL wrote, so that result columns keep their case; an
    /// alias after AS wins over other uses of the name.
    /// </summary>
    public static Dictionary<string, string> Spellings(List<Token> tokens)
    {
        var map = new Dictionary<string, string>();
        var solid = tokens.Where(x => !x.Blank).ToList();
        for (int i = 0; i < solid.Count; i++)
        {
            if (solid[i].Kind != Tk.Word && solid[i].Kind != Tk.Quoted) continue;
            string key = solid[i].Text.ToLowerInvariant();
            bool alias = i > 0 && solid[i - 1].Is("AS");
            if (alias || !map.ContainsKey(key)) map[key] = solid[i].Text;
        }
        return map;
    }
}
