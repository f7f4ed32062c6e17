// Stand-in for a device (Linux only): the five chamber controllers on the far end of the serial
// line, answering the program's requests in Toho frames or RKC frames, with BCC on or off.
// Each address keeps its own state: decimal places 1, run state (starts stopped), SV (starts
// 25.0) and PV (starts 20.0; each PV read moves it 0.1 toward SV while running, toward 20.0
// while stopped). Unknown addresses get no answer.
//
// Usage: mono Controllers.exe <tty> <toho|rkc> <on|off> [addresses, default 5 4 3 2 1]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

class Controllers
{
    const byte STX = 2, ETX = 3, EOT = 4, ENQ = 5, ACK = 6, NAK = 21;
    const int Digits = 1;            // decimal places: SV and PV are kept in tenths
    const int Room = 200;            // 20.0

    class Unit
    {
        public bool Run;
        public int SV = 250;         // tenths
        public int PV = Room;
    }

    readonly Dictionary<string, Unit> myUnits = new Dictionary<string, Unit>();
    readonly bool BCC;
    readonly Stream myIn;
    readonly Stream myOut;

    static void Main(string[] args)
    {
        string[] addrs = args.Length > 3 ? Rest(args) : new[] { "5", "4", "3", "2", "1" };
        Controllers c = new Controllers(args[0], args[2].ToLower() == "on", addrs);
        if (args[1].ToLower() == "rkc") c.Serve_RKC(); else c.Serve_Toho();
    }

    static string[] Rest(string[] args)
    {
        string[] a = new string[args.Length - 3];
        Array.Copy(args, 3, a, 0, a.Length);
        return a;
    }

    Controllers(string tty, bool bcc, string[] addrs)
    {
        BCC = bcc;
        foreach (string a in addrs) myUnits[int.Parse(a).ToString("00")] = new Unit();
        myIn = new FileStream(tty, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        myOut = new FileStream(tty, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
    }

    byte Next()
    {
        int b = myIn.ReadByte();
        if (b < 0) Environment.Exit(0);
        return (byte)b;
    }

    void Send(List<byte> frame)
    {
        myOut.Write(frame.ToArray(), 0, frame.Count);
        myOut.Flush();
    }

    static byte Xor(List<byte> b, int from, int to)
    {
        byte x = 0;
        for (int i = from; i < to; i++) x ^= b[i];
        return x;
    }

    /// <summary>PV read: one step of 0.1 toward SV while running, toward room temperature else.</summary>
    static int Read_PV(Unit u)
    {
        int target = u.Run ? u.SV : Room;
        u.PV += Math.Sign(target - u.PV);
        return u.PV;
    }

    // --- Toho frames: STX a a c c c c [v v v v v] ETX [BCC] ------------------------------------
    void Serve_Toho()
    {
        List<byte> req = null;
        while (true)
        {
            byte b = Next();
            if (b == STX) { req = new List<byte> { STX }; continue; }
            if (req == null) continue;
            req.Add(b);
            if (b != ETX) { if (req.Count > 16) req = null; continue; }
            bool ok = !BCC || Xor(req, 0, req.Count) == Next();
            Answer_Toho(Encoding.ASCII.GetString(req.ToArray()), ok);
            req = null;
        }
    }

    void Answer_Toho(string s, bool ok)
    {
        if (s.Length < 8) return;
        string addr = s.Substring(1, 2);
        string cmd = s.Substring(3, 4);
        string arg = s.Length >= 13 ? s.Substring(7, 5) : "";
        Unit u;
        if (!myUnits.TryGetValue(addr, out u)) return;

        // Values travel as value x 10^Digits; the stored SV and PV are already in those units.
        int val = 0;
        if (ok)
        {
            switch (cmd)
            {
                case "R DP": val = Digits; break;
                case "LPRM": val = u.Run ? 1 : 0; break;
                case "RPV1": val = Read_PV(u); break;
                case "RSV1": val = u.SV; break;
                case "BPRM": ok = int.TryParse(arg, out val); if (ok) u.Run = val == 1; val = u.Run ? 1 : 0; break;
                case "WSV1": ok = int.TryParse(arg, out val); if (ok) u.SV = val; val = u.SV; break;
                default: ok = false; break;
            }
        }
        string digits = val < 0 ? "-" + (-val).ToString("0000") : val.ToString("00000");
        List<byte> rep = new List<byte> { STX };
        rep.AddRange(Encoding.ASCII.GetBytes(addr));
        rep.Add(ok ? ACK : NAK);
        rep.AddRange(Encoding.ASCII.GetBytes(cmd.Substring(1, 3) + digits));
        rep.Add(ETX);
        if (BCC) rep.Add(Xor(rep, 0, rep.Count));
        Send(rep);
    }

    // --- RKC frames: poll EOT a a c c ENQ, write EOT a a STX c c d d d d d d ETX [BCC] ----------
    void Serve_RKC()
    {
        List<byte> f = null;    // the bytes after the last EOT
        while (true)
        {
            byte b = Next();
            // The BCC of a write may have any value, EOT too.
            if (f != null && BCC && f.Count == 12 && f[2] == STX) { Answer_RKC_Write(f, Xor(f, 3, 12) == b); f = null; continue; }
            // A lone EOT only resets the line.
            if (b == EOT) { f = new List<byte>(); continue; }
            if (f == null) continue;
            f.Add(b);
            if (f.Count == 5 && f[2] != STX && b == ENQ) { Answer_RKC_Poll(f); f = null; }
            else if (!BCC && f.Count == 12 && f[2] == STX && b == ETX) { Answer_RKC_Write(f, true); f = null; }
            else if (f.Count > 12) f = null;
        }
    }

    void Answer_RKC_Poll(List<byte> f)
    {
        string s = Encoding.ASCII.GetString(f.ToArray());
        Unit u;
        if (!myUnits.TryGetValue(s.Substring(0, 2), out u)) return;
        string cmd = s.Substring(2, 2);
        string data;
        switch (cmd)
        {
            case "SR": data = u.Run ? "000000" : "000001"; break;
            case "M1": data = Value(Read_PV(u)); break;
            case "S1": data = Value(u.SV); break;
            default: return;
        }
        List<byte> rep = new List<byte> { STX };
        rep.AddRange(Encoding.ASCII.GetBytes(cmd + data));
        rep.Add(ETX);
        if (BCC) rep.Add(Xor(rep, 1, rep.Count));
        Send(rep);
    }

    void Answer_RKC_Write(List<byte> f, bool ok)
    {
        string s = Encoding.ASCII.GetString(f.ToArray());
        Unit u;
        if (!myUnits.TryGetValue(s.Substring(0, 2), out u) || f[11] != ETX) return;
        string cmd = s.Substring(3, 2);
        string data = s.Substring(5, 6);
        double v;
        if (ok && cmd == "SR" && (data == "000000" || data == "000001"))
        {
            u.Run = data == "000000";
        }
        else if (ok && cmd == "S1" && double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
        {
            u.SV = (int)Math.Round(v * 10);
        }
        else
        {
            ok = false;
        }
        Send(new List<byte> { ok ? ACK : NAK });
    }

    /// <summary>Six characters, one decimal, left-padded with '0': 25.0 is "0025.0".</summary>
    static string Value(int tenths)
    {
        return (tenths / 10.0).ToString("F1", CultureInfo.InvariantCulture).PadLeft(6, '0');
    }
}
