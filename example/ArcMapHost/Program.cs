// Does what regasm, ArcMap and the desktop client would do with the plug-in, through the stand-ins
// in stubs/. With no arguments it clicks the button; with arguments it makes the client's calls:
// each argument is one call ("CopyToRST in.rst out.rst"), and "-" reads calls from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArcLCM.Extension;
using ArcLCM.Server;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using IdrExtMgr;
using Microsoft.Win32;

static class Program
{
    static void Main(string[] args)
    {
        foreach (Type type in new[] { typeof(ArcLCMExtensionMgr), typeof(ArcLCMToolBar), typeof(ArcLCMFireCommand) })
            ESRIRegAsm.Register(type);
        Registry.SetValue(Utilities.RegistryKey, Utilities.InstallPathValue, Path.GetDirectoryName(typeof(ClientForm).Assembly.Location));

        Application.ThreadException += (sender, e) => Console.WriteLine("ArcMap reports: " + e.Exception.GetType().Name + ": " + e.Exception.Message);
        ArcLCMFireCommand.DeviceNotify += m => Console.WriteLine("DeviceNotify: " + m.WParam);

        ApplicationClass arcMap = new ApplicationClass();
        arcMap.StartExtension(new ArcLCMExtensionMgr());
        AppROTClass.Add(arcMap);
        ArcLCMToolBar toolBar = new ArcLCMToolBar();
        ICommand button = arcMap.AddToolBar(toolBar)[0];
        Console.WriteLine("Toolbar: " + toolBar.Caption);
        Console.WriteLine("Button: " + button.Caption + " (" + button.Tooltip + "), enabled: " + button.Enabled);

        if (args.Length == 0)
        {
            button.OnClick();
            do
            {
                Console.WriteLine("Checked: " + button.Checked);
                Thread.Sleep(1000);
            } while (button.Checked);
            Console.WriteLine("Checked: " + button.Checked);
        }
        else
        {
            ClientForm client = new ClientForm(args);
            client.Show();
            IArcLCMServer server = new ArcLCMServer();
            server.Set_WHandle(client.Handle);
            IEnumerable<string> calls = args.Length == 1 && args[0] == "-" ? ReadCalls() : args;
            foreach (string call in calls)
            {
                Call(server, call.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), client.Handle);
                Application.DoEvents();
            }
        }
        arcMap.Shutdown();
        Application.DoEvents();
    }

    static IEnumerable<string> ReadCalls()
    {
        string line;
        while ((line = Console.ReadLine()) != null) yield return line;
    }

    // The words of a call are the method's name and its arguments; a missing handle is the client window's.
    static void Call(IArcLCMServer server, string[] words, IntPtr clientWindow)
    {
        if (words.Length == 0) return;
        MethodInfo method = typeof(IArcLCMServer).GetMethod(words[0]);
        object[] values = method.GetParameters().Select((p, i) =>
            p.ParameterType == typeof(IntPtr) ? (i + 1 < words.Length ? new IntPtr(long.Parse(words[i + 1])) : clientWindow)
                                              : Convert.ChangeType(i + 1 < words.Length ? words[i + 1] : "", p.ParameterType)).ToArray();
        Console.WriteLine("call " + string.Join(" ", words));
        object result = method.Invoke(server, values);
        if (method.ReturnType != typeof(void)) Console.WriteLine("returns " + (result ?? "null"));
    }
}
