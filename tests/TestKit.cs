using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms share the working folder (INI, history, logs), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlleLix.Tests
{
    /// <summary>Reaches the program's private members, the way its own handlers use them.</summary>
    static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static void Set(object o, string name, object v)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(o, v); return; }
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (m.Name != name || p.Length != args.Length) continue;
                    if (p.Where((q, i) => args[i] != null && !q.ParameterType.IsInstanceOfType(args[i])).Any()) continue;
                    try { return m.Invoke(o, args); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                }
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        public static void Click(Control c) { Call(c, "OnClick", EventArgs.Empty); }

        /// <summary>Runs open, answers the message box it shows with r, and returns the box's text.</summary>
        public static string Answer(DialogResult r, Action open)
        {
            string text = null;
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name != "MessageBoxForm") continue;
                    text = Get<string>(f, "msgbox_text");
                    t.Stop();
                    f.DialogResult = r;
                }
            };
            t.Start();
            open();
            t.Dispose();
            return text;
        }
    }

    /// <summary>
    /// A pseudo-terminal: the program opens its slave end as its serial port, the test reads what
    /// was sent from the master end and writes the replies there.
    /// </summary>
    sealed class Pty : IDisposable
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] static extern int poll(ref PollFd fds, uint n, int timeout);
        [StructLayout(LayoutKind.Sequential)] struct PollFd { public int fd; public short events; public short revents; }

        readonly int myFd;
        public readonly string Slave;

        public Pty()
        {
            myFd = posix_openpt(2 | 0x100);   // O_RDWR | O_NOCTTY
            grantpt(myFd);
            unlockpt(myFd);
            Slave = Marshal.PtrToStringAnsi(ptsname(myFd));
        }

        /// <summary>Everything sent until the line has been quiet for 50 ms (waits 2 s for the first byte).</summary>
        public byte[] Read()
        {
            List<byte> got = new List<byte>();
            byte[] buf = new byte[256];
            int wait = 2000;
            while (true)
            {
                PollFd p = new PollFd { fd = myFd, events = 1 };
                if (poll(ref p, 1, wait) <= 0 || (p.revents & 1) == 0) break;
                int n = (int)read(myFd, buf, (IntPtr)buf.Length);
                if (n <= 0) break;
                got.AddRange(buf.Take(n));
                wait = 50;
            }
            return got.ToArray();
        }

        public void Write(byte[] b) { write(myFd, b, (IntPtr)b.Length); }

        public void Dispose() { close(myFd); }
    }

    /// <summary>Five chamber controllers as the test sees them: run state, SV and PV per address.</summary>
    class Chambers
    {
        public readonly Dictionary<string, int[]> State = new Dictionary<string, int[]>();  // run, SV, PV (tenths)
        const int Digits = 1;               // decimal places of every controller

        public Chambers()
        {
            foreach (string a in new[] { "05", "04", "03", "02", "01" }) State[a] = new[] { 0, 250, 200 };
        }

        static byte Xor(IEnumerable<byte> b) { byte x = 0; foreach (byte c in b) x ^= c; return x; }

        /// <summary>The reply to one Toho request frame (STX a a c c c c [v*5] ETX BCC).</summary>
        public byte[] Toho(byte[] req)
        {
            string s = Encoding.ASCII.GetString(req);
            int[] u = State[s.Substring(1, 2)];
            string cmd = s.Substring(3, 4);
            int val = 0;
            switch (cmd)
            {
                case "R DP": val = Digits; break;
                case "LPRM": val = u[0]; break;
                case "RPV1": val = u[2]; break;
                case "RSV1": val = u[1]; break;
                case "BPRM": val = u[0] = int.Parse(s.Substring(7, 5)); break;
                case "WSV1": val = u[1] = int.Parse(s.Substring(7, 5)); break;
            }
            return Toho_Reply(s.Substring(1, 2), Command.ACK, cmd.Substring(1), val.ToString("00000"));
        }

        public static byte[] Toho_Reply(string addr, byte ack, string cmd3, string digits)
        {
            List<byte> r = new List<byte> { Command.STX };
            r.AddRange(Encoding.ASCII.GetBytes(addr));
            r.Add(ack);
            r.AddRange(Encoding.ASCII.GetBytes(cmd3 + digits));
            r.Add(Command.ETX);
            r.Add(Xor(r));
            return r.ToArray();
        }

        /// <summary>The reply to one RKC frame: poll (EOT a a c c ENQ) or write (EOT a a STX c c d*6 ETX BCC).</summary>
        public byte[] RKC(byte[] req)
        {
            int at = 0;     // a lone EOT (line reset) may come first
            while (at + 1 < req.Length && req[at + 1] == Command.EOT) at++;
            string s = Encoding.ASCII.GetString(req, at + 1, req.Length - at - 1);
            int[] u = State[s.Substring(0, 2)];
            if (s[2] == (char)Command.STX)
            {
                string data = s.Substring(5, 6);
                if (s.Substring(3, 2) == "SR") u[0] = data == "000000" ? 1 : 0;
                else u[1] = (int)Math.Round(double.Parse(data) * 10);
                return new[] { Command.ACK };
            }
            string cmd = s.Substring(2, 2);
            int v = cmd == "M1" ? u[2] : u[1];
            string d = cmd == "SR" ? (u[0] == 1 ? "000000" : "000001") : (v / 10.0).ToString("F1").PadLeft(6, '0');
            return RKC_Reply(cmd, d);
        }

        public static byte[] RKC_Reply(string cmd, string data)
        {
            List<byte> r = new List<byte> { Command.STX };
            r.AddRange(Encoding.ASCII.GetBytes(cmd + data));
            r.Add(Command.ETX);
            r.Add(Xor(r.Skip(1)));
            return r.ToArray();
        }
    }

    /// <summary>
    /// The main window as the user starts it, with an INI the test writes into the working folder,
    /// and the line to the controllers on a pseudo-terminal.
    /// </summary>
    sealed class App : IDisposable
    {
        public const string Ini = "ESMon_LORRIRIA.INI";
        public readonly MainForm Form;
        public readonly Pty Line = new Pty();
        public readonly Chambers Far = new Chambers();

        /// <summary>lines: the INI the user left, e.g. "[MainForm]", "Control=true"; the port is added.</summary>
        public App(params string[] lines)
        {
            File.Delete(Ini);
            List<string> ini = new List<string>(lines);
            ini.Add("[CommForm]");
            ini.Add("Port=" + Line.Slave);
            ini.Add("");
            File.WriteAllText(Ini, string.Join(Environment.NewLine, ini));
            Form = new MainForm();
            Form.Show();
        }

        public InitialFile Init { get { return Priv.Get<InitialFile>(Form, "myInit"); } }
        public Command Cmd { get { return Priv.Get<Command>(Form, "myCommand"); } }
        public ControlPannel Pannel { get { return Priv.Get<ControlPannel>(Form, "myPannel"); } }
        public LORRIRIA_Comm SCI { get { return Priv.Get<LORRIRIA_Comm>(Form, "mySCI"); } }
        public ButtonWrap Btn(int ww, int hh) { return Priv.Get<ButtonWrap[,]>(Form, "myBtns")[ww, hh]; }
        public string Status { get { return Priv.Get<TextBox>(Form, "StatInfoTb").Text; } }
        public MainForm.St State { get { return Priv.Get<MainForm.St>(Form, "Stat"); } }
        public OneSecClock Clock { get { return Priv.Get<OneSecClock>(Form, "myOneSec"); } }
        public string ErrMsg { get { return Priv.Get<Label>(SCI.ErrMsgBox, "Message").Text; } }
        bool Toho { get { return SettingComm_Form.Is_Toho(Init.Protocol); } }

        /// <summary>Bytes that reach the port are read as the port's receive handler reads them.</summary>
        public void Deliver(byte[] reply)
        {
            Line.Write(reply);
            for (int i = 0; i < 100 && SCI.myPort.BytesToRead < reply.Length; i++) Thread.Sleep(10);
            Priv.Call(SCI, "RcvData_to_Val", SCI.myPort.ReadExisting());
        }

        /// <summary>One command period: the request sent is answered (or not), then the timer ticks.</summary>
        public byte[] Cycle(bool answer = true)
        {
            byte[] req = Line.Read();
            if (answer && req.Length > 0) Deliver(Toho ? Far.Toho(req) : Far.RKC(req));
            Tick();
            return req;
        }

        public void Tick() { Priv.Call(Form, "CmdCycTimerTick", null, EventArgs.Empty); }

        /// <summary>通信接続, then cycles until every channel has been checked and polling runs.</summary>
        public void Connect()
        {
            Priv.Click(Btn(0, 1));
            for (int i = 0; i < 5; i++) Cycle();
            Assert.Equal(MainForm.St.Connected, State);
        }

        /// <summary>One wall-clock second of the one-second clock.</summary>
        public void Second()
        {
            Priv.Set(Clock, "mySecond", -1);
            Priv.Call(Clock, "Timer_Tick", null, EventArgs.Empty);
        }

        /// <summary>通信遮断; the port is closed on a pool thread and the next connect opens a new one.</summary>
        public void Disconnect()
        {
            Priv.Click(Btn(0, 1));
        }

        /// <summary>Every window and timer goes, so no form of this test is left to the next.</summary>
        public void Dispose()
        {
            // A closed main form ends the program, so it stops no timer of its own; here the next
            // test's message boxes would tick them.
            Priv.Get<System.Windows.Forms.Timer>(Form, "CmdCycTimer").Stop();
            Clock.myTimer.Stop();
            foreach (EachPannel p in Pannel.eachPanel) { p.StepTimer.Stop(); p.SetTimer.Stop(); }
            // The history file stays open until the program exits; the next test opens it again.
            Priv.Get<FileManager>(Form, "myFile").Close_HisFile();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
            if (!Form.IsDisposed) Form.Dispose();
            Line.Dispose();
        }
    }
}
