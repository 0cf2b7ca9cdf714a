// SQL Server stand-in for tests/dev (not the real server): entry point and the TDS protocol side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] a)
        {
            string port = null, ver = null, seed = null;
            for (int k = 0; k + 1 < a.Length; k += 2)
                if (a[k] == "--port") port = a[k + 1]; else if (a[k] == "--version") ver = a[k + 1]; else if (a[k] == "--seed") seed = a[k + 1];
            if (port == null || ver == null || seed == null || !Version.TryParse(ver, out var v) || v.Build < 0)
            {
                Console.Error.WriteLine("usage: SqlServer.exe --port N --version 15.0.2000.5 --seed file.sql");
                return 2;
            }
            var c = new Catalog(ver);
            try { Sql.Run(new Ctx { C = c, S = new Session() }, File.ReadAllText(seed)); }
            catch (Exception e)
            {
                Console.Error.WriteLine($"seed {seed}: " + (e is SqlErr s ? $"Msg {s.Num}, Line {s.Line}: " : "") + e.Message);
                return 1;
            }
            var l = new TcpListener(IPAddress.Loopback, int.Parse(port));
            l.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                var t = l.AcceptTcpClient();
                new Thread(() => new Conn(c, t).Serve()) { IsBackground = true }.Start();
            }
        }
    }

    class Conn : IOut
    {
        static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        readonly Catalog C; readonly TcpClient tc; readonly Stream ns; readonly MemoryStream o = new MemoryStream(); readonly BinaryWriter w;
        readonly Session S = new Session(); int pkt = 4096, lastDone = -1; byte pid, doneTok = 0xFD;

        public Conn(Catalog c, TcpClient t) { C = c; tc = t; ns = t.GetStream(); w = new BinaryWriter(o); }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    var m = Read(out byte type, out byte st);
                    if (m == null) return;
                    if ((st & 0x18) != 0) S.Db = S.LoginDb; // RESETCONNECTION from a pooled connection
                    switch (type)
                    {
                        case 18: Prelogin(); break;
                        case 16: if (!Login(m)) return; break;
                        case 1: int h = Hdr(m); var sql = Encoding.Unicode.GetString(m, h, m.Length - h); Exec(x => Sql.Run(x, sql), null, false); break;
                        case 3: Rpc(m); break;
                        case 6: Done(0xFD, 0x20, 0); break;
                        default: Error(50000, 16, $"The stand-in does not support TDS packet type {type}.", 1); Done(0xFD, 2, 0); break;
                    }
                    Send();
                }
            }
            catch (Exception) { } // the client went away or sent what this stand-in cannot read
            finally { tc.Close(); }
        }

        static int Hdr(byte[] m) => m.Length >= 4 && BitConverter.ToInt32(m, 0) <= m.Length ? BitConverter.ToInt32(m, 0) : 0;

        byte[] Read(out byte type, out byte st)
        {
            var m = new MemoryStream(); var h = new byte[8]; type = st = 0; bool first = true;
            do
            {
                if (!Fill(h)) return null;
                if (first) { type = h[0]; st = h[1]; first = false; }
                var b = new byte[Math.Max(0, (h[2] << 8 | h[3]) - 8)];
                if (!Fill(b)) return null;
                m.Write(b, 0, b.Length);
            } while ((h[1] & 1) == 0);
            return m.ToArray();
        }

        bool Fill(byte[] b)
        {
            for (int n = 0, k; n < b.Length; n += k) if ((k = ns.Read(b, n, b.Length - n)) <= 0) return false;
            return true;
        }

        void Send()
        {
            var d = o.ToArray(); o.SetLength(0); lastDone = -1;
            for (int off = 0, n; off < d.Length; off += n)
            {
                n = Math.Min(pkt - 8, d.Length - off); var p = new byte[n + 8];
                p[0] = 4; p[1] = (byte)(off + n >= d.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[5] = 51; p[6] = ++pid;
                Buffer.BlockCopy(d, off, p, 8, n); ns.Write(p, 0, p.Length);
            }
            ns.Flush();
        }

        void Str(string s) => w.Write(Encoding.Unicode.GetBytes(s));
        void BV(string s) { w.Write((byte)s.Length); Str(s); }
        void UV(string s) { w.Write((ushort)s.Length); Str(s); }
        void Tok(byte t, Action body)
        {
            w.Write(t); long p = o.Position; w.Write((ushort)0); body();
            long e = o.Position; o.Position = p; w.Write((ushort)(e - p - 2)); o.Position = e;
        }
        void Env(byte type, string nv, string ov) => Tok(0xE3, () => { w.Write(type); BV(nv); BV(ov); });
        void Error(int num, byte cls, string msg, int line) =>
            Tok(0xAA, () => { w.Write(num); w.Write((byte)1); w.Write(cls); UV(msg); BV(Environment.MachineName); BV(""); w.Write(line); });
        void Done(byte tok, int status, long count) { w.Write(tok); lastDone = (int)o.Position; w.Write((ushort)status); w.Write((ushort)((status & 0x10) != 0 ? 0xC1 : 0)); w.Write(count); } // only SELECTs count rows

        public void Done(long count) => Done(doneTok, count >= 0 ? 0x11 : 0x01, Math.Max(count, 0));
        public void Db(string db, string old) => Env(1, db, old);

        public void Rows(string[] names, string types, List<object[]> rows)
        {
            w.Write((byte)0x81); w.Write((ushort)names.Length);
            for (int k = 0; k < names.Length; k++)
            {
                w.Write(0); w.Write((ushort)1); // user type, flags: nullable
                switch (types[k])
                {
                    case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                    case 'l': w.Write(new byte[] { 0x26, 8 }); break;
                    case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                    case 'x': w.Write((byte)0xA5); w.Write((ushort)8000); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Coll); break;
                }
                BV(names[k]);
            }
            foreach (var r in rows)
            {
                w.Write((byte)0xD1);
                for (int k = 0; k < r.Length; k++)
                {
                    var v = r[k]; char ty = types[k];
                    if (v == null) { if (ty == 's' || ty == 'x') w.Write((ushort)0xFFFF); else w.Write((byte)0); continue; }
                    byte[] b;
                    switch (ty)
                    {
                        case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); continue;
                        case 'l': w.Write((byte)8); w.Write(Convert.ToInt64(v)); continue;
                        case 'b': w.Write((byte)1); w.Write(Convert.ToBoolean(v)); continue;
                        case 'x': b = (byte[])v; break;
                        default: b = Encoding.Unicode.GetBytes(Sql.ToStr(v)); break;
                    }
                    w.Write((ushort)Math.Min(b.Length, 8000)); w.Write(b, 0, Math.Min(b.Length, 8000));
                }
            }
        }

        void Prelogin()
        {
            var v = Version.Parse(C.Version); // options VERSION, ENCRYPTION (not supported), INSTOPT, MARS
            w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                (byte)v.Major, (byte)v.Minor, (byte)(v.Build >> 8), (byte)v.Build, 0, 0, 2, 0, 0 });
        }

        bool Login(byte[] m)
        {
            string F(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            int size = BitConverter.ToInt32(m, 8), po = BitConverter.ToUInt16(m, 44), num = 18456;
            string user = F(40), db = F(68), err = null;
            var pb = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int k = 0; k < pb.Length; k++) { int b = m[po + k] ^ 0xA5; pb[k] = (byte)(b << 4 | b >> 4); }
            lock (C)
            {
                var l = C.Login(user);
                if (l == null || (string)l[3] != "S" || !C.Pwd.TryGetValue((int)l[1], out var pw) || pw != Encoding.Unicode.GetString(pb) || (bool)l[5])
                    err = $"Login failed for user '{user}'.";
                else
                {
                    S.LoginDb = C.Db((string)l[6])?.Name ?? "master";
                    if (db != "")
                    {
                        var d = C.Db(db);
                        if (d == null) { num = 4060; err = $"Cannot open database \"{db}\" requested by the login. The login failed."; }
                        else S.LoginDb = d.Name;
                    }
                }
            }
            if (err != null) { Error(num, 14, err, 1); Done(0xFD, 2, 0); Send(); return false; }
            S.Db = S.LoginDb;
            Env(1, S.Db, "master");
            Tok(0xE3, () => { w.Write((ushort)0x507); w.Write(Coll); w.Write((byte)0); }); // collation
            var v = Version.Parse(C.Version);
            Tok(0xAD, () => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BV("Microsoft SQL Server"); w.Write(new[] { (byte)v.Major, (byte)v.Minor, (byte)(v.Build >> 8), (byte)v.Build }); });
            bool ps = size >= 512 && size <= 32767;
            if (ps) Env(4, size.ToString(), pkt.ToString());
            Done(0xFD, 0, 0); Send();
            if (ps) pkt = size;
            return true;
        }

        void Exec(Action<Ctx> run, Dictionary<string, object> prm, bool rpc)
        {
            doneTok = rpc ? (byte)0xFF : (byte)0xFD;
            var x = new Ctx { C = C, S = S, O = this }; if (prm != null) x.P = prm;
            string db = S.Db; int st = 0;
            try { lock (C) run(x); }
            catch (Exception e) { var s = e as SqlErr; Error(s?.Num ?? 50000, s?.Class ?? 16, e.Message, s?.Line ?? 1); st = 2; }
            if (rpc)
            {
                if (S.Db != db) { Env(1, db, S.Db); S.Db = db; } // USE inside sp_executesql does not outlive it
                if (st == 0) { w.Write((byte)0x79); w.Write(0); }
                Done(0xFE, st, 0);
            }
            else if (st != 0 || lastDone < 0) Done(0xFD, st, 0);
            else o.GetBuffer()[lastDone] &= 0xFE; // last DONE of the batch: clear DONE_MORE
        }

        void Rpc(byte[] m)
        {
            int p = Hdr(m), nl = BitConverter.ToUInt16(m, p); p += 2; string proc;
            if (nl == 0xFFFF) { proc = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, p); p += 2; }
            else { proc = Encoding.Unicode.GetString(m, p, nl * 2); p += nl * 2; }
            p += 2;
            var names = new List<string>(); var vals = new List<object>();
            try
            {
                while (p < m.Length && m[p] < 0x80)
                {
                    names.Add(Encoding.Unicode.GetString(m, p + 1, m[p] * 2)); p += m[p] * 2 + 2;
                    vals.Add(Param(m, ref p));
                }
            }
            catch (SqlErr e) { Exec(x => throw e, null, true); return; }
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) { Exec(x => Sql.Proc(x, proc, vals), null, true); return; }
            var prm = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int k = 2; k < names.Count; k++) prm[names[k]] = vals[k];
            var sql = vals.Count > 0 ? Sql.ToStr(vals[0]) ?? "" : "";
            Exec(x => Sql.Run(x, sql), prm, true);
        }

        static object Param(byte[] m, ref int p)
        {
            byte t = m[p++]; int len;
            switch (t)
            {
                case 0x26: case 0x68: // INTN, BITN
                    len = m[++p]; p += len + 1;
                    if (len == 0) return null;
                    int s = p - len;
                    if (t == 0x68) return m[s] != 0;
                    return len == 1 ? m[s] : len == 2 ? BitConverter.ToInt16(m, s) : len == 4 ? BitConverter.ToInt32(m, s) : (object)BitConverter.ToInt64(m, s);
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
                    {
                        int max = BitConverter.ToUInt16(m, p); p += 2; bool txt = t != 0xA5 && t != 0xAD; if (txt) p += 5;
                        var d = new MemoryStream();
                        if (max == 0xFFFF) // PLP
                        {
                            bool nul = BitConverter.ToInt64(m, p) == -1; p += 8;
                            if (nul) return null;
                            for (int c; (c = BitConverter.ToInt32(m, p)) != 0; p += 4 + c) d.Write(m, p + 4, c);
                            p += 4;
                        }
                        else
                        {
                            len = BitConverter.ToUInt16(m, p); p += 2;
                            if (len == 0xFFFF) return null;
                            d.Write(m, p, len); p += len;
                        }
                        return !txt ? d.ToArray() : (object)(t == 0xE7 || t == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(28591)).GetString(d.ToArray());
                    }
                case 0x63: case 0x23: // NTEXT, TEXT
                    p += 9; len = BitConverter.ToInt32(m, p); p += 4;
                    if (len < 0) return null;
                    p += len;
                    return (t == 0x63 ? Encoding.Unicode : Encoding.GetEncoding(28591)).GetString(m, p - len, len);
            }
            throw new SqlErr(8009, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Data type 0x{t:X2} is unknown.");
        }
    }
}
