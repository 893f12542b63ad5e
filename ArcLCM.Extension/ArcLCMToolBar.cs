/*
 * Defines an ArcMap toolbar captioned Land Change Modeler that holds a single command, named by
 * CLSID, and adds itself to the ArcMap command-bar category when the assembly is registered for
 * COM.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace ArcLCM.Extension
{
    [Guid("265D9CAC-E09C-4e19-B6FF-000E3FE76CEA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcLCM.Extension.ArcLCMToolBar")]
    public class ArcLCMToolBar : IToolBarDef
    {
        static string rsCAPTION = "Land Change Modeler";
        static string rsNAME = "ArcLCMToolbar";
        /// <summary>
        /// The braces are part of the identifier string handed to itemDef.ID for position 0.
        /// </summary>
        static string rsCOMMAND_0 = "{0985D9DF-91C2-4f57-9BC0-9BB603DCE9BE}";

        #region COM Registration Function(s)
        [ComRegisterFunctionAttribute()]

        static void Reg(string regKey)
        {
            // Registering under the ArcMap command-bar category lets ArcMap list this toolbar.
            MxCommandBars.Register(regKey);
        }

        /// <summary>
        /// Unregistration removes the same ArcMap command-bar category that Reg adds.
        /// </summary>
        [ComUnregisterFunctionAttribute()]
        static void Unreg(string regKey)
        {
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
        }
        #endregion

        public ArcLCMToolBar() { }

        public string Caption
        {
            get { return rsCAPTION; }
        }

        public int ItemCount
        {
            // One item, the command that GetItemInfo fills in at position 0.
            get { return 1; }
        }

        public string Name
        {
            get { return rsNAME; }
        }

        public void GetItemInfo(int pos, IItemDef itemDef)
        {
            // Any position other than 0 leaves itemDef unchanged, which matches an ItemCount of 1.
            switch (pos) {
                case 0:
                    // The toolbar's first item is the command registered under this CLSID.
                    itemDef.ID = rsCOMMAND_0;
                    // Group false means no separator is drawn before this item.
                    itemDef.Group = false;
                    break;
            }
        }
    }
}
