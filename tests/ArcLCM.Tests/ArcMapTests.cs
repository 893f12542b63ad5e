using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ArcLCM.Extension;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using IdrExtMgr;
using Microsoft.Win32;
using Xunit;

namespace ArcLCM.Tests
{
    // The plug-in's part in ArcMap: registration, the extension, the toolbar and the button.
    public class ArcMapTests
    {
        [Fact]
        public void RegisterFunctionsWriteTheCategoryKeysAndUnregisterFunctionsRemoveThem()
        {
            // Each class must appear under its CLSID's Implemented Categories: the extension in
            // four categories, the toolbar among command bars and the button among commands.
            var categories = new[] {
                (typeof(ArcLCMExtensionMgr), MxExtension.CATID), (typeof(ArcLCMExtensionMgr), SxExtensions.CATID),
                (typeof(ArcLCMExtensionMgr), GxExtensions.CATID), (typeof(ArcLCMExtensionMgr), GMxExtensions.CATID),
                (typeof(ArcLCMToolBar), MxCommandBars.CATID), (typeof(ArcLCMFireCommand), MxCommands.CATID) };
            // OpenSubKey gives null for a missing key, which is what the check after unregistering
            // relies on.
            Func<(Type, string), RegistryKey> open = c => Registry.ClassesRoot.OpenSubKey(
                "CLSID\\{" + c.Item1.GUID + "}\\Implemented Categories\\" + c.Item2);

            foreach (Type type in new[] { typeof(ArcLCMExtensionMgr), typeof(ArcLCMToolBar), typeof(ArcLCMFireCommand) })
                ESRIRegAsm.Register(type);
            Assert.All(categories, c => Assert.NotNull(open(c)));

            // Unregistering must remove every category key that registering wrote, so each open
            // gives null afterwards.
            foreach (Type type in new[] { typeof(ArcLCMExtensionMgr), typeof(ArcLCMToolBar), typeof(ArcLCMFireCommand) })
                ESRIRegAsm.Unregister(type);
            Assert.All(categories, c => Assert.Null(open(c)));
        }

        [Fact]
        public void ShutdownOfTheFirstArcMapClosesTheHostFormAndOfALaterOneDoesNot()
        {
            using (Host host = new Host())
            {
                host.ArcMap.Shutdown();
                Application.DoEvents();
                // The host's window gets a 2061 message only because this ArcMap is the first one.
                Assert.Equal("3721 1273", host.Reply(2061));
            }

            // The first ArcMap stays in the AppROT until after the later one's shutdown, so the
            // extension shuts down in an ArcMap that is not first; the later one is never added to
            // the AppROT, and its Remove finds nothing.
            ApplicationClass first = new ApplicationClass();
            AppROTClass.Add(first);
            using (ClientForm hostForm = new ClientForm(new string[0]))
            {
                Utilities.SaveWinHandle(hostForm.Handle, "SysValue2");
                ApplicationClass later = new ApplicationClass();
                later.StartExtension(new ArcLCMExtensionMgr());
                later.Shutdown();
                first.Shutdown();
                Application.DoEvents();
                Assert.Empty(hostForm.Received);
            }
        }

        [Fact]
        public void EnablingIsRefusedWithoutTheLicenceAndDisablingDisablesTheButton()
        {
            using (Host host = new Host())
            {
                // The stub licence reports product 0, so enabling is refused, and a second attempt
                // is refused again.
                COMException refused = Assert.Throws<COMException>(() => host.Extension.State = esriExtensionState.esriESEnabled);
                Assert.Equal("Not running the appropriate product license.", refused.Message);
                Assert.Equal(esriExtensionState.esriESUnavailable, host.Extension.State);
                Assert.Throws<COMException>(() => host.Extension.State = esriExtensionState.esriESEnabled);
                // The refusal leaves the button enabled; only setting the state to Disabled turns
                // it off.
                Assert.True(host.Button.Enabled);

                host.Extension.State = esriExtensionState.esriESDisabled;
                Assert.Equal(esriExtensionState.esriESDisabled, host.Extension.State);
                Assert.False(host.Button.Enabled);
            }
        }

        [Fact]
        public void ExtensionApiMovesArcMapsWindowAndFindsItsIndex()
        {
            using (Host host = new Host())
            {
                ILCMExtension api = host.Extension;
                api.Set_AppWidth(400);
                Rectangle area = Screen.GetWorkingArea(new Point(0, 0));
                // The window is moved to start at x 400 and fill the rest of the working area:
                // with a 1920 by 1040 area it gets bounds (400, 0, 1520, 1040).
                Assert.Equal(new Rectangle(400, 0, area.Right - 400, area.Bottom), Control.FromHandle((IntPtr)host.ArcMap.hWnd).Bounds);
                Assert.Equal(0, api.Get_AppIndex());
                // Nothing is asserted here; passing the client's handle must only not throw.
                api.Set_WHandle(host.Client.Handle);
            }
        }

        [Fact]
        public void ToolbarsFirstItemIsTheButton()
        {
            IItemDef item = new ItemDefClass();
            new ArcLCMToolBar().GetItemInfo(0, item);
            // The item's ID is the GUID string that AddToolBar turns back into the button's class.
            Assert.Equal(typeof(ArcLCMFireCommand).GUID, new Guid(item.ID));
        }

        [Fact]
        public void ButtonIsEnabledWithOneArcMapOnlyAndSavesItsWindow()
        {
            using (Host host = new Host())
            {
                Assert.True(host.Button.Enabled);
                Assert.Equal(host.Button.Handle.ToString(), Utilities.GetWinHandle("SysValue1"));

                ApplicationClass second = new ApplicationClass();
                AppROTClass.Add(second);
                ICommand secondButton = second.AddToolBar(new ArcLCMToolBar())[0];
                // With two ArcMaps in the AppROT, the second one's button is disabled, and its
                // click only shows the one-instance message.
                Assert.False(secondButton.Enabled);
                var shown = Host.Answer("OK");
                secondButton.OnClick();
                Assert.Contains("Only one instance of Land Change Modeler will be allowed to run at one time.", shown);
                // The second button must not replace the first button's handle saved under
                // SysValue1.
                Assert.Equal(host.Button.Handle.ToString(), Utilities.GetWinHandle("SysValue1"));
                // Removes the second ArcMap from the static AppROT before the host is disposed.
                second.Shutdown();
            }
        }

        [Fact]
        public void ButtonStartsTheClientAndIsCheckedWhileItRuns()
        {
            using (Host host = new Host())
            {
                Host.Install();
                host.Button.OnClick();
                // Checked turns true at once on the click, before any message is pumped.
                Assert.True(host.Button.Checked);
                Application.DoEvents();
                Assert.Equal("9494 2", host.Reply(ArcLCMFireCommand.WM_ARCWIN_STATE_CHANGED));
                Assert.EndsWith("IdrExtMgr.exe -app 0", Assert.Single(Host.Clients()).Value);

                Host.EndClients();
                // Checked clears only some time after the client ends, so this waits up to 50
                // times 100 ms, 5 seconds, before asserting.
                for (int i = 0; i < 50 && host.Button.Checked; i++) Thread.Sleep(100);
                Assert.False(host.Button.Checked);
            }
        }
    }
}
