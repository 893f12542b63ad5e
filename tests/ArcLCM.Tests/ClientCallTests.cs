using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcLCM.Extension;
using IdrExtMgr;
using Xunit;

namespace ArcLCM.Tests
{
    // The client's calls through ArcLCMServer, which reach the button's hidden window as messages.
    public class ClientCallTests
    {
        /// <summary>
        /// These are six byte cells with a least value of 1 and a greatest of 9, which appear as
        /// 1;9 in the CopyToRST reply.
        /// </summary>
        private static readonly byte[] ByteCells = { 1, 2, 2, 3, 1, 9 };

        [Fact]
        public void MessageDialogShowsTheTitleAndText()
        {
            using (Host host = new Host())
            {
                var shown = Host.Answer("Proceed");
                Assert.True(host.Server.MessageDialog("LCM title", "LCM text", "Proceed", "Stop"));
                Assert.Equal("LCM title", shown[0]);
                Assert.Contains("LCM text", shown);

                shown = Host.Answer("Proceed");
                // A comma in the title must not split it, so the whole title is still the first
                // text shown.
                host.Server.MessageDialog("Title, with a comma", "LCM text", "Proceed", "Stop");
                Assert.Equal("Title, with a comma", shown[0]);
            }
        }

        [Fact]
        public void AddRasterRepliesWithThePickedPathOrNothing()
        {
            using (Host host = new Host())
            {
                string raster = host.Raster("land", "byte", ByteCells);
                Action<Form> pick = dialog => dialog.Controls.OfType<TextBox>().Single().Text = raster;
                Host.Answer("Open", pick);
                host.Server.AddRaster(false);
                Assert.Equal(raster, host.Reply(1122));

                Host.Answer("Cancel");
                host.Server.AddRaster(false);
                Assert.Equal("", host.Reply(1122));

                File.SetAttributes(raster, FileAttributes.ReadOnly);
                // An Answer queued inside the dialog handler answers the next dialog, the
                // read-only prompt. No leaves the file read-only and the reply empty.
                Host.Answer("Open", dialog => { pick(dialog); Host.Answer("No"); });
                host.Server.AddRaster(false);
                Assert.Equal("", host.Reply(1122));
                Assert.True(File.GetAttributes(raster).HasFlag(FileAttributes.ReadOnly));

                // Yes clears the read-only flag and replies with the picked path.
                Host.Answer("Open", dialog => { pick(dialog); Host.Answer("Yes"); });
                host.Server.AddRaster(false);
                Assert.Equal(raster, host.Reply(1122));
                Assert.False(File.GetAttributes(raster).HasFlag(FileAttributes.ReadOnly));
            }
        }

        [Fact]
        public void AddFeatureRaisesDeviceNotify()
        {
            using (Host host = new Host())
            {
                Message? notified = null;
                ArcLCMFireCommand.DeviceNotifyDelegate onNotify = m => notified = m;
                ArcLCMFireCommand.DeviceNotify += onNotify;
                host.Server.AddFeature(false);
                // DeviceNotify is static, so the handler is removed before asserting to keep it
                // from firing in other tests.
                ArcLCMFireCommand.DeviceNotify -= onNotify;
                Assert.Equal(5577, notified.Value.WParam.ToInt32());
            }
        }

        [Fact]
        public void OpenRasterWorkspaceOfAMissingFolderExplainsWhatIsNeeded()
        {
            using (Host host = new Host())
            {
                var shown = Host.Answer("OK");
                host.Server.OpenRasterWorkspace(Path.Combine(host.Dir, "missing"));
                Assert.Contains(shown, text => text != null && text.StartsWith("The LCM application requires an input raster file"));
                // A missing folder only shows the explanation; nothing is reported.
                Assert.Empty(host.Reported);
            }
        }

        [Fact]
        public void CopyToRstRepliesWithTheRastersFiguresAndWritesThePair()
        {
            using (Host host = new Host())
            {
                string raster = host.Raster("land", "byte", ByteCells, "Forest");
                string copy = Path.Combine(host.Dir, "copy.rst");
                host.Server.CopyToRST(raster, copy);
                Assert.Equal(Path.Combine(host.Dir, "copy.rdc") + ";copy;0;300;0;200;1;9;-1;", host.Reply(7788));
                Assert.Equal(ByteCells, File.ReadAllBytes(copy));
                Assert.Contains("code      1 : Forest", File.ReadAllLines(Path.ChangeExtension(copy, ".rdc")));

                host.Client.Received.Clear();
                // Copying onto an existing copy sends no reply at all.
                host.Server.CopyToRST(raster, copy);
                Assert.Empty(host.Client.Received);
            }
        }

        [Fact]
        public void CopyToRstSendsTheLegendOfIntegerRastersThatAreNotBoolean()
        {
            using (Host host = new Host())
            {
                string classes = host.Raster("classes", "integer", Host.Integers(1, 2, 2, 3, 1, 1), "Forest", "Water");
                host.Server.CopyToRST(classes + "@999", Path.Combine(host.Dir, "out1.rst"));
                // The legend follows the least and greatest values 1 and 3 as code;name pairs.
                // Code 3 has no name given, so it is sent as Undefined.
                Assert.EndsWith(";1;3;-3;1;Forest;2;Water;3;Undefined;", host.Reply(7788));

                string boolean = host.Raster("mask", "byte", new byte[] { 0, 1, 1, 0, 0, 1 }, "No", "Yes");
                host.Server.CopyToRST(boolean + "@999", Path.Combine(host.Dir, "out2.rst"));
                // A raster holding only 0 and 1 sends no legend even though names were given.
                Assert.EndsWith(";0;1;-1;", host.Reply(7788));
            }
        }

        [Fact]
        public void CopyToRstAsksForTheClassNameFieldAndCancelGivesNothing()
        {
            using (Host host = new Host())
            {
                string gdb = Directory.CreateDirectory(Path.Combine(host.Dir, "data.gdb")).FullName;
                File.WriteAllText(Path.Combine(gdb, "gdb"), "");
                host.Raster(Path.Combine("data.gdb", "zones"), "integer", Host.Integers(4, 4, 5, 5, 6, 6));
                // Cancel in the class name field dialog gives the reply -999;-1; with no figures.
                var shown = Host.Answer("Cancel");
                host.Server.CopyToRST(Path.Combine(gdb, "zones") + "@999", Path.Combine(host.Dir, "zones.rst"));
                Assert.Contains("Select the class name field", shown);
                Assert.Equal("-999;-1;", host.Reply(7788));
            }
        }

        [Fact]
        public void SetAppIndexUnchecksTheButtonAndSetAppWidthMovesArcMap()
        {
            using (Host host = new Host())
            {
                Host.Install();
                host.Button.OnClick();
                nint firstClient = host.Extension.Process;
                // A second click while the client runs starts no new process. Set_AppIndex(-1)
                // unchecks the button, so the next click starts another one.
                host.Button.OnClick();
                Assert.Equal<nint>(firstClient, host.Extension.Process);
                host.Server.Set_AppIndex(-1);
                host.Button.OnClick();
                Assert.NotEqual<nint>(firstClient, host.Extension.Process);
                Host.EndClients();

                host.Server.Set_AppWidth(300);
                Rectangle area = Screen.GetWorkingArea(new Point(0, 0));
                Assert.Equal(new Rectangle(300, 0, area.Right - 300, area.Bottom), Control.FromHandle((IntPtr)host.ArcMap.hWnd).Bounds);
            }
        }

        [Fact]
        public void SetWHandleSavesTheClientWindowAndRepliesWithTheConnectedFolders()
        {
            using (Host host = new Host())
            using (ClientForm client = new ClientForm(new string[0]))
            {
                string first = Path.GetDirectoryName(host.Raster(Path.Combine("a", "one"), "byte", ByteCells));
                string second = Path.GetDirectoryName(host.Raster(Path.Combine("b", "two"), "byte", ByteCells));
                host.Server.SendStrValue(9, Path.Combine(first, "one.rst"));
                host.Server.SendStrValue(9, Path.Combine(second, "two.rst"));
                host.Server.Set_WHandle(client.Handle);
                Assert.Equal(client.Handle.ToString(), Utilities.GetWinHandle("SysValue2"));
                // Type 9 records the folder of each path. The reply joins them with each folder
                // followed by ';', e.g. "8899: <dir>\a;<dir>\b;".
                Assert.Equal(new[] { "8899: " + first + ";" + second + ";" }, client.Received);
            }
        }

        [Fact]
        public void SendStrValueOfTypeThreeClearsReadOnlyInTheFolderTree()
        {
            using (Host host = new Host())
            {
                string top = host.Raster("top", "byte", ByteCells);
                string nested = host.Raster(Path.Combine("sub", "nested"), "byte", ByteCells);
                File.SetAttributes(top, FileAttributes.ReadOnly);
                File.SetAttributes(nested, FileAttributes.ReadOnly);
                // Type 3 clears read-only on every file under the raster's folder, including
                // subfolders such as sub.
                host.Server.SendStrValue(3, top);
                Assert.False(File.GetAttributes(top).HasFlag(FileAttributes.ReadOnly));
                Assert.False(File.GetAttributes(nested).HasFlag(FileAttributes.ReadOnly));
            }
        }
    }
}
