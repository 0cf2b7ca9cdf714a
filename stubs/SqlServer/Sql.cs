// SQL Server stand-in for tests/dev (not the real server): T-SQL subset lexer, parser and executor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    class SqlErr : Exception
    {
        public int Num, Line; public byte Class;
        public SqlErr(int num, string msg, byte cls = 16) : base(msg) { Num = num; Class = cls; }
    }

    interface IOut { void Rows(string[] names, string types, List<object[]> rows); void Db(string db, string old); void Done(long count); }

    class Session { public string Db = "master", LoginDb = "master"; }

    class Ctx
    {
        public Catalog C; public Session S; public IOut O;
        public Dictionary<string, object> P = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Db D => C.Db(S.Db);
    }

    // Token kinds: i identifier, q [quoted], s string, n number, v @var, o operator, e end.
    class Tok { public char K; public string S; public int Line; public object V; }
    // Expression kinds: l literal, p @param, c column, f function, b binary, i IN, n IS NULL, ! NOT, * star.
    class E { public char K; public object V; public string Q, N; public List<E> A = new List<E>(); }
    class Src { public string Alias; public Table T; }

    class Sql
    {
        List<Tok> t; int i;
        static readonly HashSet<string> Reserved = new HashSet<string>(("SELECT FROM WHERE JOIN INNER LEFT RIGHT FULL CROSS OUTER ON AND OR NOT IN IS AS ORDER " +
            "GROUP BY HAVING UNION LIKE DISTINCT TOP NULL ASC DESC USE CREATE ALTER EXEC EXECUTE GRANT DENY REVOKE SET GO").Split(' '), StringComparer.OrdinalIgnoreCase);
        Tok P => t[i];
        string S(int k) => i + k < t.Count ? t[i + k].S : "";
        bool Is(string w) => (P.K == 'i' || P.K == 'o') && string.Equals(P.S, w, StringComparison.OrdinalIgnoreCase);
        bool Acc(string w) { if (!Is(w)) return false; i++; return true; }
        void Exp(string w) { if (!Acc(w)) throw Syn(); }
        SqlErr Syn() => Err(102, $"Incorrect syntax near '{(P.K == 'e' && i > 0 ? t[i - 1] : P).S}'.");
        static SqlErr Err(int n, string m) => new SqlErr(n, m);
        bool Word => P.K == 'q' || P.K == 'i' && !Reserved.Contains(P.S);
        string Name() { if (!Word) throw Syn(); return t[i++].S; }
        List<string> Parts() { var l = new List<string> { Name() }; while (Acc(".")) l.Add(Is(".") ? "" : Name()); return l; }

        static List<Tok> Lex(string s)
        {
            var r = new List<Tok>(); int i = 0, line = 1;
            while (true)
            {
                while (i < s.Length)
                    if (s[i] == '\n') { line++; i++; }
                    else if (char.IsWhiteSpace(s[i])) i++;
                    else if (s[i] == '-' && i + 1 < s.Length && s[i + 1] == '-') while (i < s.Length && s[i] != '\n') i++;
                    else if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*')
                    {
                        int j = s.IndexOf("*/", i + 2); j = j < 0 ? s.Length : j + 2;
                        line += s.Substring(i, j - i).Count(c => c == '\n'); i = j;
                    }
                    else break;
                var k = new Tok { Line = line }; r.Add(k);
                if (i >= s.Length) { k.K = 'e'; k.S = ""; return r; }
                char c0 = s[i]; int st = i;
                if ((c0 == 'N' || c0 == 'n') && i + 1 < s.Length && s[i + 1] == '\'') c0 = s[++i];
                if (c0 == '\'' || c0 == '[' || c0 == '"')
                {
                    char close = c0 == '[' ? ']' : c0; var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= s.Length) throw Err(105, $"Unclosed quotation mark after the character string '{sb}'.");
                        if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        if (s[i] == '\n') line++;
                        sb.Append(s[i++]);
                    }
                    k.K = c0 == '\'' ? 's' : 'q'; k.S = sb.ToString(); continue;
                }
                if (char.IsDigit(c0))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    var n = s.Substring(st, i - st); k.K = 'n';
                    k.V = n.Contains('.') ? decimal.Parse(n, CultureInfo.InvariantCulture) : long.TryParse(n, out var lv) && lv <= int.MaxValue ? (int)lv : (object)lv;
                }
                else if (c0 == '@' || c0 == '_' || c0 == '#' || char.IsLetter(c0))
                {
                    i++; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "_@#$".IndexOf(s[i]) >= 0)) i++;
                    k.K = c0 == '@' ? 'v' : 'i';
                }
                else { k.K = 'o'; i += i + 1 < s.Length && new[] { "<>", "!=", "<=", ">=", "::" }.Contains(s.Substring(i, 2)) ? 2 : 1; }
                k.S = s.Substring(st, i - st);
            }
        }

        // Parses the whole batch first (syntax errors run nothing), then runs statement by statement.
        public static void Run(Ctx x, string sql)
        {
            int line = 1;
            try
            {
                var p = new Sql { t = Lex(sql) }; var st = new List<Func<Ctx, long>>(); var lines = new List<int>();
                while (true)
                {
                    while (p.Acc(";")) { }
                    if (p.P.K == 'e') break;
                    line = p.P.Line; lines.Add(line); st.Add(p.Stmt());
                }
                for (int k = 0; k < st.Count; k++) { line = lines[k]; long n = st[k](x); x.O?.Done(n); }
            }
            catch (SqlErr e) { if (e.Line == 0) e.Line = line; throw; }
        }

        Dictionary<string, E> Opts()
        {
            var o = new Dictionary<string, E>(StringComparer.OrdinalIgnoreCase);
            if (Acc("WITH"))
                do
                {
                    var k = Name(); Exp("="); o[k] = Prim();
                    while (Acc("HASHED") || Acc("MUST_CHANGE")) { }
                } while (Acc(","));
            return o;
        }

        static object Opt(Ctx x, Dictionary<string, E> o, string k) => !o.TryGetValue(k, out var e) ? null : e.K == 'c' ? e.N : Eval(x, e);
        static object Eval(Ctx x, E e) => Bind(x, e, new List<Src>(), out _)(new object[0][]);
        static Func<Ctx, long> Do(Action<Ctx> a) => x => { a(x); return -1; };

        Func<Ctx, long> Stmt()
        {
            if (Is("SELECT")) return Select().Exec;
            if (Acc("USE"))
            {
                var n = Name();
                return Do(x =>
                {
                    var d = x.C.Db(n) ?? throw Err(911, $"Database '{n}' does not exist. Make sure that the name is entered correctly.");
                    var old = x.S.Db; x.S.Db = d.Name; x.O?.Db(d.Name, old);
                });
            }
            if (Acc("SET")) { Name(); if (!Acc("ON") && !Acc("OFF")) Prim(); return Do(x => { }); }
            if (Acc("EXEC") || Acc("EXECUTE"))
            {
                var n = Parts().Last(); var a = new List<E>();
                if ("snv".IndexOf(P.K) >= 0)
                    do { if (P.K == 'v' && S(1) == "=") i += 2; a.Add(Prim()); } while (Acc(","));
                return Do(x => Proc(x, n, a.Select(e => Eval(x, e)).ToList()));
            }
            if (Acc("CREATE"))
            {
                if (Acc("DATABASE")) { var n = Name(); return Do(x => x.C.CreateDb(n)); }
                if (Acc("LOGIN"))
                {
                    var n = Name(); bool win = Acc("FROM"); if (win) Exp("WINDOWS");
                    var o = Opts(); if (!win && !o.ContainsKey("PASSWORD")) throw Syn();
                    return Do(x => x.C.CreateLogin(n, win ? "U" : "S", win ? null : ToStr(Opt(x, o, "PASSWORD")), ToStr(Opt(x, o, "DEFAULT_DATABASE"))));
                }
                if (Acc("USER"))
                {
                    var u = Name(); string l = u;
                    if (Acc("FOR") || Acc("FROM")) { Exp("LOGIN"); l = Name(); }
                    var o = Opts();
                    return Do(x => CreateUser(x, u, l, ToStr(Opt(x, o, "DEFAULT_SCHEMA"))));
                }
                bool role = Acc("ROLE");
                if (role || Acc("SCHEMA"))
                {
                    var n = Name(); string ow = Acc("AUTHORIZATION") ? Name() : null;
                    return Do(x => CreateRoleOrSchema(x, !role, n, ow));
                }
                if (Acc("TABLE"))
                {
                    var n = Parts(); if (!Is("(")) throw Syn();
                    for (int depth = 0; ; i++)
                    {
                        if (P.K == 'e') throw Syn();
                        depth += Is("(") ? 1 : Is(")") ? -1 : 0;
                        if (depth == 0) { i++; break; }
                    }
                    return Do(x => CreateTable(x, n));
                }
                throw Syn();
            }
            if (Acc("ALTER"))
            {
                if (Acc("LOGIN"))
                {
                    var n = Name(); bool dis = !Acc("ENABLE"); if (dis) Exp("DISABLE");
                    return Do(x => (x.C.Login(n) ?? throw Err(15151, $"Cannot alter the login '{n}', because it does not exist or you do not have permission."))[5] = dis);
                }
                if (Acc("AUTHORIZATION"))
                {
                    Exp("ON"); Exp("SCHEMA"); Exp("::"); var s = Name(); Exp("TO"); var p = Name();
                    return Do(x =>
                    {
                        var d = x.D;
                        var r = d.Schemas.Find(0, s) ?? throw Err(15151, $"Cannot find the schema '{s}', because it does not exist or you do not have permission.");
                        r[2] = DbPrincipal(d, p)[1];
                    });
                }
                bool srv = Acc("SERVER");
                if (Acc("ROLE"))
                {
                    var r = Name(); Exp("ADD"); Exp("MEMBER"); var m = Name();
                    return Do(x => { if (srv) AddSrvRole(x, m, r); else AddRole(x, r, m); });
                }
                throw Syn();
            }
            bool deny = Is("DENY"), rev = Is("REVOKE");
            if (deny || rev || Is("GRANT"))
            {
                i++; var perms = new List<string>();
                do
                {
                    var w = new List<string>();
                    while (P.K == 'i' && !Is("ON") && !Is("TO") && !Is("FROM")) w.Add(t[i++].S.ToUpperInvariant());
                    if (w.Count == 0) throw Syn();
                    perms.Add(string.Join(" ", w));
                } while (Acc(","));
                string kind = null; List<string> on = null;
                if (Acc("ON"))
                {
                    kind = "OBJECT";
                    if (S(1) == "::") { kind = Name().ToUpperInvariant(); i++; if (kind != "OBJECT" && kind != "SCHEMA" && kind != "DATABASE") throw Err(102, $"Incorrect syntax near '{kind}'."); }
                    on = Parts();
                }
                if (!Acc("TO") && !(rev && Acc("FROM"))) throw Syn();
                var to = new List<string>(); do to.Add(Name()); while (Acc(","));
                bool wgo = Acc("WITH"); if (wgo) { Exp("GRANT"); Exp("OPTION"); }
                Acc("CASCADE"); if (Acc("AS")) Name();
                string st = rev ? null : deny ? "D" : wgo ? "W" : "G", sd = rev ? null : deny ? "DENY" : wgo ? "GRANT_WITH_GRANT_OPTION" : "GRANT";
                return Do(x => { foreach (var g in to) foreach (var p in perms) Grant(x, p, kind, on, g, st, sd); });
            }
            throw Syn();
        }

        public static void Proc(Ctx x, string n, List<object> a)
        {
            string A(int k) => k < a.Count ? ToStr(a[k]) : throw Err(201, $"Procedure or function '{n}' expects parameter {k + 1}, which was not supplied.");
            switch (n.ToLowerInvariant())
            {
                case "sp_addsrvrolemember": AddSrvRole(x, A(0), A(1)); break;
                case "sp_addrolemember": AddRole(x, A(0), A(1)); break;
                default: throw Err(2812, $"Could not find stored procedure '{n}'.");
            }
        }

        static void AddSrvRole(Ctx x, string login, string role)
        {
            var l = x.C.Login(login) ?? throw Err(15007, $"'{login}' is not a valid login or you do not have permission.");
            var r = x.C.Role(role) ?? throw Err(15151, $"Cannot alter the server role '{role}', because it does not exist or you do not have permission.");
            Catalog.AddMember(x.C.SrvMembers, (int)r[1], (int)l[1]);
        }

        static void AddRole(Ctx x, string role, string member)
        {
            var d = x.D; var r = d.P(role);
            if (r == null || (string)r[2] != "R") throw Err(15151, $"Cannot alter the role '{role}', because it does not exist or you do not have permission.");
            var m = d.P(member) ?? throw Err(15151, $"Cannot add the principal '{member}', because it does not exist or you do not have permission.");
            Catalog.AddMember(d.Members, (int)r[1], (int)m[1]);
        }

        static object[] DbPrincipal(Db d, string n) => d.P(n) ?? throw Err(15151, $"Cannot find the user '{n}', because it does not exist or you do not have permission.");

        static void CreateUser(Ctx x, string u, string ln, string schema)
        {
            var d = x.D;
            if (d.P(u) != null) throw Err(15023, $"User, group, or role '{u}' already exists in the current database.");
            var l = x.C.Login(ln) ?? throw Err(15007, $"'{ln}' is not a valid login or you do not have permission.");
            if (d.Principals.Find(6, l[2]) != null) throw Err(15063, "The login already has an account under a different user name.");
            string ty = (string)l[3]; int id = d.Next++;
            d.Principals.Rows.Add(new object[] { u, id, ty, Catalog.Desc(ty, false), schema ?? (ty == "G" ? null : "dbo"), null, l[2] });
            d.Perms.Rows.Add(new object[] { 0, "DATABASE", 0, 0, id, 1, "CONNECT", "G", "GRANT" });
        }

        static void CreateRoleOrSchema(Ctx x, bool schema, string n, string ow)
        {
            var d = x.D; int owner = ow == null ? 1 : (int)DbPrincipal(d, ow)[1];
            if (schema)
            {
                if (d.Schemas.Find(0, n) != null) throw Err(2714, $"There is already an object named '{n}' in the database.");
                d.Schemas.Rows.Add(new object[] { n, d.NextSchema++, owner });
            }
            else
            {
                if (d.P(n) != null) throw Err(15023, $"User, group, or role '{n}' already exists in the current database.");
                d.Principals.Rows.Add(new object[] { n, d.Next++, "R", "DATABASE_ROLE", null, owner, null });
            }
        }

        static void CreateTable(Ctx x, List<string> n)
        {
            int c = n.Count; string sn = c > 1 && n[c - 2] != "" ? n[c - 2] : "dbo";
            var d = c > 2 ? x.C.Db(n[c - 3]) ?? throw Err(2702, $"Database '{n[c - 3]}' does not exist.") : x.D;
            var s = d.Schemas.Find(0, sn) ?? throw Err(2760, $"The specified schema name \"{sn}\" either does not exist or you do not have permission to use it.");
            if (Obj(d, n) != null) throw Err(2714, $"There is already an object named '{n[c - 1]}' in the database.");
            d.Objects.Rows.Add(new object[] { n[c - 1], x.C.NextObject(), s[1], "U", "USER_TABLE" });
        }

        static object[] Obj(Db d, List<string> n)
        {
            var s = d.Schemas.Find(0, n.Count > 1 && n[n.Count - 2] != "" ? n[n.Count - 2] : "dbo");
            return s == null ? null : d.Objects.Rows.FirstOrDefault(r => Catalog.Eq(r[0], n.Last()) && (int)r[2] == (int)s[1]);
        }

        static void Grant(Ctx x, string perm, string kind, List<string> on, string g, string st, string sd)
        {
            if (kind == null && Catalog.ServerScope.Contains(perm))
            {
                if (!Catalog.Eq(x.S.Db, "master")) throw Err(4621, "Permissions at the server scope can only be granted when the current database is master");
                var l = x.C.Logins.Find(0, g) ?? throw Err(15151, $"Cannot find the login '{g}', because it does not exist or you do not have permission.");
                Catalog.SetPerm(x.C.SrvPerms, new object[] { 100, "SERVER", 0, l[1], 1, perm, st, sd }, new[] { 0, 2, 3, 5 });
                return;
            }
            var d = x.D; int cls = 0, major = 0;
            if (kind == "SCHEMA")
            {
                cls = 3; major = (int)(d.Schemas.Find(0, on.Last()) ?? throw Err(15151, $"Cannot find the schema '{on.Last()}', because it does not exist or you do not have permission."))[1];
            }
            else if (kind == "OBJECT")
            {
                cls = 1; major = (int)(Obj(d, on) ?? throw Err(15151, $"Cannot find the object '{on.Last()}', because it does not exist or you do not have permission."))[1];
            }
            var p = DbPrincipal(d, g);
            Catalog.SetPerm(d.Perms, new object[] { cls, cls == 0 ? "DATABASE" : cls == 1 ? "OBJECT_OR_COLUMN" : "SCHEMA", major, 0, p[1], 1, perm, st, sd }, new[] { 0, 2, 3, 4, 6 });
        }

        class Sel
        {
            public E Where;
            public List<E> Items = new List<E>(), On = new List<E>(), Ord = new List<E>();
            public List<string> Als = new List<string>(), TAl = new List<string>(); public List<bool> Desc = new List<bool>();
            public List<List<string>> Tabs = new List<List<string>>();

            public long Exec(Ctx x)
            {
                var src = new List<Src>(); var rows = new List<object[][]> { new object[0][] };
                for (int k = 0; k < Tabs.Count; k++)
                {
                    var tb = x.C.Resolve(Tabs[k], x.S.Db) ?? throw Err(208, $"Invalid object name '{string.Join(".", Tabs[k])}'.");
                    src.Add(new Src { Alias = TAl[k] ?? Tabs[k].Last(), T = tb });
                    var on = On[k] == null ? null : Bind(x, On[k], src, out _);
                    rows = rows.SelectMany(c => tb.Rows.Select(r => c.Concat(new[] { r }).ToArray())).Where(c => on == null || on(c) is true).ToList();
                }
                if (Where != null) { var w = Bind(x, Where, src, out _); rows = rows.Where(c => w(c) is true).ToList(); }
                var names = new List<string>(); var types = new StringBuilder(); var fs = new List<Func<object[][], object>>();
                for (int k = 0; k < Items.Count; k++)
                {
                    var e = Items[k];
                    if (e.K != '*') { fs.Add(Bind(x, e, src, out var ty)); types.Append(ty); names.Add(Als[k] ?? (e.K == 'c' ? e.N : "")); continue; }
                    int before = fs.Count;
                    for (int s = 0; s < src.Count; s++)
                        if (e.Q == null || Catalog.Eq(src[s].Alias, e.Q))
                            for (int c = 0; c < src[s].T.Cols.Length; c++)
                            {
                                int a = s, b = c; fs.Add(r => r[a][b]); names.Add(src[s].T.Cols[c]); types.Append(src[s].T.Types[c]);
                            }
                    if (fs.Count == before) throw Err(4104, $"The multi-part identifier \"{e.Q}\" could not be bound.");
                }
                IEnumerable<object[][]> q = rows; IOrderedEnumerable<object[][]> oq = null;
                var cmp = Comparer<object>.Create((a, b) => Cmp(a, b) ?? (a == null ? (b == null ? 0 : -1) : 1));
                for (int k = 0; k < Ord.Count; k++)
                {
                    var o = Ord[k]; int ix = o.K == 'c' && o.Q == null ? names.FindIndex(z => Catalog.Eq(z, o.N)) : -1;
                    var f = ix >= 0 ? fs[ix] : Bind(x, o, src, out _);
                    oq = oq == null ? (Desc[k] ? q.OrderByDescending(f, cmp) : q.OrderBy(f, cmp)) : Desc[k] ? oq.ThenByDescending(f, cmp) : oq.ThenBy(f, cmp);
                }
                var res = (oq ?? q).Select(c => fs.Select(f => f(c)).ToArray());
                var list = res.ToList();
                x.O?.Rows(names.ToArray(), types.ToString(), list);
                return list.Count;
            }
        }

        Sel Select()
        {
            Exp("SELECT"); var s = new Sel();
            do
            {
                E e;
                if (Acc("*")) e = new E { K = '*' };
                else if ((P.K == 'i' || P.K == 'q') && S(1) == "." && S(2) == "*") { e = new E { K = '*', Q = P.S }; i += 3; }
                else e = Expr();
                string a = null;
                if (e.K != '*' && (Acc("AS") || P.K == 's' || Word)) { if (P.K != 's' && !Word) throw Syn(); a = t[i++].S; }
                s.Items.Add(e); s.Als.Add(a);
            } while (Acc(","));
            if (Acc("FROM"))
                do
                {
                    s.Tabs.Add(Parts()); Acc("AS"); s.TAl.Add(Word ? t[i++].S : null);
                    if (s.Tabs.Count > 1) { Exp("ON"); s.On.Add(Expr()); } else s.On.Add(null);
                } while (Acc("JOIN") || Acc("INNER") && Is("JOIN") && Acc("JOIN"));
            if (Acc("WHERE")) s.Where = Expr();
            if (Acc("ORDER"))
            {
                Exp("BY");
                do { s.Ord.Add(Expr()); bool d = Acc("DESC"); if (!d) Acc("ASC"); s.Desc.Add(d); } while (Acc(","));
            }
            return s;
        }

        static E Bin(string op, E l, E r) => new E { K = 'b', N = op, A = { l, r } };
        static E Neg(E e) => new E { K = '!', A = { e } };
        E Expr() { var l = AndE(); while (Acc("OR")) l = Bin("OR", l, AndE()); return l; }
        E AndE() { var l = NotE(); while (Acc("AND")) l = Bin("AND", l, NotE()); return l; }
        E NotE() => Acc("NOT") ? Neg(NotE()) : CmpE();

        E CmpE()
        {
            var l = Prim();
            if (P.K == 'o' && new[] { "=", "<>", "!=", "<", ">", "<=", ">=" }.Contains(P.S)) { var op = t[i++].S; return Bin(op, l, Prim()); }
            if (Acc("IS")) { bool n = Acc("NOT"); Exp("NULL"); var e = new E { K = 'n', A = { l } }; return n ? Neg(e) : e; }
            bool not = Acc("NOT"); E r;
            if (Acc("IN")) { Exp("("); r = new E { K = 'i', A = { l } }; do r.A.Add(Prim()); while (Acc(",")); Exp(")"); }
            else if (not) throw Syn();
            else return l;
            return not ? Neg(r) : r;
        }

        E Prim()
        {
            var k = P;
            if (k.K == 's' || k.K == 'n') { i++; return new E { K = 'l', V = k.V ?? k.S }; }
            if (k.K == 'v') { i++; return new E { K = 'p', N = k.S }; }
            if (Acc("NULL")) return new E { K = 'l' };
            if (Acc("(")) { var e = Expr(); Exp(")"); return e; }
            if (Acc("CAST"))
            {
                Exp("("); var e = new E { K = 'f', N = "CAST", A = { Expr() }, V = 30 }; Exp("AS"); e.Q = Name().ToLowerInvariant();
                if (Acc("(")) { e.V = Acc("max") ? int.MaxValue : P.K == 'n' ? Convert.ToInt32(t[i++].V) : throw Syn(); Exp(")"); }
                Exp(")"); return e;
            }
            if (k.K == 'i' && S(1) == "(")
            {
                i += 2; var f = new E { K = 'f', N = k.S.ToUpperInvariant() };
                if (!Is(")")) do f.A.Add(Expr()); while (Acc(","));
                Exp(")"); return f;
            }
            var n2 = Parts(); if (n2.Count > 2) throw Syn();
            return new E { K = 'c', N = n2.Last(), Q = n2.Count > 1 ? n2[0] : null };
        }

        static char TypeOf(object v) => v is int || v is short || v is byte ? 'i' : v is long ? 'l' : v is bool ? 'b' : v is byte[] ? 'x' : 's';

        static Func<object[][], object> Bind(Ctx x, E e, List<Src> src, out char ty)
        {
            ty = 'b';
            switch (e.K)
            {
                case 'l': { var v = e.V; ty = TypeOf(v); return r => v; }
                case 'p':
                    {
                        if (!x.P.TryGetValue(e.N, out var v)) throw Err(137, $"Must declare the scalar variable \"{e.N}\".");
                        ty = TypeOf(v); return r => v;
                    }
                case 'c':
                    {
                        if (e.Q != null && !src.Any(s => Catalog.Eq(s.Alias, e.Q))) throw Err(4104, $"The multi-part identifier \"{e.Q}.{e.N}\" could not be bound.");
                        int si = -1, ci = -1;
                        for (int k = 0; k < src.Count; k++)
                        {
                            int c = e.Q != null && !Catalog.Eq(src[k].Alias, e.Q) ? -1 : Array.FindIndex(src[k].T.Cols, n => Catalog.Eq(n, e.N));
                            if (c < 0) continue;
                            if (si >= 0) throw Err(209, $"Ambiguous column name '{e.N}'.");
                            si = k; ci = c;
                        }
                        if (si < 0) throw Err(207, $"Invalid column name '{e.N}'.");
                        ty = src[si].T.Types[ci]; return r => r[si][ci];
                    }
                case 'f': return Func(x, e, src, out ty);
                case 'i':
                    {
                        var l = e.A.Select(a => Bind(x, a, src, out _)).ToList();
                        return r => { var v = l[0](r); return v == null ? null : (object)l.Skip(1).Any(f => Cmp(v, f(r)) == 0); };
                    }
                case 'n': { var f = Bind(x, e.A[0], src, out _); return r => f(r) == null; }
                case '!': { var f = Bind(x, e.A[0], src, out _); return r => f(r) is bool b ? !b : (object)null; }
            }
            var fa = Bind(x, e.A[0], src, out _); var fb = Bind(x, e.A[1], src, out _); var op = e.N.ToUpperInvariant();
            if (op == "AND") return r => { object a = fa(r), b = fb(r); return a is false || b is false ? false : a is true && b is true ? (object)true : null; };
            if (op == "OR") return r => { object a = fa(r), b = fb(r); return a is true || b is true ? true : a is false && b is false ? (object)false : null; };
            return r =>
            {
                var c = Cmp(fa(r), fb(r)); if (c == null) return null; int v = c.Value;
                switch (op) { case "=": return v == 0; case "<": return v < 0; case ">": return v > 0; case "<=": return v <= 0; case ">=": return v >= 0; default: return v != 0; }
            };
        }

        static Func<object[][], object> Func(Ctx x, E e, List<Src> src, out char ty)
        {
            var a = e.A.Select(z => Bind(x, z, src, out _)).ToArray(); ty = 's';
            void N(int n) { if (a.Length != n) throw Err(174, $"The {e.N.ToLowerInvariant()} function requires {n} argument(s)."); }
            switch (e.N)
            {
                case "CAST":
                    {
                        string tn = e.Q; int len = (int)e.V;
                        if (tn.Contains("char") || tn == "sysname") return r => { var s = ToStr(a[0](r)); return s != null && s.Length > len ? s.Substring(0, len) : s; };
                        if (tn == "bit") { ty = 'b'; return r => { var v = a[0](r); return v == null ? null : (object)(Num(v) != 0); }; }
                        if (!tn.EndsWith("int")) throw Err(243, $"Type {tn} is not a defined system type.");
                        bool big = tn == "bigint"; ty = big ? 'l' : 'i';
                        return r => { var v = a[0](r); return v == null ? null : big ? (object)(long)Num(v) : (int)Num(v); };
                    }
                case "LEFT":
                    N(2); return r => { var s = ToStr(a[0](r)); var n = a[1](r); return s == null || n == null ? null : s.Substring(0, Math.Min(s.Length, (int)Num(n))); };
                case "SERVERPROPERTY":
                    {
                        N(1); if (e.A[0].K != 'l' && e.A[0].K != 'p') throw Err(8116, "Argument data type is invalid for argument 1 of serverproperty function.");
                        object v = null;
                        switch (ToStr(a[0](null))?.ToLowerInvariant())
                        {
                            case "productversion": v = x.C.Version; break;
                            case "engineedition": v = 3; break;
                            case "edition": v = "Developer Edition (64-bit)"; break;
                            case "productlevel": v = "RTM"; break;
                            case "servername": case "machinename": v = Environment.MachineName; break;
                        }
                        ty = TypeOf(v); return r => v;
                    }
            }
            throw Err(195, $"'{e.N}' is not a recognized built-in function name.");
        }

        public static string ToStr(object v) => v == null ? null : v is string s ? s : v is bool b ? (b ? "1" : "0")
            : v is byte[] x ? "0x" + string.Concat(x.Select(c => c.ToString("X2"))) : Convert.ToString(v, CultureInfo.InvariantCulture);

        static decimal Num(object v)
        {
            if (v is byte[]) throw Err(206, "Operand type clash: varbinary is incompatible with int");
            if (!(v is string s)) return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            if (decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            throw Err(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int.");
        }

        public static int? Cmp(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string s && b is string u) return string.Compare(s.TrimEnd(), u.TrimEnd(), StringComparison.OrdinalIgnoreCase);
            if (a is byte[] p && b is byte[] q)
            {
                for (int k = 0; k < Math.Min(p.Length, q.Length); k++) if (p[k] != q[k]) return p[k] - q[k];
                return p.Length - q.Length;
            }
            return Num(a).CompareTo(Num(b));
        }
    }
}
