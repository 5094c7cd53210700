// SQL Server replacement: one client connection, with its own PostgreSQL connection. Runs the
// requests and writes result sets, row counts and errors back as TDS tokens.
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub;

public sealed class Session
{
    private readonly TcpClient _client;
    private TdsStream _tds;
    private NpgsqlConnection _pg;
    private NpgsqlTransaction _tx;
    private long _txId;

    public Session(TcpClient client) { _client = client; }

    public void Run()
    {
        try
        {
            _tds = new TdsStream(_client.GetStream());
            while (true)
            {
                var msg = _tds.Read();
                if (msg == null) break;
                var (type, data) = msg.Value;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: Transaction(data); break;
                    // Attention is answered with a DONE that carries the attention flag. Nothing
                    // is cancelled, because each request here has already run to its end before
                    // the next message is read.
                    case 0x06:
                        var w = new TdsWriter();
                        w.Done(0xFD, 0x20, 0);
                        _tds.Send(0x04, w.ToArray());
                        break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.WriteLine(e); }
        finally
        {
            _pg?.Dispose();
            _client.Dispose();
        }
    }

    private void PreLogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS off.
        var opts = new (byte id, byte[] data)[]
        {
            (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }),
            (3, new byte[4]), (4, new byte[] { 0 }),
        };
        var w = new TdsWriter();
        int offset = opts.Length * 5 + 1;
        foreach (var (id, d) in opts)
        {
            w.Byte(id); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset); w.Byte(0); w.Byte((byte)d.Length);
            offset += d.Length;
        }
        w.Byte(0xFF);
        foreach (var (_, d) in opts) w.Bytes(d);
        _tds.Send(0x04, w.ToArray());
    }

    private void Login(byte[] data)
    {
        // Only the packet size is read from the login record. User name and password are neither
        // checked nor used, unlike SQL Server, and every login runs on the same PostgreSQL
        // account.
        int size = BitConverter.ToInt32(data, 8);
        _pg = new NpgsqlConnection(Program.PgConnection);
        _pg.Open();
        var w = new TdsWriter();
        // The database change always reports BuscaGrupos, whatever database the client named.
        w.EnvChange(1, "BuscaGrupos", "master");
        w.EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]);
        w.Token(0xAD, t =>
        {
            t.Byte(1);
            t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            t.BVarchar("Microsoft SQL Server");
            t.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        });
        w.EnvChange(4, size.ToString(), "4096");
        w.Done(0xFD, 0, 0);
        _tds.Send(0x04, w.ToArray());
        _tds.PacketSize = size;
    }

    private void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
        var w = new TdsWriter();
        Execute(w, TSql.Lex(sql), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
        _tds.Send(0x04, w.ToArray());
    }

    private void Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort nameLen = r.UShort();
        // Of the procedure IDs SQL Server accepts in place of a name, only 10 (sp_executesql) is
        // known here; any other becomes "?" and is answered as a missing procedure.
        string proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Ucs2(nameLen);
        r.UShort();
        var values = new List<(string name, object value)>();
        while (!r.End)
        {
            string name = r.BVarchar();
            r.Byte();
            var type = TdsType.Parse(r);
            values.Add((name, type.ReadValue(r)));
        }

        var w = new TdsWriter();
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        List<Token> body;
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            body = TSql.Lex((string)values[0].value);
            foreach (var (name, value) in values.Skip(2)) args[name] = value;
        }
        else
        {
            string key = proc.Replace("[", "").Replace("]", "");
            if (key.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) key = key[4..];
            if (!Program.Procedures.TryGetValue(key, out var p))
            {
                w.Error($"Could not find stored procedure '{proc}'.");
                w.Done(0xFE, 0x02, 0);
                _tds.Send(0x04, w.ToArray());
                return;
            }
            body = ProcedureBody(p, values, args);
        }
        bool ok = Execute(w, body, args, true);
        // The return status is always 0 and no RETURNVALUE tokens follow, so OUTPUT parameters and
        // RETURN values never reach the client, unlike SQL Server.
        if (ok) { w.Byte(0x79); w.Int(0); }
        w.Done(0xFE, ok ? 0 : 0x02, 0);
        _tds.Send(0x04, w.ToArray());
    }

    /// <summary>
    /// The procedure's statements for this call: positional or named values bound to its
    /// parameters, defaults for the rest, and each table-valued one loaded into a temporary table.
    /// </summary>
    private List<Token> ProcedureBody(Procedure p, List<(string name, object value)> values, Dictionary<string, object> args)
    {
        var vars = new Dictionary<string, List<Token>>();
        for (int i = 0; i < p.Params.Count; i++)
        {
            var (name, type, def) = p.Params[i];
            int at = values.FindIndex(v => string.Equals(v.name, name, StringComparison.OrdinalIgnoreCase));
            bool given = at >= 0 || (i < values.Count && values[i].name == "");
            object value = at >= 0 ? values[at].value : given ? values[i].value : null;
            if (Program.TableTypes.TryGetValue(type, out var cols))
            {
                string table = "tvp_" + name.TrimStart('@').ToLowerInvariant();
                new NpgsqlCommand($"DROP TABLE IF EXISTS {table}; CREATE TEMP TABLE {table} ({string.Join(", ", cols.Select(c => c.name + " " + c.type))})", _pg).ExecuteNonQuery();
                foreach (object[] row in (value as List<object[]>) ?? new List<object[]>())
                {
                    var cmd = new NpgsqlCommand($"INSERT INTO {table} VALUES ({string.Join(", ", row.Select((_, k) => "$" + (k + 1)))})", _pg);
                    foreach (object v in row) cmd.Parameters.Add(Param(v));
                    cmd.ExecuteNonQuery();
                }
                vars[name.ToLowerInvariant()] = new List<Token> { new Token(Tk.Word, table) };
            }
            else if (given) args[name] = value;
            else vars[name.ToLowerInvariant()] = def ?? new List<Token> { new Token(Tk.Word, "NULL") };
            if (given && !vars.ContainsKey(name.ToLowerInvariant()))
                vars[name.ToLowerInvariant()] = TSql.Lex("CAST(" + name + " AS " + TSql.MapType(type) + ")");
        }
        return TSql.Substitute(p.Body, vars);
    }

    private void Transaction(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort kind = r.UShort();
        var w = new TdsWriter();
        byte[] id = BitConverter.GetBytes(_txId);
        if (kind == 5)
        {
            // Nested BEGINs share one PostgreSQL transaction and the first COMMIT ends all of it,
            // where SQL Server commits only when the outermost level commits.
            _tx ??= _pg.BeginTransaction();
            id = BitConverter.GetBytes(++_txId);
            w.EnvChange(8, id, new byte[0]);
        }
        else if (kind == 7 || kind == 8)
        {
            if (_tx != null)
            {
                if (kind == 7) _tx.Commit(); else _tx.Rollback();
                _tx.Dispose();
                _tx = null;
            }
            w.EnvChange((byte)(kind == 7 ? 9 : 10), new byte[0], id);
        }
        w.Done(0xFD, 0, 0);
        _tds.Send(0x04, w.ToArray());
    }

    /// <summary>Runs each statement of a batch; false when one failed (its error is written).</summary>
    private bool Execute(TdsWriter w, List<Token> tokens, Dictionary<string, object> args, bool inProc)
    {
        byte done = inProc ? (byte)0xFF : (byte)0xFD;
        var spell = TSql.Spellings(tokens);
        var vars = new Dictionary<string, List<Token>>();
        foreach (var stmt in TSql.Split(tokens))
        {
            var solid = stmt.Where(x => !x.Blank).ToList();
            // SET and RETURN statements are skipped here: SET options and SET @variable
            // assignments have no effect, and statements after a RETURN still run, unlike SQL
            // Server.
            if (solid[0].Is("SET") || solid[0].Is("RETURN")) continue;
            if (TSql.ReadDeclare(stmt, vars)) continue;
            string sql = TSql.Join(TSql.Rewrite(TSql.Substitute(stmt, vars)));
            try
            {
                Run(w, sql, args, spell, done);
            }
            catch (Exception e) when (e is NpgsqlException || e is InvalidCastException || e is OverflowException || e is FormatException)
            {
                w.Error(e is PostgresException pe ? pe.MessageText : e.Message);
                Console.WriteLine("-- " + e.Message + "\n" + sql);
                if (!inProc) w.Done(0xFD, 0x02, 0);
                return false;
            }
        }
        if (!inProc) w.Done(0xFD, 0, 0);
        return true;
    }

    private void Run(TdsWriter w, string sql, Dictionary<string, object> args, Dictionary<string, string> spell, byte done)
    {
        NpgsqlCommand cmd = Command(sql, args, false);
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                using var reader = cmd.ExecuteReader();
                if (reader.FieldCount == 0)
                {
                    // INSERT, DELETE and UPDATE carry their own command code, so that the client counts their rows.
#pragma warning disable CS0618 // Statements is the statement type of a plain command (not a DbBatch).
                    int command = reader.Statements[0].StatementType switch
#pragma warning restore CS0618
                    {
                        StatementType.Insert => 0xC3, StatementType.Delete => 0xC4, StatementType.Update => 0xC5, _ => 0xC1,
                    };
                    w.Done(done, 0x11, reader.RecordsAffected, command);
                    return;
                }
                WriteResult(w, reader, spell, done);
                return;
            }
            catch (PostgresException e) when (attempt < 20 && e.SqlState == "42P18")
            {
                // A parameter that its context can't type is sent as text.
                string text = cmd.CommandText;
                cmd = Command(sql, args, true);
                cmd.CommandText = text;
            }
            catch (PostgresException e) when (attempt < 20 && e.SqlState == "42804" && e.Position > 0
                                             && Regex.IsMatch(e.MessageText, @"^CASE types (numeric|text|citext|character varying) and (numeric|text|citext|character varying) "))
            {
                // SQL Server gives a CASE the type of highest precedence: its string results
                // are converted to numeric.
                cmd.CommandText = CastCaseBranches(cmd.CommandText, e.Position - 1, e.MessageText.StartsWith("CASE types numeric"));
            }
        }
    }

    /// <summary>The statement with each use of a parameter bound to a positional one.</summary>
    private NpgsqlCommand Command(string sql, Dictionary<string, object> args, bool typed)
    {
        var cmd = new NpgsqlCommand { Connection = _pg };
        var sb = new StringBuilder();
        Token previous = null;
        foreach (var t in TSql.Lex(sql))
        {
            if (t.Kind == Tk.Var && args.TryGetValue(t.Text, out object v))
            {
                var p = Param(v, typed);
                // PostgreSQL reads an untyped CASE operand as text; T-SQL compares it as its own type.
                if (previous != null && previous.Is("CASE") && v is int or short or long or decimal) { p.NpgsqlDbType = NpgsqlDbType.Numeric; p.Value = Convert.ToDecimal(v); }
                cmd.Parameters.Add(p);
                sb.Append('$').Append(cmd.Parameters.Count);
            }
            else sb.Append(t.Text);
            if (!t.Blank) previous = t;
        }
        cmd.CommandText = sb.ToString();
        return cmd;
    }

    /// <summary>
    /// Converts to numeric the string results of the CASE whose branch at <paramref name="position"/>
    /// failed: that branch when the CASE's other results are numeric, else the other results.
    /// </summary>
    private static string CastCaseBranches(string sql, int position, bool failingIsString)
    {
        var t = TSql.Lex(sql);
        int pos = 0, at = 0;
        for (; at < t.Count && pos + t[at].Text.Length <= position; at++) pos += t[at].Text.Length;
        int depth = 0, caseAt = -1;
        for (int i = at - 1; i >= 0 && caseAt < 0; i--)
        {
            if (t[i].Is(")") || t[i].Is("END")) depth++;
            else if (t[i].Is("(")) depth--;
            else if (t[i].Is("CASE") && depth-- == 0) caseAt = i;
        }
        // Result branches of that CASE: (first token, end) after each THEN and ELSE.
        var branches = new List<(int from, int to)>();
        depth = 0;
        for (int i = caseAt + 1; i < t.Count; i++)
        {
            if (t[i].Is("(") || t[i].Is("CASE")) depth++;
            else if (t[i].Is(")") || t[i].Is("END")) { if (depth-- == 0) break; }
            else if (depth == 0 && (t[i].Is("THEN") || t[i].Is("ELSE")))
            {
                int end = i + 1, d = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end].Is("(") || t[end].Is("CASE")) d++;
                    else if (t[end].Is(")") || t[end].Is("END")) { if (d-- == 0) break; }
                    else if (d == 0 && (t[end].Is("WHEN") || t[end].Is("ELSE"))) break;
                }
                branches.Add((i + 1, end));
                i = end - 1;
            }
        }
        foreach (var (from, to) in branches.OrderByDescending(b => b.from))
        {
            bool failing = from <= at && at < to;
            if (failing != failingIsString) continue;
            t.Insert(to, new Token(Tk.Word, ") AS numeric)"));
            t.Insert(from, new Token(Tk.Word, " CAST(("));
        }
        return TSql.Join(t);
    }

    private static NpgsqlParameter Param(object v, bool typed = false)
    {
        var p = new NpgsqlParameter { NpgsqlDbType = typed ? NpgsqlDbType.Text : NpgsqlDbType.Unknown };
        switch (v)
        {
            case null: p.Value = DBNull.Value; break;
            case byte[] b: p.NpgsqlDbType = NpgsqlDbType.Bytea; p.Value = b; break;
            case bool b: p.Value = b ? "1" : "0"; break;
            case DateTime d: p.Value = d.ToString("yyyy-MM-dd HH:mm:ss.fff"); break;
            case IFormattable f: p.Value = f.ToString(null, System.Globalization.CultureInfo.InvariantCulture); break;
            default: p.Value = v.ToString(); break;
        }
        return p;
    }

    private enum Col { Int, Short, Bit, Dec, Float, Date, Text, Bin }

    private static void WriteResult(TdsWriter w, NpgsqlDataReader reader, Dictionary<string, string> spell, byte done)
    {
        int n = reader.FieldCount;
        var kinds = new Col[n];
        for (int i = 0; i < n; i++)
        {
            Type ft = reader.GetFieldType(i);
            kinds[i] = ft == typeof(int) || ft == typeof(long) ? Col.Int
                : ft == typeof(short) ? Col.Short
                : ft == typeof(bool) ? Col.Bit
                : ft == typeof(decimal) ? Col.Dec
                : ft == typeof(double) || ft == typeof(float) ? Col.Float
                : ft == typeof(DateTime) || ft == typeof(DateOnly) ? Col.Date
                : ft == typeof(byte[]) ? Col.Bin : Col.Text;
        }
        var rows = new List<object[]>();
        var scale = new int[n];
        while (reader.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++)
            {
                object v = reader.IsDBNull(i) ? null : kinds[i] == Col.Text ? reader.GetValue(i).ToString() : reader.GetValue(i);
                if (v is decimal d) scale[i] = Math.Max(scale[i], (decimal.GetBits(d)[3] >> 16) & 0xFF);
                row[i] = v;
            }
            rows.Add(row);
        }

        w.Byte(0x81);
        w.UShort(n);
        for (int i = 0; i < n; i++)
        {
            w.Int(0);
            w.UShort(0x01 | 0x08);
            switch (kinds[i])
            {
                case Col.Int: w.Byte(0x26); w.Byte(4); break;
                case Col.Short: w.Byte(0x26); w.Byte(2); break;
                case Col.Bit: w.Byte(0x68); w.Byte(1); break;
                // Decimal columns always report precision 38, with the largest scale seen among
                // the rows, instead of the declared type that SQL Server reports.
                case Col.Dec: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte((byte)scale[i]); break;
                case Col.Float: w.Byte(0x6D); w.Byte(8); break;
                // Date-only and timestamp values are all sent as datetime, rounded to 1/300-second
                // ticks, so a date column arrives as datetime, unlike SQL Server.
                case Col.Date: w.Byte(0x6F); w.Byte(8); break;
                // Every text column goes out as nvarchar(max) and every binary one as
                // varbinary(max), whatever its declared length, unlike SQL Server.
                case Col.Text: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                case Col.Bin: w.Byte(0xA5); w.UShort(0xFFFF); break;
            }
            string name = reader.GetName(i);
            if (name == "?column?") name = "";
            w.BVarchar(spell.TryGetValue(name.ToLowerInvariant(), out string s) ? s : name);
        }

        foreach (var row in rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i];
                switch (kinds[i])
                {
                    case Col.Int:
                        if (v == null) w.Byte(0); else { w.Byte(4); w.Int(Convert.ToInt32(v)); }
                        break;
                    case Col.Short:
                        if (v == null) w.Byte(0); else { w.Byte(2); w.UShort((short)v); }
                        break;
                    case Col.Bit:
                        if (v == null) w.Byte(0); else { w.Byte(1); w.Byte((byte)((bool)v ? 1 : 0)); }
                        break;
                    case Col.Dec:
                        if (v == null) { w.Byte(0); break; }
                        decimal d = (decimal)v;
                        var mag = BigInteger.Abs(new BigInteger(decimal.Round(d * (decimal)Math.Pow(10, scale[i]))));
                        byte[] b = new byte[16];
                        mag.ToByteArray(isUnsigned: true).CopyTo(b, 0);
                        w.Byte(17); w.Byte((byte)(d < 0 ? 0 : 1)); w.Bytes(b);
                        break;
                    case Col.Float:
                        if (v == null) w.Byte(0); else { w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); }
                        break;
                    case Col.Date:
                        if (v == null) { w.Byte(0); break; }
                        DateTime dt = v is DateOnly od ? od.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                        w.Byte(8);
                        w.Int((dt.Date - new DateTime(1900, 1, 1)).Days);
                        w.Int((int)Math.Min(Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3), 25919999));
                        break;
                    case Col.Text:
                    case Col.Bin:
                        if (v == null) { w.ULong(0xFFFFFFFFFFFFFFFF); break; }
                        byte[] bytes = v is byte[] raw ? raw : Encoding.Unicode.GetBytes((string)v);
                        w.ULong((ulong)bytes.Length);
                        if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); }
                        w.Int(0);
                        break;
                }
            }
        }
        w.Done(done, 0x11, rows.Count);
    }
}
