/*
 * Hooks this COM class into ArcGIS as an extension and gates its enabled state on the product
 * license the process was initialized with. COM registration adds the class's CLSID to the ArcMap,
 * ArcScene, ArcCatalog and ArcGlobe extension categories. Startup keeps the hosting IApplication
 * and checks the running object table for ArcMap instances; Shutdown uses that result to decide
 * whether to post a close message to a host window. Other public methods pick an application from
 * the running object table by index, resize its window, and pass a window handle to the extension
 * instance the application has loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ArcLCM.Extension
{
    [Guid("798D0DB8-DF6C-4525-BA06-0FD2311970D5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcLCM.Extension.ArcLCMExtensionMgr")]
    public class ArcLCMExtensionMgr : IExtension, IExtensionConfig, ILCMExtension
    {
        /// <summary>
        /// The three license levels that StateCheck accepts when the extension is asked to become
        /// enabled.
        /// </summary>
        private const esriLicenseProductCode RequiredProductCode1 = esriLicenseProductCode.esriLicenseProductCodeBasic, RequiredProductCode2 = esriLicenseProductCode.esriLicenseProductCodeStandard, RequiredProductCode3 = esriLicenseProductCode.esriLicenseProductCodeAdvanced;

        #region Registration Code
        [ComRegisterFunctionAttribute]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunctionAttribute]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces produce literal braces, so the key has the form
            // HKEY_CLASSES_ROOT\CLSID\{guid} for this class's GUID.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);

            // Register with all the CATIDs of Extension
            MxExtension.Register(regKey);
            SxExtensions.Register(regKey);
            GxExtensions.Register(regKey);
            GMxExtensions.Register(regKey);
        }

        static void ArcGISCategoryUnregistration(Type registerType)
        {
            // Built exactly as in registration so that the same category entries are removed.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);

            // Unregister from all the CATIDs of Extension
            MxExtension.Unregister(regKey);
            SxExtensions.Unregister(regKey);
            GxExtensions.Unregister(regKey);
            GMxExtensions.Unregister(regKey);
        }
        #endregion

        //Comclass class that implements the IExtension interface.

        #region Private Members        
        private static string rsCAPTION = "Land Change Modeler";
        private static string rsNAME = "LCMExtension";
        private static string rsDESCRIPTION = "Land Change Modeler 2.0\r\n" + "Copyright © 2012 Contoso Geospatial\r\n\r\n" + "The Land Change Modeler (LCM) for Ecological Sustainability\r\n" + "is an integrated software environment for analyzing land cover\r\n" + "change, projecting its course into the future, and assessing its\r\n" + "implications for habitat and biodiversity change.";
        private nint _WinHandle;
        private esriExtensionState _ExtState;
        private nint _Process;
        #endregion

        #region Instance Fields
        public IApplication fApplication;
        /// <summary>
        /// Starts at the enum's zero default until State is first set, and the State setter handles
        /// zero as a special case.
        /// </summary>
        private esriExtensionState fExtensionState; //current state of the extension
        private uint fProcess;

        private nint hArcLCMHostFormHandle;
        /// <summary>
        /// Set by Startup; Shutdown posts the close message only when this is true.
        /// </summary>
        private bool bIfFirstArcMapInstance = false;
        #endregion

        public string Name { get { return rsNAME; } }

        #region IExtension Members And Static Methods
        public void Shutdown()
        {
            // Only an instance that saw no ArcMap entry in the running object table at startup
            // closes the host form; any other instance leaves it running.
            if (bIfFirstArcMapInstance) {
                const uint WM_USER = 1024;
                // WM_USER is the Windows base value for private messages, so this message id is
                // 1024 + 1037 = 2061.
                const uint WM_SHUTDOWNHOSTFORM = WM_USER + 1037;

                int hostFormHandle = 0;
                // If the stored value is missing or not an integer, TryParse leaves hostFormHandle
                // at 0, and the message is posted to a zero handle.
                int.TryParse(Utilities.GetWinHandle("SysValue2"), out hostFormHandle);
                hArcLCMHostFormHandle = new IntPtr(hostFormHandle);
                WindowsAPIWrapper.PostMessage(hArcLCMHostFormHandle, WM_SHUTDOWNHOSTFORM, 0xE89, 0x4F9);
            }
            // Drops the reference so the application object is not held after shutdown.
            fApplication = null;
        }

        public void Startup(ref object initializationData)
        {
            fApplication = initializationData as IApplication;
            // If the initialization data is not an IApplication, fApplication stays null and the
            // first-instance flag keeps its false default.
            if (fApplication == null) return;
            _ExtState = esriExtensionState.esriESEnabled;
            bIfFirstArcMapInstance = IsFirstArcMapInstance();
        }

        bool IsFirstArcMapInstance()
        {
            IAppROT appROT = new AppROTClass();
            bool bIsFirstInstance = true;
            string appName = null;
            int nOtherARCMAPInstanceCount = 0;

            try {
                // Counts every running-object-table entry named "ArcMap"; for example, entries
                // ArcMap, ArcCatalog, ArcMap give a count of 2, so the result is false.
                for (int nAppIndex = 0; nAppIndex <= appROT.Count - 1; nAppIndex++) {
                    appName = appROT[nAppIndex].Name;
                    if (appName == "ArcMap")
                        nOtherARCMAPInstanceCount++;
                }

                bIsFirstInstance = (nOtherARCMAPInstanceCount == 0);
            } finally {
                appROT = null;
            }

            return bIsFirstInstance;
        }

        public int Get_AppIndex()
        {
            int iAppIndex = -1;
            IAppROT appROT = new AppROTClass();

            for (int nAppIndex = 0; nAppIndex <= appROT.Count - 1; nAppIndex++) {
                // Compares object references, so the result is the index of the entry that is this
                // extension's own application, or -1 if there is none.
                if (appROT[nAppIndex] == fApplication) {
                    iAppIndex = nAppIndex;
                    break;
                }
            }
            return iAppIndex;
        }

        public string Description { get { return rsDESCRIPTION; } }

        public string ProductName { get { return rsCAPTION; } }

        public esriExtensionState State
        {
            get
            {
                return fExtensionState;
            }
            set
            {
                // Setting the current non-zero state again does nothing; while the state is still
                // the zero default, every assignment is processed.
                if (fExtensionState != 0 && value == fExtensionState) return;
                esriExtensionState newState = value;
                if (newState == esriExtensionState.esriESEnabled) {
                    // Once a license check has stored Unavailable, later enable requests throw
                    // without checking the license again.
                    if (fExtensionState == esriExtensionState.esriESUnavailable) {
                        throw new COMException("Not running the appropriate product license.");
                    }
                    // The result is stored before the check below, so an Unavailable result both
                    // persists and raises the exception.
                    esriExtensionState state = StateCheck(true); //pass the requested state and do additional state processing

                    fExtensionState = state;

                    if (fExtensionState == esriExtensionState.esriESUnavailable)
                        throw new COMException("Not running the appropriate product license.");
                } else if (newState == 0 || newState == esriExtensionState.esriESDisabled) {
                    esriExtensionState state = StateCheck(false); //pass the requested state and do additional state processing

                    if (state != fExtensionState) fExtensionState = state;
                }
            }
        }

        public void Set_AppIndex(int Value)
        {
            IAppROT appROT = new AppROTClass();

            try {
                // An index outside the table makes the indexer throw, and that exception is
                // rethrown to the caller.
                fApplication = appROT[Value];
            } catch (Exception e) {
                throw e;
            }
        }

        public void Set_AppWidth(int Value)
        {
            if (Value >= 0) {
                // The window is placed from x = Value to the right edge of the working area; with
                // a 1920 by 1040 working area and Value 400, it moves to left 400, top 0, width
                // 1520, height 1040.
                Rectangle appWindowRect = Screen.GetWorkingArea(new System.Drawing.Point(0, 0));

                try {
                    IWindowPosition appWindow = fApplication as IWindowPosition;
                    appWindow.Move(Value, 0, appWindowRect.Right - Value, appWindowRect.Bottom);
                } catch (Exception e) {
                    throw e;
                }
            } else if (Value == -1) {
                Set_AppIndex(Value);
            }
        }

        public void Set_WHandle(nint Value)
        {
            // Looks up the loaded instance of this extension by its ProgId, so the handle is set
            // on that instance and not necessarily on this object; any failure is reported as
            // ArgumentException.
            ILCMExtension extILCM = fApplication.FindExtensionByName("ArcLCM.Extension.ArcLCMExtensionMgr") as ILCMExtension;

            try {
                extILCM.WHandle = Value;
            } catch (Exception) {
                throw new ArgumentException("Cannot find the Extension.");
            }
        }

        public nint Process
        {
            get { return this._Process; }
            set { this._Process = value; }
        }

        /// <summary>
        /// Write-only; the value is kept in _WinHandle.
        /// </summary>
        public nint WHandle
        {
            set { this._WinHandle = value; }
        }

        public esriExtensionState ExtState
        {
            get { return this.fExtensionState; }
        }
        #endregion

        #region Private Shared Functions

        private esriExtensionState StateCheck(bool requestEnable)
        {
            if (requestEnable) {
                // Reads the product the process was initialized with; Basic, Standard and Advanced
                // enable the extension, and any other product makes it Unavailable.
                IAoInitialize aoi = new AoInitializeClass();
                switch (aoi.InitializedProduct()) {
                    case RequiredProductCode1:
                    case RequiredProductCode2:
                    case RequiredProductCode3:
                        return esriExtensionState.esriESEnabled;
                    default:
                        return esriExtensionState.esriESUnavailable;
                }
            }
            // A request to disable always succeeds without consulting the license.
            return esriExtensionState.esriESDisabled;
        }
        #endregion
    } //end of ArcLCMExtensionMgr class
} //end of namespace ArcLCM.Extension
