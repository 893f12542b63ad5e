using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ArcLCM.Extension
{
    // The extension's own interface: ArcLCMExtensionMgr has ClassInterfaceType.None, so a COM client
    // reaches its public calls only through this interface.
    [Guid("3B0F5C1E-7A2D-4E8B-9C61-2D4A8F0E9B57")]
    public interface ILCMExtension
    {
        int Get_AppIndex();

        void Set_AppIndex(int Value);

        void Set_AppWidth(int Value);

        void Set_WHandle(nint Value);

        nint Process { get; set; }

        nint WHandle { set; }

        esriExtensionState ExtState { get; }
    }
}
