// SQL Server replacement: a loopback TDS 7.4 listener in front of PostgreSQL. It loads the
// faculty schema (db/schema.sql, T-SQL) on start, keeps its procedures and table types, and runs
// every batch, sp_executesql call, procedure call and transaction request of the program on
// PostgreSQL through Npgsql.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub;

/// <summary>
/// Procedures are kept in this process's memory, not in the database, so they exist only while it
/// runs and come only from the schema file, unlike SQL Server, which stores them with the database.
/// </summary>
public sealed class Procedure
{
    public string Name;
    public List<(string name, string type, List<Token> defaultValue)> Params = new();
    public List<Token> Body;
}

public static class Program
{
    public static string PgConnection;
    public static readonly Dictionary<string, Procedure> Procedures = new(StringComparer.OrdinalIgnoreCase);
    public static readonly Dictionary<string, List<(string name, string type)>> TableTypes = new(StringComparer.OrdinalIgnoreCase);

    // PostgreSQL's side of what T-SQL has built in: ISNULL, GETDATE, DATEPART, ROUND with a
    // truncating third argument, TRY_CAST, + between strings, and bit compared with 0 and 1.
    private static readonly string[] Support =
    {
        "CREATE EXTENSION IF NOT EXISTS citext",
        "CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)'",
        "CREATE OR REPLACE FUNCTION isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2 <> 0)'",
        "CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP'",
        "CREATE OR REPLACE FUNCTION datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT date_part($1, $2)::integer'",
        "CREATE OR REPLACE FUNCTION round(numeric, integer, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END'",
        "CREATE OR REPLACE FUNCTION round(double precision, integer, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT round($1::numeric, $2, $3)::double precision'",
        @"CREATE OR REPLACE FUNCTION try_cast(v text, t anyelement) RETURNS anyelement LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
  IF v IS NULL THEN RETURN NULL; END IF;
  IF pg_typeof(t) IN ('double precision'::regtype, 'numeric'::regtype, 'integer'::regtype) THEN
    IF v !~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN RETURN NULL; END IF;
  END IF;
  EXECUTE format('SELECT %L::%s', v, pg_typeof(t)) INTO t;
  RETURN t;
EXCEPTION WHEN others THEN RETURN NULL;
END $$",
        "CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat)",
        "CREATE OR REPLACE FUNCTION bit_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)'",
        "CREATE OR REPLACE FUNCTION bit_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)'",
        "CREATE OR REPLACE FUNCTION bit_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 = ($1 <> 0)'",
        "CREATE OR REPLACE FUNCTION bit_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 <> ($1 <> 0)'",
        "CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bit_eq)",
        "CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bit_ne)",
        "CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = bit_eq)",
        "CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = bit_ne)",
    };

    public static int Main(string[] args)
    {
        int port = 14330;
        string schema = null;
        PgConnection = "Host=127.0.0.1;Port=54329;Username=buscagrupos;Database=buscagrupos";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--pg") PgConnection = args[i + 1];
            else if (args[i] == "--schema") schema = args[i + 1];
        }

        using (var conn = new NpgsqlConnection(PgConnection))
        {
            conn.Open();
            // isnull here is COALESCE, which takes the type of the wider argument, while SQL
            // Server's ISNULL gives the first argument's type. getdate returns LOCALTIMESTAMP,
            // which PostgreSQL fixes at transaction start, so it repeats within one transaction,
            // unlike SQL Server.
            foreach (string sql in Support)
            {
                try { new NpgsqlCommand(sql, conn).ExecuteNonQuery(); }
                catch (PostgresException e) when (e.SqlState is "42723" or "42710") { }
            }
            if (schema != null) LoadSchema(conn, File.ReadAllText(schema));
            conn.ReloadTypes();
        }

        // The default port is 14330, not SQL Server's usual 1433.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"TDS listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Applies the T-SQL schema: batches split by GO; tables are created with their types mapped,
    /// table types and procedures are kept for the calls that use them.
    /// </summary>
    private static void LoadSchema(NpgsqlConnection conn, string text)
    {
        var batches = System.Text.RegularExpressions.Regex.Split(text, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        foreach (string batch in batches)
        {
            var tokens = TSql.Lex(batch);
            var solid = tokens.Where(t => !t.Blank).ToList();
            if (solid.Count == 0) continue;
            if (solid[0].Is("CREATE") && (solid[1].Is("PROCEDURE") || solid[1].Is("PROC")))
                ReadProcedure(solid);
            else if (solid[0].Is("CREATE") && solid[1].Is("TYPE"))
                TableTypes[NameAt(solid, 2, out int at)] = ReadColumns(solid, at + 3);
            else
                foreach (var stmt in TSql.Split(tokens))
                    new NpgsqlCommand(CreateTable(stmt), conn).ExecuteNonQuery();
        }
    }

    /// <summary>Name at index i, without a "dbo." prefix; <paramref name="last"/> is its last token.</summary>
    private static string NameAt(List<Token> t, int i, out int last)
    {
        if (t[i].Is("dbo") && t[i + 1].Is(".")) i += 2;
        last = i;
        return t[i].Text;
    }

    /// <summary>Columns "name TYPE ..." of a parenthesised list starting at <paramref name="open"/>.</summary>
    private static List<(string, string)> ReadColumns(List<Token> t, int open)
    {
        var cols = new List<(string, string)>();
        int i = open + 1;
        while (i < t.Count && !t[i].Is(")"))
        {
            string name = t[i].Text;
            var type = new StringBuilder(t[i + 1].Text);
            i += 2;
            if (t[i].Is("("))
                while (!t[i - 1].Is(")")) type.Append(t[i++].Text);
            cols.Add((name, TSql.MapType(type.ToString())));
            int depth = 0;
            while (i < t.Count && !(depth == 0 && (t[i].Is(",") || t[i].Is(")"))))
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")")) depth--;
                i++;
            }
            if (t[i].Is(",")) i++;
        }
        return cols;
    }

    /// <summary>CREATE TABLE with each column's type mapped to PostgreSQL's.</summary>
    private static string CreateTable(List<Token> stmt)
    {
        var t = TSql.Rewrite(stmt).Where(x => !x.Blank).ToList();
        if (!(t[0].Is("CREATE") && t[1].Is("TABLE"))) return TSql.Join(TSql.Rewrite(stmt));
        // An existing table is kept, where SQL Server's CREATE TABLE would fail on it.
        var sb = new StringBuilder("CREATE TABLE IF NOT EXISTS " + t[2].Text + " (");
        int depth = 0;
        bool start = true;
        for (int i = 4; i < t.Count - 1; i++)
        {
            if (start && !(t[i].Is("CONSTRAINT") || t[i].Is("PRIMARY") || t[i].Is("UNIQUE") || t[i].Is("FOREIGN")))
            {
                string type = t[i + 1].Text;
                int j = i + 2;
                if (j < t.Count && t[j].Is("(")) { while (!t[j].Is(")")) type += t[j++].Text; type += ")"; j++; }
                sb.Append(t[i].Text).Append(' ').Append(TSql.MapType(type)).Append(' ');
                i = j - 1;
                start = false;
                continue;
            }
            start = false;
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")")) depth--;
            if (depth == 0 && t[i].Is(",")) start = true;
            sb.Append(t[i].Text).Append(' ');
        }
        return sb.Append(')').ToString();
    }

    private static void ReadProcedure(List<Token> t)
    {
        var p = new Procedure { Name = NameAt(t, 2, out int i) };
        i++;
        if (t[i].Is("(")) i++;
        while (t[i].Kind == Tk.Var)
        {
            string name = t[i++].Text;
            var type = new StringBuilder();
            while (!(t[i].Is(",") || t[i].Is("=") || t[i].Is("AS") || t[i].Is("READONLY") || t[i].Is(")") || t[i].Is("OUTPUT")))
            {
                if (t[i].Is("(")) while (!t[i - 1].Is(")")) type.Append(t[i++].Text);
                else type.Append(t[i++].Text);
            }
            List<Token> def = null;
            if (t[i].Is("=")) { def = new List<Token> { t[i + 1] }; i += 2; }
            while (t[i].Is("READONLY") || t[i].Is("OUTPUT")) i++;
            // OUTPUT is skipped, so the parameter acts only as an input, whereas SQL Server sends
            // an OUTPUT parameter's final value back to the caller.
            p.Params.Add((name, type.ToString().Replace("dbo.", ""), def));
            if (t[i].Is(",")) i++;
        }
        if (t[i].Is(")")) i++;
        i++; // AS
        var body = t.Skip(i).ToList();
        if (body.Count > 1 && body[0].Is("BEGIN") && body[^1].Is("END")) body = body.GetRange(1, body.Count - 2);
        p.Body = new List<Token>();
        foreach (var tk in body) { p.Body.Add(tk); p.Body.Add(new Token(Tk.Space, " ")); }
        // A later procedure with the same name replaces the earlier one, where SQL Server reports
        // that the object already exists.
        Procedures[p.Name] = p;
    }
}
