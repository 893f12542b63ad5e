// Stand-in for the desktop client IdrExtMgr.exe, which the plug-in's button starts with "-app N":
// a plain window that shows its arguments and every reply the plug-in sends it. Not the real client.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArcLCM.Extension;

namespace IdrExtMgr
{
    public class ClientForm : Form
    {
        private readonly ListBox shown = new ListBox { Dock = DockStyle.Fill };

        /// <summary>What the window received: "code: string" for WM_COPYDATA, "code: wParam lParam" for 2060 and 2061.</summary>
        public readonly List<string> Received = new List<string>();

        public ClientForm(string[] args)
        {
            Text = "IdrExtMgr " + string.Join(" ", args);
            Controls.Add(shown);
            ShowLine("arguments: " + string.Join(" ", args));
        }

        private void ShowLine(string line)
        {
            shown.Items.Add(line);
            Console.WriteLine(line);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WindowsAPIWrapper.WM_COPYDATA)
                Received.Add(m.WParam + ": " + ((WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT))).lpData);
            else if (m.Msg == ArcLCMFireCommand.WM_ARCWIN_STATE_CHANGED || m.Msg == 2061)
                Received.Add(m.Msg + ": " + m.WParam + " " + m.LParam);
            else
            {
                base.WndProc(ref m);
                return;
            }
            ShowLine("received " + Received[Received.Count - 1]);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ClientForm(args));
        }
    }
}
