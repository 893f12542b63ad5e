// Stand-in for ArcObjects (ESRI.ArcGIS.Framework) and for ArcMap itself: ApplicationClass plays the
// host that loads the plug-in. Only what the plug-in calls, plus what ArcMap does with it. Not the real library.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.SystemUI;

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        string Name { get; }
        int hWnd { get; }
        object Document { get; }
        IExtension FindExtensionByName(string extensionName);
    }

    public interface IAppROT
    {
        int Count { get; }
        IApplication this[int index] { get; }
    }

    // The running ArcGIS applications of this process, in the order they entered.
    public class AppROTClass : IAppROT
    {
        /// <summary>
        /// A static list, so every ApplicationClass in the process shares it and it holds only what
        /// Add put in, unlike the ArcObjects AppROT, which lists the running ArcGIS applications
        /// itself.
        /// </summary>
        private static readonly List<IApplication> running = new List<IApplication>();

        public static void Add(IApplication application) { running.Add(application); }

        public static void Remove(IApplication application) { running.Remove(application); }

        public int Count { get { return running.Count; } }

        public IApplication this[int index] { get { return running[index]; } }
    }

    public enum esriWindowState { esriWSFloating, esriWSNormal, esriWSMaximize, esriWSMinimize }

    public interface IWindowPosition
    {
        esriWindowState State { get; }
        void Move(int Left, int Top, int Width, int Height);
    }

    public interface IMessageDialog
    {
        bool DoModal(string Title, string Message, string OKText, string CancelText, int hWnd);
    }

    public class MessageDialogClass : IMessageDialog
    {
        /// <summary>
        /// The hWnd argument is ignored here; ArcObjects shows the dialog over that window.
        /// </summary>
        public bool DoModal(string Title, string Message, string OKText, string CancelText, int hWnd)
        {
            using (StandInDialog dialog = new StandInDialog(Title, new Label { Text = Message }, OKText, CancelText))
                return dialog.ShowDialog() == DialogResult.OK;
        }
    }

    // A modal dialog of one control with an OK button and, when it has a caption, a Cancel button.
    public class StandInDialog : Form
    {
        public StandInDialog(string title, Control body, string okText, string cancelText)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(400, 120);
            body.SetBounds(12, 12, 376, 60);
            Controls.Add(body);
            AcceptButton = AddButton(okText, DialogResult.OK, 232);
            if (!string.IsNullOrEmpty(cancelText)) CancelButton = AddButton(cancelText, DialogResult.Cancel, 313);
        }

        private Button AddButton(string caption, DialogResult result, int left)
        {
            Button button = new Button { Text = caption, DialogResult = result };
            button.SetBounds(left, 84, 75, 24);
            Controls.Add(button);
            return button;
        }
    }

    // ArcMap: its main window, document, catalog and the extensions and commands it has loaded.
    public class ApplicationClass : IApplication, IWindowPosition, IObjectFactory, IGxApplication
    {
        private readonly Form window = new Form { Text = "ArcMap", StartPosition = FormStartPosition.Manual };
        private readonly List<IExtension> extensions = new List<IExtension>();
        private readonly List<ICommand> commands = new List<ICommand>();
        private readonly GxCatalogClass catalog = new GxCatalogClass();
        private readonly GxSelectionClass selection = new GxSelectionClass();

        public string Name { get { return "ArcMap"; } }

        public int hWnd { get { return window.Handle.ToInt32(); } }

        public object Document { get; } = new MxDocumentClass();

        public IExtension FindExtensionByName(string extensionName)
        {
            return extensions.Find(e => e.Name == extensionName ||
                                        e.GetType().GetCustomAttribute<ProgIdAttribute>()?.Value == extensionName);
        }

        public esriWindowState State
        {
            get
            {
                switch (window.WindowState)
                {
                    case FormWindowState.Minimized: return esriWindowState.esriWSMinimize;
                    case FormWindowState.Maximized: return esriWindowState.esriWSMaximize;
                    default: return esriWindowState.esriWSNormal;
                }
            }
        }

        public void Move(int Left, int Top, int Width, int Height)
        {
            window.SetBounds(Left, Top, Width, Height);
        }

        /// <summary>
        /// Finds the class by ProgId among exported classes of the loaded assemblies, where
        /// ArcObjects creates the registered COM class inside ArcMap's process.
        /// </summary>
        public object Create(string progID)
        {
            return Activator.CreateInstance(FindType(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progID));
        }

        public IGxCatalog Catalog { get { return catalog; } }

        public string Location
        {
            set { selection.Location = value == catalog.FolderConnections.FullName ? catalog.FolderConnections : new GxFolderClass(value); }
        }

        public IGxSelection Selection { get { return selection; } }

        /// <summary>
        /// Does nothing in this stub, unlike ArcObjects, where it refreshes the catalog at that
        /// location.
        /// </summary>
        public void Refresh(string Location) { }

        /// <summary>Starts an extension, as ArcMap does for each registered one.</summary>
        public void StartExtension(IExtension extension)
        {
            object initializationData = this;
            extension.Startup(ref initializationData);
            extensions.Add(extension);
        }

        /// <summary>Creates the commands that the toolbar's items name by CLSID, as ArcMap does.</summary>
        public List<ICommand> AddToolBar(IToolBarDef toolBar)
        {
            List<ICommand> created = new List<ICommand>();
            for (int pos = 0; pos < toolBar.ItemCount; pos++)
            {
                IItemDef item = new ItemDefClass();
                toolBar.GetItemInfo(pos, item);
                if (item.ID == null) continue;
                ICommand command = (ICommand)Activator.CreateInstance(FindType(t => t.GUID == new Guid(item.ID)));
                command.OnCreate(this);
                created.Add(command);
            }
            commands.AddRange(created);
            return created;
        }

        /// <summary>Closes ArcMap: it leaves the AppROT, shuts its extensions down and releases its commands.</summary>
        public void Shutdown()
        {
            AppROTClass.Remove(this);
            foreach (IExtension extension in extensions) extension.Shutdown();
            foreach (ICommand command in commands) (command as IDisposable)?.Dispose();
            window.Dispose();
        }

        private static Type FindType(Predicate<Type> match)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type found = Array.Find(assembly.GetExportedTypes(), t => t.IsClass && match(t));
                if (found != null) return found;
            }
            throw new COMException("Class not registered.");
        }
    }
}
