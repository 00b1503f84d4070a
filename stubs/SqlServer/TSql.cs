// Stand-in for SQL Server: runs T-SQL on PostgreSQL. Control flow, variables, procedure calls and
// transactions are interpreted here; each query, DML or DDL statement is parsed with ScriptDom and
// rewritten for PostgreSQL token by token (Rw), with T-SQL variables sent as PostgreSQL parameters.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;

/// <summary>
/// Var holds one T-SQL variable, coercing each value it gets to its declared type name. Exec walks
/// the parsed statements, keeping variables, control flow, procedure calls and CATCH state in
/// memory. Every other statement goes through Rw and then Pg. Rw visits a fragment's syntax tree
/// and edits a copy of its token texts, replacing each variable with a numbered parameter.
/// </summary>
class Var
{
    public string Type; public object Value;
    /// <summary>
    /// The type name keeps no length, precision or scale. A longer string stays whole and a decimal
    /// keeps all its digits, whereas SQL Server truncates to the declared length and rounds to the
    /// declared scale.
    /// </summary>
    public Var(string type, object v) { Type = type.ToLowerInvariant(); Value = Coerce(v, Type); }

    public static object Coerce(object v, string type)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (type)
        {
            case "int": case "smallint": case "tinyint": return v is bool b ? (b ? 1 : 0) : v is string s ? int.Parse(s.Trim(), inv) : Convert.ToInt32(v, inv);
            case "bigint": return Convert.ToInt64(v is bool b2 ? (b2 ? 1 : 0) : v, inv);
            case "bit": return v is string s2 ? s2.Trim() == "1" || s2.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, inv);
            case "decimal": case "numeric": case "money": case "smallmoney": return Convert.ToDecimal(v, inv);
            case "float": case "real": return Convert.ToDouble(v, inv);
            case "datetime": case "smalldatetime": case "datetime2": case "date":
                return v is string s3 ? DateTime.Parse(s3, inv) : Convert.ToDateTime(v, inv);
            case "uniqueidentifier": return v is Guid ? v : Guid.Parse(v.ToString());
            case "varbinary": case "binary": case "image": return v;
            default: return v is bool b3 ? (b3 ? "1" : "0") : v is string ? v : Convert.ToString(v, inv);
        }
    }

    public static string TypeName(DataTypeReference t) =>
        t is SqlDataTypeReference s ? s.SqlDataTypeOption.ToString().ToLowerInvariant() : "nvarchar";
}

class Proc
{
    public string Name; public ProcedureStatementBody Body;

    public static IEnumerable<Proc> Load(string text) =>
        Exec.Parse(text).Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>()
            .Select(p => new Proc { Name = p.ProcedureReference.Name.BaseIdentifier.Value, Body = p });
}

class Exec
{
    readonly Session S;
    readonly byte _Done;
    public Dictionary<string, Var> V = new(StringComparer.OrdinalIgnoreCase);
    public int? Ret;
    public long RowCount;
    public int TranCount => S.TranCount;
    Exception _LastError;

    public Exec(Session s, byte doneToken) { S = s; _Done = doneToken; }

    public static TSqlScript Parse(string text)
    {
        var script = new TSql160Parser(true).Parse(new StringReader(text), out var errors);
        if (errors.Count > 0)
            throw new TsqlException(102, $"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}");
        return (TSqlScript)script;
    }

    public int RunBatch(string text, Dictionary<string, Var> vars)
    {
        if (vars != null) V = vars;
        foreach (var b in Parse(text).Batches)
            RunList(b.Statements);
        return Ret ?? 0;
    }

    void RunList(IEnumerable<TSqlStatement> list)
    {
        foreach (var st in list)
        {
            if (Ret != null) return;
            Run(st);
        }
    }

    public object Get(string name) =>
        V.TryGetValue(name, out var v) ? v.Value : throw new TsqlException(137, $"Must declare the scalar variable \"{name}\".");

    void Set(string name, object value)
    {
        if (!V.TryGetValue(name, out var v)) throw new TsqlException(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = Var.Coerce(value, v.Type);
    }

    void Run(TSqlStatement st)
    {
        switch (st)
        {
            case BeginEndBlockStatement b: RunList(b.StatementList.Statements); break;
            case IfStatement i:
                if (Bool(i.Predicate)) Run(i.ThenStatement);
                else if (i.ElseStatement != null) Run(i.ElseStatement);
                break;
            case WhileStatement w:
                while (Ret == null && Bool(w.Predicate)) Run(w.Statement);
                break;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                    V[e.VariableName.Value] = new Var(Var.TypeName(e.DataType), e.Value == null ? null : Eval(e.Value));
                break;
            case SetVariableStatement s:
                // Compound assignment such as SET @n += 1 raises an error here, though SQL Server
                // accepts it.
                if (s.AssignmentKind != AssignmentKind.Equals) throw new TsqlException(50000, "Compound assignment is not supported.");
                Set(s.Variable.Name, Eval(s.Expression));
                break;
            case PredicateSetStatement p:
                if ((p.Options & SetOptions.NoCount) != 0) S.NoCount = p.IsOn;
                break;
            // These statements are dropped. PRINT sends no message, SET ROWCOUNT limits nothing,
            // SAVE TRANSACTION makes no savepoint and the isolation level is left as it was,
            // unlike SQL Server.
            case SetTransactionIsolationLevelStatement: case PrintStatement: case SaveTransactionStatement: case SetRowCountStatement: break;
            case ReturnStatement r: Ret = r.Expression == null ? 0 : Convert.ToInt32(Eval(r.Expression)); break;
            case BeginTransactionStatement: S.Begin(); break;
            case CommitTransactionStatement: S.End(true); break;
            case RollbackTransactionStatement: S.End(false); break;
            case ExecuteStatement e: Execute(e.ExecuteSpecification); break;
            case RaiseErrorStatement re:
                var sev = Convert.ToInt32(Eval(re.SecondParameter));
                var msg = Convert.ToString(Eval(re.FirstParameter));
                foreach (var a in re.OptionalParameters)
                    msg = new System.Text.RegularExpressions.Regex("%[sdi]").Replace(msg, Convert.ToString(Eval(a)), 1);
                // A severity of 10 or less produces nothing here, whereas SQL Server sends such a
                // RAISERROR to the client as an informational message.
                if (sev >= 11) throw new TsqlException(50000, msg);
                break;
            case ThrowStatement t:
                // _LastError outlives its CATCH block, so a bare THROW after one has run rethrows
                // that error. SQL Server raises 10704 for a bare THROW anywhere outside a CATCH.
                if (t.ErrorNumber == null) throw _LastError ?? new TsqlException(10704, "THROW without parameters outside a CATCH block.");
                throw new TsqlException(Convert.ToInt32(Eval(t.ErrorNumber)), Convert.ToString(Eval(t.Message)));
            case TryCatchStatement tc:
                try { RunList(tc.TryStatements.Statements); }
                catch (Exception ex) when (ex is TsqlException || ex is PostgresException)
                {
                    _LastError = ex;
                    RunList(tc.CatchStatements.Statements);
                }
                break;
            case ProcedureStatementBody p:
                // Procedures are kept in memory per database, and a CREATE of a name already
                // present replaces it, where SQL Server reports that an object of that name
                // already exists.
                lock (Program.Procs)
                {
                    if (!Program.Procs.TryGetValue(S.Database, out var procs))
                        Program.Procs[S.Database] = procs = new(StringComparer.OrdinalIgnoreCase);
                    procs[p.ProcedureReference.Name.BaseIdentifier.Value] = new Proc { Name = p.ProcedureReference.Name.BaseIdentifier.Value, Body = p };
                }
                S.Done(_Done, 1, 0, 0);
                break;
            case SelectStatement sel: Select(sel); break;
            case DeclareTableVariableStatement tv:
                // A table variable is a temporary table named after it, made afresh for each batch.
                var name = Rw.Q(tv.Body.VariableName.Value);
                S.Sql($"DROP TABLE IF EXISTS pg_temp.{name}");
                S.Sql($"CREATE TEMP TABLE {name} ({string.Join(", ", tv.Body.Definition.ColumnDefinitions.Select(c => Rw.Render(this, c, out _)))})");
                break;
            case InsertStatement { InsertSpecification: { InsertSource: ExecuteInsertSource src } spec }:
                InsertExec(spec, src);
                break;
            default:
                {
                    var sql = Rw.Render(this, st, out var rw);
                    var (_, _, n) = Pg(sql, rw, false);
                    RowCount = Math.Max(n, 0);
                    ushort cmd = st switch { InsertStatement => 0xC3, UpdateStatement => 0xC5, DeleteStatement => 0xC4, _ => 0 };
                    S.Done(_Done, (ushort)(cmd != 0 && !S.NoCount ? 0x11 : 1), cmd, RowCount);
                    break;
                }
        }
    }

    void Select(SelectStatement sel)
    {
        var sql = Rw.Render(this, sel, out var rw);
        var (cols, rows, _) = Pg(sql, rw, true);
        RowCount = rows.Count;
        if (rw.SetVars.Count > 0)
        {
            if (rows.Count > 0)
                for (int i = 0; i < rw.SetVars.Count; i++) Set(rw.SetVars[i], rows[^1][i]);
            return;
        }
        if (S.Capture != null)
        {
            S.Capture.AddRange(rows);
            return;
        }
        S.Result(cols, rows);
        S.Done(_Done, (ushort)(S.NoCount ? 1 : 0x11), 0xC1, rows.Count);
    }

    /// <summary>INSERT [INTO] target [(columns)] EXEC proc: the procedure's rows go into the target.</summary>
    void InsertExec(InsertSpecification spec, ExecuteInsertSource src)
    {
        var rows = new List<object[]>();
        var keep = S.Capture;
        S.Capture = rows;
        try { Execute(src.Execute); }
        finally { S.Capture = keep; }
        var target = spec.Target is VariableTableReference tv ? Rw.Q(tv.Variable.Name) : Rw.Render(this, spec.Target, out _);
        var cols = spec.Columns.Count == 0 ? "" : " (" + string.Join(", ", spec.Columns.Select(c => Rw.Render(this, c, out _))) + ")";
        foreach (var row in rows)
        {
            using var c = new NpgsqlCommand($"INSERT INTO {target}{cols} VALUES ({string.Join(", ", row.Select((_, i) => "$" + (i + 1)))})", S.Pg);
            foreach (var v in row) c.Parameters.Add(new NpgsqlParameter { Value = v ?? DBNull.Value });
            c.ExecuteNonQuery();
        }
        RowCount = rows.Count;
        S.Done(_Done, (ushort)(S.NoCount ? 1 : 0x11), 0xC3, RowCount);
    }

    void Execute(ExecuteSpecification spec)
    {
        if (spec.ExecutableEntity is ExecutableStringList sl)
        {
            var text = string.Concat(sl.Strings.Select(x => Convert.ToString(Eval(x))));
            // The string runs with the caller's variables visible, and any variables it declares
            // remain afterwards. In SQL Server, dynamic SQL runs in its own scope and sees
            // neither.
            RunBatch(text, null);
            return;
        }
        var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
        var args = pr.Parameters.Select(p => new Arg { Name = p.Variable?.Name ?? "", Output = p.IsOutput, Value = Eval(p.ParameterValue) }).ToList();
        var ret = Call(pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output && pr.Parameters[i].ParameterValue is VariableReference vr) Set(vr.Name, args[i].Value);
        if (spec.Variable != null) Set(spec.Variable.Name, ret);
    }

    /// <summary>Calls a stored procedure: binds the arguments by name (or position), runs the body,
    /// hands OUTPUT values back into the arguments and returns the return status.</summary>
    public int Call(string name, List<Arg> args)
    {
        name = name.Replace("[", "").Replace("]", "");
        // Only the last part of the name is used, so schema and database qualifiers play no part
        // in the lookup, unlike SQL Server.
        name = name[(name.LastIndexOf('.') + 1)..];
        if (!Program.Procs.TryGetValue(S.Database, out var procs) || !procs.TryGetValue(name, out var proc))
            throw new TsqlException(2812, $"Could not find stored procedure '{name}'.");
        var x = new Exec(S, 0xFF);
        var bound = new List<(Arg, string)>();
        int pos = 0;
        foreach (var p in proc.Body.Parameters)
        {
            var pname = p.VariableName.Value;
            var a = args.FirstOrDefault(a => a.Name.Equals(pname, StringComparison.OrdinalIgnoreCase))
                ?? (pos < args.Count && args[pos].Name == "" ? args[pos] : null);
            pos++;
            var v = a != null ? a.Value
                : p.Value != null ? x.Eval(p.Value)
                : throw new TsqlException(201, $"Procedure or function '{name}' expects parameter '{pname}', which was not supplied.");
            x.V[pname] = new Var(Var.TypeName(p.DataType), a != null && a.Output && p.Modifier != ParameterModifier.Output ? null : v);
            if (a != null) bound.Add((a, pname));
        }
        foreach (var a in args)
            if (a.Name != "" && !x.V.ContainsKey(a.Name))
                throw new TsqlException(8145, $"{a.Name} is not a parameter for procedure {name}.");
        x.RunList(proc.Body.StatementList?.Statements ?? new List<TSqlStatement>());
        foreach (var (a, pname) in bound)
            if (a.Output) a.Value = x.V[pname].Value;
        return x.Ret ?? 0;
    }

    public object Eval(ScalarExpression e)
    {
        switch (e)
        {
            case VariableReference v: return Get(v.Name);
            case NullLiteral: return null;
            case IntegerLiteral i: return int.Parse(i.Value);
            case StringLiteral s: return s.Value;
            case UnaryExpression { UnaryExpressionType: UnaryExpressionType.Negative, Expression: IntegerLiteral n }: return -int.Parse(n.Value);
        }
        var sql = "SELECT " + Rw.Render(this, e, out var rw);
        var (_, rows, _) = Pg(sql, rw, true);
        return rows.Count == 0 || rows[0][0] is DBNull ? null : rows[0][0];
    }

    bool Bool(BooleanExpression b)
    {
        var sql = "SELECT CASE WHEN " + Rw.Render(this, b, out var rw) + " THEN 1 ELSE 0 END";
        return (int)Pg(sql, rw, true).Rows[0][0] == 1;
    }

    /// <summary>Runs one statement on PostgreSQL; rows are read in full so the TDS column types can fit
    /// every value. Inside a transaction a failed statement is undone alone, as SQL Server does.</summary>
    (List<(string, TI)> Cols, List<object[]> Rows, int N) Pg(string sql, Rw rw, bool rows)
    {
        var tx = S.TranCount > 0;
        if (tx) S.Sql("SAVEPOINT stmt");
        try
        {
            using var c = new NpgsqlCommand(sql, S.Pg);
            c.Parameters.AddRange(rw.Ps.ToArray());
            using var r = c.ExecuteReader();
            var cols = new List<(string, TI)>();
            var data = new List<object[]>();
            if (r.FieldCount > 0)
            {
                var schema = r.GetColumnSchema();
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    data.Add(row);
                }
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var t = r.GetFieldType(i);
                    var vals = data.Select(d => d[i]).Where(v => v is not DBNull);
                    if (t != typeof(int) && t != typeof(long) && t != typeof(short) && t != typeof(bool) && t != typeof(decimal) && t != typeof(double)
                        && t != typeof(float) && t != typeof(DateTime) && t != typeof(Guid) && t != typeof(byte[]))
                    {
                        t = typeof(string);
                        foreach (var d in data) if (d[i] is not DBNull) d[i] = Convert.ToString(d[i], CultureInfo.InvariantCulture);
                    }
                    var big = t == typeof(long) ? vals.Any(v => (long)v is > int.MaxValue or < int.MinValue)
                        : t == typeof(string) ? vals.Any(v => ((string)v).Length > 4000)
                        : t == typeof(byte[]) && vals.Any(v => ((byte[])v).Length > 8000);
                    var scale = schema[i].NumericScale is int ns and >= 0 and <= 38 && schema[i].NumericPrecision is > 0 ? ns
                        : t == typeof(decimal) ? vals.Select(v => (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max() : 0;
                    cols.Add((rw.Name(r.GetName(i)), TI.For(t, big, (byte)scale)));
                }
            }
            r.Close();
            var n = r.RecordsAffected;
            if (tx) S.Sql("RELEASE SAVEPOINT stmt");
            return (cols, data, n);
        }
        catch (PostgresException e)
        {
            Console.Error.WriteLine($"{e.MessageText} in: {sql}");
            if (tx) S.Sql("ROLLBACK TO SAVEPOINT stmt");
            throw;
        }
    }
}

/// <summary>Rewrites one T-SQL fragment into PostgreSQL text by editing its tokens.</summary>
class Rw : TSqlFragmentVisitor
{
    static readonly HashSet<string> PgReserved = new() { "user", "limit", "offset", "window", "only", "both", "leading", "trailing", "array", "do",
        "returning", "analyse", "analyze", "lateral", "verbose", "symmetric", "asymmetric", "placing", "variadic", "cast", "collation" };
    static readonly Dictionary<string, string> Parts = new()
    {
        ["d"] = "day", ["dd"] = "day", ["day"] = "day", ["dy"] = "doy", ["y"] = "doy", ["dayofyear"] = "doy", ["m"] = "month", ["mm"] = "month",
        ["month"] = "month", ["yy"] = "year", ["yyyy"] = "year", ["year"] = "year", ["hh"] = "hour", ["hour"] = "hour", ["mi"] = "minute",
        ["n"] = "minute", ["minute"] = "minute", ["ss"] = "second", ["s"] = "second", ["second"] = "second", ["wk"] = "week", ["ww"] = "week",
        ["week"] = "week", ["dw"] = "dow", ["weekday"] = "dow", ["q"] = "quarter", ["qq"] = "quarter", ["quarter"] = "quarter",
        ["ms"] = "millisecond", ["millisecond"] = "millisecond"
    };
    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/DD/YY", [101] = "MM/DD/YYYY", [3] = "DD/MM/YY", [103] = "DD/MM/YYYY", [10] = "MM-DD-YY", [110] = "MM-DD-YYYY",
        [11] = "YY/MM/DD", [111] = "YYYY/MM/DD", [12] = "YYMMDD", [112] = "YYYYMMDD", [108] = "HH24:MI:SS", [8] = "HH24:MI:SS",
        [120] = "YYYY-MM-DD HH24:MI:SS", [121] = "YYYY-MM-DD HH24:MI:SS.MS", [23] = "YYYY-MM-DD", [126] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS",
        [0] = "Mon DD YYYY HH12:MIAM", [100] = "Mon DD YYYY HH12:MIAM", [106] = "DD Mon YYYY", [107] = "Mon DD, YYYY"
    };

    readonly Exec X;
    readonly IList<TSqlParserToken> T;
    readonly string[] Txt;
    readonly Dictionary<int, string> Post = new();
    readonly Dictionary<string, string> Names = new();
    public readonly List<NpgsqlParameter> Ps = new();
    public readonly List<string> SetVars = new();

    Rw(Exec x, IList<TSqlParserToken> tokens)
    {
        X = x; T = tokens;
        Txt = tokens.Select(t => t.TokenType is TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment ? " " : t.Text).ToArray();
        // T-SQL reads "= 3ORDER BY" as a number and a keyword; PostgreSQL needs the space between them.
        for (int i = 0; i + 1 < tokens.Count; i++)
            if (tokens[i].TokenType is TSqlTokenType.Integer or TSqlTokenType.Numeric && tokens[i + 1].Text is { Length: > 0 } next && char.IsLetter(next[0]))
                Txt[i] += " ";
    }

    public static string Render(Exec x, TSqlFragment f, out Rw rw)
    {
        rw = new Rw(x, f.ScriptTokenStream);
        f.Accept(rw);
        // ScriptDom leaves the EXISTS keyword out of a bare EXISTS predicate's tokens.
        return (f is ExistsPredicate && !f.ScriptTokenStream[f.FirstTokenIndex].Text.Equals("EXISTS", StringComparison.OrdinalIgnoreCase) ? "EXISTS " : "") + rw.Text(f);
    }

    /// <summary>The column name as the T-SQL text or the schema spells it (PostgreSQL folds to lower case).</summary>
    public string Name(string pg) =>
        pg == "?column?" ? "" : Names.TryGetValue(pg, out var n) || Program.Names.TryGetValue(pg, out n) ? n : pg;

    string Text(TSqlFragment f) => f == null ? "" : Text(f.FirstTokenIndex, f.LastTokenIndex);

    string Text(int a, int b)
    {
        var sb = new StringBuilder();
        for (int i = a; i <= b; i++) { sb.Append(Txt[i]); if (Post.TryGetValue(i, out var p)) sb.Append(p); }
        return sb.ToString();
    }

    void Replace(int a, int b, string s)
    {
        for (int i = a; i <= b; i++) { Txt[i] = ""; Post.Remove(i); }
        Txt[a] = s;
    }

    void Replace(TSqlFragment f, string s) => Replace(f.FirstTokenIndex, f.LastTokenIndex, s);
    void Append(int i, string s) => Post[i] = Post.GetValueOrDefault(i) + s;
    public static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    // A NULL variable keeps the type of its declaration (T-SQL types, as Var holds them).
    string Param(object v, string type = null)
    {
        var p = new NpgsqlParameter { Value = v ?? DBNull.Value };
        switch (v)
        {
            case null:
                p.NpgsqlDbType = type switch
                {
                    "int" or "smallint" or "tinyint" => NpgsqlDbType.Integer, "bigint" => NpgsqlDbType.Bigint, "bit" => NpgsqlDbType.Boolean,
                    "decimal" or "numeric" or "money" or "smallmoney" => NpgsqlDbType.Numeric, "float" => NpgsqlDbType.Double,
                    "real" => NpgsqlDbType.Real, "datetime" or "smalldatetime" or "datetime2" => NpgsqlDbType.Timestamp,
                    "date" => NpgsqlDbType.Date, "uniqueidentifier" => NpgsqlDbType.Uuid, "varbinary" or "binary" or "image" => NpgsqlDbType.Bytea,
                    _ => NpgsqlDbType.Unknown
                };
                break;
            case string: p.NpgsqlDbType = NpgsqlDbType.Unknown; break;
            case DateTime d: p.Value = DateTime.SpecifyKind(d, DateTimeKind.Unspecified); p.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
        }
        Ps.Add(p);
        return "$" + Ps.Count;
    }

    public override void ExplicitVisit(VariableReference node) => Txt[node.FirstTokenIndex] = Param(X.Get(node.Name), X.V[node.Name].Type);

    // A table variable stands for the temporary table of its name.
    public override void ExplicitVisit(VariableTableReference node)
    {
        Txt[node.Variable.FirstTokenIndex] = Q(node.Variable.Name);
        node.Alias?.Accept(this);
    }

    // "@v IS NULL" leaves PostgreSQL no type for a NULL parameter; any type will do for the test.
    public override void ExplicitVisit(BooleanIsNullExpression node)
    {
        base.ExplicitVisit(node);
        if (node.Expression is VariableReference v) Txt[v.FirstTokenIndex] = $"CAST({Txt[v.FirstTokenIndex]} AS text)";
    }

    public override void ExplicitVisit(GlobalVariableExpression node) =>
        Txt[node.FirstTokenIndex] = node.Name.ToUpperInvariant() switch
        {
            "@@ROWCOUNT" => Param((int)X.RowCount),
            "@@IDENTITY" => "CAST(lastval() AS numeric(38,0))",
            "@@ERROR" => Param(0),
            "@@TRANCOUNT" => Param(X.TranCount),
            "@@SPID" => Param(51),
            "@@VERSION" => Param("Microsoft SQL Server (stand-in on PostgreSQL)"),
            _ => throw new TsqlException(50000, $"{node.Name} is not supported.")
        };

    public override void ExplicitVisit(Identifier node)
    {
        Names.TryAdd(node.Value.ToLowerInvariant(), node.Value);
        if (node.QuoteType != QuoteType.NotQuoted || PgReserved.Contains(node.Value.ToLowerInvariant()))
            Txt[node.FirstTokenIndex] = Q(node.Value);
    }

    public override void ExplicitVisit(StringLiteral node)
    {
        if (node.IsNational) Txt[node.FirstTokenIndex] = Txt[node.FirstTokenIndex][1..];
    }

    public override void ExplicitVisit(BinaryLiteral node) =>
        Txt[node.FirstTokenIndex] = $"'\\x{node.Value[2..]}'::bytea";

    public override void ExplicitVisit(OdbcLiteral node) =>
        Replace(node, $"CAST('{node.Value.Replace("'", "''")}' AS {(node.OdbcLiteralType == OdbcLiteralType.Time ? "time" : "timestamp")})");

    public override void ExplicitVisit(SchemaObjectName node)
    {
        base.ExplicitVisit(node);
        if (node.SchemaIdentifier?.Value.Equals("dbo", StringComparison.OrdinalIgnoreCase) == true)
            Replace(node.FirstTokenIndex, node.BaseIdentifier.FirstTokenIndex - 1, "");
    }

    public override void ExplicitVisit(NamedTableReference node)
    {
        base.ExplicitVisit(node);
        if (node.TableHints.Count > 0)
            Replace(Math.Max(node.SchemaObject.LastTokenIndex, node.Alias?.LastTokenIndex ?? 0) + 1, node.LastTokenIndex, " ");
    }

    public override void ExplicitVisit(SelectScalarExpression node)
    {
        base.ExplicitVisit(node);
        var alias = node.ColumnName?.Value;
        if (alias == null)
        {
            if (node.Expression is not ColumnReferenceExpression) Append(node.Expression.LastTokenIndex, " AS \"?column?\"");
            return;
        }
        Names[alias.ToLowerInvariant()] = alias;
        if (node.ColumnName.FirstTokenIndex < node.Expression.FirstTokenIndex)
        {
            Replace(node.ColumnName.FirstTokenIndex, node.Expression.FirstTokenIndex - 1, "");
            Append(node.Expression.LastTokenIndex, " AS " + Q(alias));
        }
        else
            Replace(node.ColumnName, Q(alias));
    }

    public override void ExplicitVisit(SelectSetVariable node)
    {
        node.Expression.Accept(this);
        Replace(node.FirstTokenIndex, node.Expression.FirstTokenIndex - 1, "");
        SetVars.Add(node.Variable.Name);
    }

    public override void ExplicitVisit(QuerySpecification node)
    {
        base.ExplicitVisit(node);
        if (node.TopRowFilter == null) return;
        var limit = Text(node.TopRowFilter.Expression);
        Replace(node.TopRowFilter, " ");
        Append(node.LastTokenIndex, " LIMIT " + limit);
    }

    public override void ExplicitVisit(InsertSpecification node)
    {
        base.ExplicitVisit(node);
        if (!Next(node.FirstTokenIndex).Equals("INTO", StringComparison.OrdinalIgnoreCase)) Append(node.FirstTokenIndex, " INTO");
    }

    string Next(int i)
    {
        while (++i < T.Count && T[i].TokenType is TSqlTokenType.WhiteSpace or TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment) { }
        return i < T.Count ? T[i].Text : "";
    }

    public override void ExplicitVisit(DeleteSpecification node)
    {
        base.ExplicitVisit(node);
        if (node.FromClause != null) { Joined(node.Target, node.FromClause, node.WhereClause); Txt[node.FromClause.FirstTokenIndex] = "USING"; }
        if (!Next(node.FirstTokenIndex).Equals("FROM", StringComparison.OrdinalIgnoreCase)) Append(node.FirstTokenIndex, " FROM");
    }

    public override void ExplicitVisit(UpdateSpecification node)
    {
        base.ExplicitVisit(node);
        foreach (var c in node.SetClauses.OfType<AssignmentSetClause>())
            if (c.Column?.MultiPartIdentifier.Count > 1)
                Replace(c.Column, Text(c.Column.MultiPartIdentifier.Identifiers[^1]));
        if (node.FromClause != null) Joined(node.Target, node.FromClause, node.WhereClause);
    }

    /// <summary>UPDATE/DELETE target FROM joins: the target table gets its own alias and is tied to its row
    /// in the joins by ctid.</summary>
    void Joined(TableReference target, FromClause from, WhereClause where)
    {
        var name = ((NamedTableReference)target).SchemaObject.BaseIdentifier.Value;
        var refs = new List<NamedTableReference>();
        void Walk(TableReference t)
        {
            if (t is NamedTableReference n) refs.Add(n);
            else if (t is JoinTableReference j) { Walk(j.FirstTableReference); Walk(j.SecondTableReference); }
        }
        foreach (var t in from.TableReferences) Walk(t);
        var tr = refs.FirstOrDefault(n => n.Alias?.Value.Equals(name, StringComparison.OrdinalIgnoreCase) == true)
            ?? refs.FirstOrDefault(n => n.SchemaObject.BaseIdentifier.Value.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (tr == null) return; // a target not among the joins: PostgreSQL's own UPDATE ... FROM form
        var alias = tr.Alias?.Value ?? tr.SchemaObject.BaseIdentifier.Value;
        Replace(target, Q(tr.SchemaObject.BaseIdentifier.Value) + " __t");
        var tie = $"__t.ctid = {Q(alias)}.ctid";
        if (where?.SearchCondition == null) Append(from.LastTokenIndex, " WHERE " + tie);
        else
        {
            Txt[where.SearchCondition.FirstTokenIndex] = tie + " AND (" + Txt[where.SearchCondition.FirstTokenIndex];
            Append(where.SearchCondition.LastTokenIndex, ")");
        }
    }

    public override void ExplicitVisit(UnqualifiedJoin node)
    {
        base.ExplicitVisit(node);
        if (node.UnqualifiedJoinType is not (UnqualifiedJoinType.CrossApply or UnqualifiedJoinType.OuterApply)) return;
        var outer = node.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply;
        Replace(node.FirstTableReference.LastTokenIndex + 1, node.SecondTableReference.FirstTokenIndex - 1, outer ? " LEFT JOIN LATERAL " : " CROSS JOIN LATERAL ");
        if (outer) Append(node.SecondTableReference.LastTokenIndex, " ON true");
    }

    public override void ExplicitVisit(SqlDataTypeReference node) => Replace(node, PgType(node));

    static string PgType(DataTypeReference t)
    {
        if (t is not SqlDataTypeReference s) return "text";
        var p = s.Parameters.Select(x => x.Value).ToList();
        var len = p.Count > 0 && !p[0].Equals("max", StringComparison.OrdinalIgnoreCase) ? $"({p[0]})" : "";
        switch (s.SqlDataTypeOption)
        {
            case SqlDataTypeOption.Char: case SqlDataTypeOption.NChar: case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NVarChar:
                // char and nchar become varchar, so values are not padded with spaces to the
                // declared length as they are in SQL Server.
                return "varchar" + len;
            case SqlDataTypeOption.Text: case SqlDataTypeOption.NText: case SqlDataTypeOption.Sql_Variant: return "text";
            // All three date-time types get millisecond precision here. datetime2 loses the
            // 100-nanosecond steps it has in SQL Server, and datetime is not rounded to its
            // 1/300-second steps.
            case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: case SqlDataTypeOption.DateTime2: return "timestamp(3)";
            case SqlDataTypeOption.Date: return "date";
            case SqlDataTypeOption.Time: return "time";
            case SqlDataTypeOption.Bit: return "boolean";
            // tinyint and smallint become plain int, so values outside their ranges are stored
            // here, where SQL Server fails with an overflow.
            case SqlDataTypeOption.TinyInt: case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.Int: return "int";
            case SqlDataTypeOption.BigInt: return "bigint";
            case SqlDataTypeOption.Money: case SqlDataTypeOption.SmallMoney: return "numeric(19,4)";
            case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric: return "numeric" + (p.Count > 0 ? $"({string.Join(",", p)})" : "(18,0)");
            case SqlDataTypeOption.Float: return "float8";
            case SqlDataTypeOption.Real: return "float4";
            case SqlDataTypeOption.UniqueIdentifier: return "uuid";
            case SqlDataTypeOption.Binary: case SqlDataTypeOption.VarBinary: case SqlDataTypeOption.Image: return "bytea";
            default: throw new TsqlException(50000, $"Type {s.SqlDataTypeOption} is not supported.");
        }
    }

    static bool IsChar(DataTypeReference t) => t is SqlDataTypeReference s && s.SqlDataTypeOption is SqlDataTypeOption.Char
        or SqlDataTypeOption.NChar or SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar or SqlDataTypeOption.Text or SqlDataTypeOption.NText;

    public override void ExplicitVisit(CastCall node)
    {
        base.ExplicitVisit(node);
        Replace(node, $"CAST({Text(node.Parameter)} AS {PgType(node.DataType)})");
    }

    public override void ExplicitVisit(ConvertCall node)
    {
        base.ExplicitVisit(node);
        var e = Text(node.Parameter);
        var style = node.Style == null ? -1 : int.Parse(T[node.Style.FirstTokenIndex].Text);
        // A style not in Styles falls back to a plain CAST and the style is ignored, whereas SQL
        // Server applies every style it defines.
        var fmt = Styles.GetValueOrDefault(style);
        Replace(node, fmt == null ? $"CAST({e} AS {PgType(node.DataType)})"
            : IsChar(node.DataType) ? $"CAST(to_char(CAST({e} AS timestamp), '{fmt}') AS {PgType(node.DataType)})"
            : $"CAST(to_timestamp({e}, '{fmt}') AS {PgType(node.DataType)})");
    }

    public override void ExplicitVisit(IIfCall node)
    {
        base.ExplicitVisit(node);
        Replace(node, $"CASE WHEN {Text(node.Predicate)} THEN {Text(node.ThenExpression)} ELSE {Text(node.ElseExpression)} END");
    }

    public override void ExplicitVisit(ColumnDefinition node)
    {
        base.ExplicitVisit(node);
        if (node.IdentityOptions != null) Replace(node.IdentityOptions, "GENERATED BY DEFAULT AS IDENTITY");
    }

    public override void ExplicitVisit(CreateTableStatement node)
    {
        base.ExplicitVisit(node);
        // Storage options PostgreSQL has no use for: CLUSTERED, the index's WITH (...) and ON [filegroup].
        int Skip(int i, int d) { do i += d; while (T[i].TokenType == TSqlTokenType.WhiteSpace); return i; }
        void NoFileGroup(FileGroupOrPartitionScheme f)
        {
            if (f != null) Replace(T[f.FirstTokenIndex].TokenType == TSqlTokenType.On ? f.FirstTokenIndex : Skip(f.FirstTokenIndex, -1), f.LastTokenIndex, "");
        }
        foreach (var c in node.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
        {
            for (int i = c.FirstTokenIndex; i <= c.LastTokenIndex; i++)
                if (T[i].Text.Equals("CLUSTERED", StringComparison.OrdinalIgnoreCase) || T[i].Text.Equals("NONCLUSTERED", StringComparison.OrdinalIgnoreCase))
                    Txt[i] = "";
            foreach (var col in c.Columns.Where(col => col.SortOrder != SortOrder.NotSpecified)) Txt[col.LastTokenIndex] = "";
            if (c.IndexOptions.Count > 0)
                Replace(Skip(Skip(c.IndexOptions[0].FirstTokenIndex, -1), -1), Skip(c.IndexOptions[^1].LastTokenIndex, 1), "");
            NoFileGroup(c.OnFileGroupOrPartitionScheme);
        }
        NoFileGroup(node.OnFileGroupOrPartitionScheme);
    }

    public override void ExplicitVisit(FunctionCall node)
    {
        base.ExplicitVisit(node);
        var a = node.Parameters.Select(Text).ToList();
        string Part() => Parts.TryGetValue(T[node.Parameters[0].FirstTokenIndex].Text.ToLowerInvariant(), out var p) ? p
            : throw new TsqlException(155, $"'{T[node.Parameters[0].FirstTokenIndex].Text}' is not a recognized datepart option.");
        string Ts(string x) => $"CAST({x} AS timestamp)";
        // STR ignores a third argument here, so STR(3.14159, 6, 2) gives "     3" rather than SQL
        // Server's "  3.14". For DATEDIFF in hour, minute, second or week, the result counts whole
        // elapsed units. SQL Server counts boundaries crossed instead, so from 10:59 to 11:00 it
        // gives 1 hour where this gives 0.
        string s = node.FunctionName.Value.ToLowerInvariant() switch
        {
            "isnull" => $"COALESCE({a[0]}, {a[1]})",
            "getdate" or "sysdatetime" => "LOCALTIMESTAMP(3)",
            "getutcdate" or "sysutcdatetime" => "CAST(now() AT TIME ZONE 'utc' AS timestamp(3))",
            "len" => $"length(rtrim(CAST({a[0]} AS text)))",
            "datalength" => $"octet_length({a[0]})",
            "charindex" => $"strpos({a[1]}, {a[0]})",
            "ceiling" => $"ceil({a[0]})",
            "newid" => "gen_random_uuid()",
            "scope_identity" => "CAST(lastval() AS numeric(38,0))",
            "str" => $"lpad(CAST(round({a[0]}) AS text), {(a.Count > 1 ? a[1] : "10")})",
            "space" => $"repeat(' ', {a[0]})",
            "replicate" => $"CASE WHEN ({a[1]}) >= 0 THEN repeat({a[0]}, {a[1]}) END",
            "day" or "month" or "year" => $"CAST(extract({node.FunctionName.Value} from {Ts(a[0])}) AS int)",
            "datepart" => Part() == "dow" ? $"CAST(extract(dow from {Ts(a[1])}) + 1 AS int)" : $"CAST(extract({Part()} from {Ts(a[1])}) AS int)",
            "datename" => Part() == "month" ? $"trim(to_char({Ts(a[1])}, 'Month'))" : Part() == "dow" ? $"trim(to_char({Ts(a[1])}, 'Day'))" : $"CAST(extract({Part()} from {Ts(a[1])}) AS text)",
            "dateadd" => Part() == "quarter" ? $"({Ts(a[2])} + ({a[1]}) * interval '3 month')" : $"({Ts(a[2])} + ({a[1]}) * interval '1 {Part()}')",
            "datediff" => Part() switch
            {
                "day" => $"(CAST({a[2]} AS date) - CAST({a[1]} AS date))",
                "year" => $"CAST(extract(year from {Ts(a[2])}) - extract(year from {Ts(a[1])}) AS int)",
                "month" => $"CAST((extract(year from {Ts(a[2])}) - extract(year from {Ts(a[1])})) * 12 + extract(month from {Ts(a[2])}) - extract(month from {Ts(a[1])}) AS int)",
                var p => $"CAST(floor(extract(epoch from {Ts(a[2])} - {Ts(a[1])}) / {(p == "hour" ? 3600 : p == "minute" ? 60 : p == "week" ? 604800 : 1)}) AS int)"
            },
            _ => null
        };
        if (s != null) Replace(node, s);
    }
}
