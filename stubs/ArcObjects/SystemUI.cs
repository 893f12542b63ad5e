// Stand-in for ArcObjects (ESRI.ArcGIS.SystemUI): only what the plug-in calls. Not the real library.
namespace ESRI.ArcGIS.SystemUI
{
    public interface ICommand
    {
        int Bitmap { get; }
        string Caption { get; }
        string Category { get; }
        bool Checked { get; }
        bool Enabled { get; }
        int HelpContextID { get; }
        string HelpFile { get; }
        string Message { get; }
        string Name { get; }
        string Tooltip { get; }
        void OnCreate(object Hook);
        void OnClick();
    }

    public interface IItemDef
    {
        string ID { get; set; }
        bool Group { get; set; }
    }

    public class ItemDefClass : IItemDef
    {
        public string ID { get; set; }
        public bool Group { get; set; }
    }

    public interface IToolBarDef
    {
        string Caption { get; }
        string Name { get; }
        int ItemCount { get; }
        void GetItemInfo(int pos, IItemDef itemDef);
    }
}
