// Stand-in for ArcObjects (ESRI.ArcGIS.Catalog, ESRI.ArcGIS.CatalogUI): the catalog's folder
// connections and the dialog that opens a raster. Only what the plug-in calls. Not the real library.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObject
    {
        string FullName { get; }
    }

    public interface IEnumGxObject
    {
        void Reset();
        IGxObject Next();
    }

    public interface IGxObjectContainer
    {
        IEnumGxObject Children { get; }
    }

    public interface IGxFolder : IGxObject { }

    public interface IGxSelection
    {
        IGxObject Location { get; }
    }

    public interface IGxCatalog
    {
        IGxFolder ConnectFolder(string folderName);
    }

    public class EnumGxObjectClass : ObjectEnumerator<IGxObject>, IEnumGxObject
    {
        public EnumGxObjectClass(List<IGxObject> objects) : base(objects) { }
    }

    public class GxObjectClass : IGxObject
    {
        public GxObjectClass(string fullName) { FullName = fullName; }

        public string FullName { get; }
    }

    public class GxFolderClass : GxObjectClass, IGxFolder, IGxObjectContainer
    {
        public readonly List<IGxObject> ChildObjects = new List<IGxObject>();

        public GxFolderClass(string fullName) : base(fullName) { }

        public IEnumGxObject Children { get { return new EnumGxObjectClass(ChildObjects); } }
    }

    public class GxCatalogClass : IGxCatalog
    {
        public readonly GxFolderClass FolderConnections = new GxFolderClass("Folder Connections");

        public IGxFolder ConnectFolder(string folderName)
        {
            IGxObject folder = FolderConnections.ChildObjects.Find(f => f.FullName == folderName);
            if (folder == null) FolderConnections.ChildObjects.Add(folder = new GxFolderClass(folderName));
            return (IGxFolder)folder;
        }
    }

    public class GxSelectionClass : IGxSelection
    {
        public IGxObject Location { get; set; }
    }
}

namespace ESRI.ArcGIS.CatalogUI
{
    public interface IGxApplication
    {
        IGxCatalog Catalog { get; }
        string Location { set; }
        IGxSelection Selection { get; }
        void Refresh(string Location);
    }

    public interface IGxDialog
    {
        bool DoModalOpen(int parentWindow, out IEnumGxObject Selection);
    }

    // The user types the full name of the raster to open.
    [ProgId("esriCatalogUI.GxDialog")]
    public class GxDialogClass : IGxDialog
    {
        /// <summary>
        /// The stub ignores parentWindow and returns the typed name without checking that it exists
        /// or is a raster. ArcObjects' GxDialog instead lets the user browse catalog objects in a
        /// dialog owned by that window.
        /// </summary>
        public bool DoModalOpen(int parentWindow, out IEnumGxObject Selection)
        {
            TextBox fullName = new TextBox();
            Selection = null;
            using (StandInDialog dialog = new StandInDialog("Add Raster", fullName, "Open", "Cancel"))
                if (dialog.ShowDialog() != DialogResult.OK) return false;
            Selection = new EnumGxObjectClass(new List<IGxObject> { new GxObjectClass(fullName.Text) });
            return true;
        }
    }
}
