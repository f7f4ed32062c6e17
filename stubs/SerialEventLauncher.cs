// Stand-in for one piece of the Windows host (Linux only): .NET Framework raises
// SerialPort.DataReceived when bytes arrive, Mono keeps the handlers but never raises it.
// This launcher loads the program's exe, watches the open SerialPort fields of every open form
// from a background thread every 10 ms, raises DataReceived through Mono's non-public
// SerialPort.OnDataReceived when bytes wait, and runs the program's own entry point.
// It knows no class of the program.
//
// Usage: mono SerialEventLauncher.exe <program.exe> [program arguments]
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

static class SerialEventLauncher
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod("OnDataReceived",
        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
    static readonly ConstructorInfo ArgsCtor = typeof(SerialDataReceivedEventArgs).GetConstructor(
        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);

    [STAThread]
    static int Main(string[] args)
    {
        Assembly program = Assembly.LoadFrom(args[0]);
        Thread watcher = new Thread(Watch);
        watcher.IsBackground = true;
        watcher.Start();

        MethodInfo entry = program.EntryPoint;
        object[] entryArgs = null;
        if (entry.GetParameters().Length > 0)
        {
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            entryArgs = new object[] { rest };
        }
        object rc = entry.Invoke(null, entryArgs);
        return (rc is int) ? (int)rc : 0;
    }

    static void Watch()
    {
        while (true)
        {
            Thread.Sleep(10);
            List<Form> forms = new List<Form>();
            try
            {
                foreach (Form form in Application.OpenForms) forms.Add(form);
            }
            catch (Exception)
            {
                continue;   // the collection changed while it was copied
            }
            foreach (Form form in forms)
            {
                for (Type t = form.GetType(); t != null && t != typeof(Form); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (typeof(SerialPort).IsAssignableFrom(f.FieldType))
                        {
                            Raise(f.GetValue(form) as SerialPort);
                        }
                    }
                }
            }
        }
    }

    static void Raise(SerialPort port)
    {
        try
        {
            // The handler runs here, off the UI thread, as it does on .NET Framework.
            if (port != null && port.IsOpen && port.BytesToRead > 0)
            {
                object e = ArgsCtor.Invoke(new object[] { SerialData.Chars });
                OnDataReceived.Invoke(port, new object[] { e });
            }
        }
        catch (Exception)
        {
            // the port was closed between the check and the read
        }
    }
}
