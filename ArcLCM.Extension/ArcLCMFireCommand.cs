/*
 * Hosts an ArcMap toolbar command that launches an external LCM client process and then serves
 * that client's requests through window messages. The constructor scans the running-application
 * table, captures the first ArcMap application in fApplication, and marks the command unusable
 * when a second ArcMap is running. OnCreate resolves this application's table index, and OnClick
 * passes that index to the client it starts. The client then posts message 7712 with an integer
 * code, or sends WM_COPYDATA with a comma-separated parameter string, and WndProc decodes and
 * dispatches each request. Handlers copy rasters into an LCM_FGDB.gdb geodatabase beside the
 * source, add layers with a chosen renderer, and convert rasters to RST. Replies go to
 * hLCMClientWinHandle, so a wpSET_WHANDLE message must arrive before any reply can reach the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Drawing;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geoprocessing;

namespace ArcLCM.Extension
{
    /// <summary>
    /// COM-visible ArcMap command that is also a Windows Forms form, so its window handle can
    /// receive messages from the client process. ClassInterfaceType.None exposes only ICommand to
    /// COM, and the fixed Guid and ProgId identify the registered command.
    /// </summary>
    [Guid("0985D9DF-91C2-4f57-9BC0-9BB603DCE9BE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcLCM.Extension.ArcLCMFireCommand")]
    public class ArcLCMFireCommand : System.Windows.Forms.Form, ESRI.ArcGIS.SystemUI.ICommand
    {
        #region Properties

        #region Declaration of Constants

        //WM_MESSAGE's from LCM client:
        private const Int32 wpMESSAGE_DIALOG = 5575;
        /// <summary>
        /// These codes travel in wParam. wpADD_FEATURE, wpADD_RASTER, wpGET_PIXEL_TYPE_NAME and the
        /// wpSET_* codes arrive with message 7712 and an integer lParam. The others arrive with
        /// WM_COPYDATA and a parameter string.
        /// </summary>
        private const Int32 wpCREATE_RASTER_LAYER_FROM_FILE = 5576;
        private const Int32 wpADD_FEATURE = 5577;
        private const Int32 wpADD_RASTER = 5578;
        private const Int32 wpDISPLAY_MAP = 5579;
        private const Int32 wpOPEN_RASTER_WORKSPACE = 5580;
        private const Int32 wpGET_PIXEL_TYPE_NAME = 5581;
        private const Int32 wpCOPY_TO_RST = 5582;
        private const Int32 wpSET_APPINDEX = 5583;
        private const Int32 wpSET_APPWIDTH = 5584;
        private const Int32 wpSET_WHANDLE = 5585;
        private const Int32 wpSEND_STR_VALUE = 5586;

        /// <summary>
        /// Separates the parameter count and each parameter in WM_COPYDATA strings. A literal comma
        /// inside a parameter travels as %2C and a percent sign as %25.
        /// </summary>
        private const String PARAM_SEPERATOR = ",";
        /// <summary>
        /// In this file WM_USER serves only as the 1024-byte stream buffer size that outhWndToFile
        /// passes to File.Create.
        /// </summary>
        public const int WM_USER = 1024;
        /// <summary>
        /// Posted to the client by the Checked getter with lParam 1 when ArcMap is minimized and
        /// lParam 2 when it is in normal state.
        /// </summary>
        public const int WM_ARCWIN_STATE_CHANGED = 2060;
        #endregion

        #region Declaration of variables

        /// <summary>
        /// Toolbar icon loaded from the embedded LCMicon01.png resource, kept for the lifetime of
        /// the command.
        /// </summary>
        Bitmap m_bitmap;
        /// <summary>
        /// GDI bitmap handle created from m_bitmap and returned by the Bitmap property. It is a
        /// separate GDI object, which the finalizer frees with DeleteObject.
        /// </summary>
        IntPtr m_hBitmap;

        /// <summary>
        /// True when the constructor found more than one ArcMap in the running-application table.
        /// It makes OnCreate return at once, makes OnClick refuse to launch, and makes Enabled
        /// return false.
        /// </summary>
        bool m_bMultiArcMapCopies;

        /// <summary>
        /// Last integer, double and string values received through wpSEND_STR_VALUE with type codes
        /// 0, 1 and 2. A failed parse stores 0, because TryParse zeroes its out argument.
        /// </summary>
        int m_CurIntParam;
        double m_CurDoubleParam;
        string m_CurStringParam;
        /// <summary>
        /// Path of the last .clr colour file. It is set when a type-2 string value ends in .clr, or
        /// when DisplayMap receives an existing palette file.
        /// </summary>
        private string clrMapFileName;

        /// <summary>
        /// Caption text seeded by OnCreate. OnCreate and OnClick append any exception text to it in
        /// brackets.
        /// </summary>
        private String fCaption;
        /// <summary>
        /// Position of this ArcMap in the running-application table, passed to the client as the
        /// -app argument. It stays -1 when the application is not found.
        /// </summary>
        private Int32 fAppIndex;
        /// <summary>
        /// Folder prefix for the client executable and the help file. After OnCreate it is the
        /// current directory with a trailing backslash; OnClick replaces it with
        /// Utilities.GetLCMRegisterdPath().
        /// </summary>
        private String fExecutablePath;
        /// <summary>
        /// Extension object found by name in OnCreate. Its Process property holds the handle of the
        /// launched client, and its ExtState feeds Enabled.
        /// </summary>
        private ILCMExtension fLCMExtension;
        /// <summary>
        /// Whether the client is believed to be running. OnClick and Checked set it; Checked clears
        /// it once the process has exited, and Set_AppIndex(-1) also clears it.
        /// </summary>
        private Boolean fChecked;
        private String RandomSuffix = null;
        /// <summary>
        /// Written by CopyRasterDatasetToFGdb and read afterwards by CreateRasterLayerFromFile to
        /// rebuild the same output dataset name, so for one file both must run in that order.
        /// Example: existing datasets landuse and landuse_copy3 give a count of 2 and, after the
        /// final increment, an ID of 4.
        /// </summary>
        private int nDuplicateCount = 0; 
        private int iMaxDuplicateID = -1; 
        /// <summary>
        /// Set once DisplayMap has applied a .clr palette. After that, a categorical display
        /// without a palette falls back to the renderer built from Qual.smp.
        /// </summary>
        private bool bColorMapHasBeenUsed = false;
        /// <summary>
        /// Set when the user answers Yes to All in AddRaster's read-only prompt. From then on,
        /// read-only rasters are accepted without asking.
        /// </summary>
        private bool bAutoClearReadOnly = false;
        /// <summary>
        /// Lower-cased directories whose read-only flags AddRaster has already cleared, so the
        /// prompt is not shown again for them.
        /// </summary>
        private List<String> ReadOnlyRemovedDirList = new List<String>(); 
        /// <summary>
        /// Name of the attribute field chosen as class names. SelectClassNameField reports success
        /// when this is non-null after the picker dialog closes.
        /// </summary>
        public String SelClassNameField = null;
        /// <summary>
        /// ArcMap application object. GetAppRotIndex(String) assigns it during construction, and
        /// every handler that touches the map, the catalog or the main window uses it.
        /// </summary>
        private IApplication fApplication = null;
        /// <summary>
        /// Client window that receives the reply messages (ids 1122, 7788, 8899 and
        /// WM_ARCWIN_STATE_CHANGED). It is zero until a wpSET_WHANDLE message sets it.
        /// </summary>
        public IntPtr hLCMClientWinHandle = IntPtr.Zero;
        /// <summary>
        /// Source and target names of the most recent wpCOPY_TO_RST request. Together with
        /// LastToRSTCopyStartingTime they let WndProc drop the same request when it repeats within
        /// 200 ms.
        /// </summary>
        private String sLastToRSTCopyFromFileName = null;
        private String sLastToRSTCopyToFileName = null;
        /// <summary>
        /// Stamped by CopyToRST on its finishing paths. The 200 ms repeat window in WndProc is
        /// measured from this moment.
        /// </summary>
        private DateTime LastToRSTCopyStartingTime = DateTime.Now;

        /// <summary>
        /// One line of a .clr colour file as read by ReadRGBColorsFromColormap: a pixel value
        /// followed by its 0-255 red, green and blue components.
        /// </summary>
        public struct COLORLIST
        {
            public int ValID;
            public int Red;
            public int Green;
            public int Blue;
        }

        #endregion

        #region Declaration of Utility Functions

        /// <summary>
        /// Frees the GDI object behind m_hBitmap. GetHbitmap allocates a new handle, and the
        /// garbage collector does not release it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern Boolean DeleteObject(IntPtr hObject);

        #endregion

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Loads the icon and counts the running ArcMap sessions. GetAppRotIndex("ArcMap") also
        /// stores the first ArcMap application in fApplication as a side effect, and OnCreate
        /// depends on that.
        /// </summary>
        public ArcLCMFireCommand()
        {
            m_bitmap = new Bitmap(GetType().Assembly.GetManifestResourceStream(GetType(), "LCMicon01.png"));
            // Pixel (1,1) supplies the background colour, and every pixel of that colour becomes
            // transparent.
            m_bitmap.MakeTransparent(m_bitmap.GetPixel(1, 1));
            m_hBitmap = m_bitmap.GetHbitmap();
            
            // -9 is the value GetAppRotIndex returns when it meets a second ArcMap entry.
            m_bMultiArcMapCopies = (GetAppRotIndex("ArcMap") == -9);

            if (!m_bMultiArcMapCopies)
            {
                // Only a single-instance session publishes this form's window handle, through
                // Utilities.SaveWinHandle under the key SysValue1.
                Utilities.SaveWinHandle(Handle, "SysValue1");
            }
            
        }

        /// <summary>
        /// Frees the GDI bitmap handle when the command is finalized. A zero handle means no bitmap
        /// was created.
        /// </summary>
        ~ArcLCMFireCommand()
        {
            if (m_hBitmap.ToInt32() != 0)
            {
                DeleteObject(m_hBitmap);
            }
        }
        #endregion

        #region COM Registration Function(s)

        /// <summary>
        /// Runs during COM registration and adds the class to the ArcMap commands component
        /// category, which lets ArcMap offer the command on its toolbars.
        /// </summary>
        [ComRegisterFunction()]
        static void Reg(string regKey)
        {
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Reverses Reg by removing the class from the ArcMap commands category when the assembly
        /// is unregistered.
        /// </summary>
        [ComUnregisterFunction()]
        static void Unreg(string regKey)
        {
            MxCommands.Unregister(regKey);
        }

        #endregion        

        #region Overriden Class Methods

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public void OnCreate(object Hook)
        {
            // Does nothing when several ArcMaps are running. Otherwise it queries the hook for
            // IApplication, looks up the table index of the fApplication captured in the
            // constructor, records the current directory and finds the extension. Any exception is
            // appended to fCaption rather than thrown.
            try
            {
                //Get the application hook
                IntPtr iUnknown;
                IntPtr iApplication;
                Guid aGUID;
                Int32 res;

                if (m_bMultiArcMapCopies)return;

                fCaption = rsCAPTION;

                //First convert the hook to a IUnknown pointer
                iUnknown = Marshal.GetIUnknownForObject(Hook);

                //Now QI for the IApplication COM interface.
                aGUID = typeof(IApplication).GUID;

                res = Marshal.QueryInterface(iUnknown, ref aGUID, out iApplication);

                // Set to -1 first, so the index stays -1 if the lookup throws.
                fAppIndex = -1;
                fAppIndex = GetAppRotIndex(fApplication);

                // The trailing backslash lets HelpFile append rsHELPFILE directly.
                fExecutablePath = Environment.CurrentDirectory + @"\";

                // The as-cast leaves fLCMExtension null when the found extension does not
                // implement ILCMExtension. Enabled checks for that null.
                fLCMExtension = fApplication.FindExtensionByName(rsLCMEXTENSION) as ILCMExtension;
            }
            catch (System.Exception ex)
            {
                fCaption = fCaption + "[" + ex.ToString() + "]";
            }
        }

        /// <summary>
        /// ICommand.Bitmap: the GDI handle as an int, which ArcMap uses to draw the button.
        /// </summary>
        public int Bitmap
        {
            get
            {
                return m_hBitmap.ToInt32();
            }
        }

        public string Caption
        {
            get
            {
                return rsCAPTION;
            }
        }
        
        /// <summary>
        /// Category under which the command is grouped when ArcMap lists available commands.
        /// </summary>
        public string Category
        {
            get
            {
                return rsCATEGORY;
            }
        }
        
        /// <summary>
        /// Polls the launched client each time the host reads Checked. While the process exit code
        /// is STILL_ACTIVE, it reports true and posts ArcMap's window state to the client. Once the
        /// process has exited, it clears the stored handle and reports false. If GetExitCodeProcess
        /// fails, the previous fChecked is returned unchanged.
        /// </summary>
        public Boolean Checked
        {
            get
            {
                UInt32 exitCode;

                if (fLCMExtension.Process.Equals(null))
                {
                    return false;
                }

                if (WindowsAPIWrapper.GetExitCodeProcess(fLCMExtension.Process, out exitCode))
                {
                    if (exitCode == WindowsAPIWrapper.STILL_ACTIVE)
                    {
                        fChecked = true;
                        IWindowPosition appWindow = fApplication as IWindowPosition;
                        // Only the minimized (lParam 1) and normal (lParam 2) states are
                        // forwarded; maximized and floating post nothing. wParam 0x2516 is passed
                        // as it stands.
                        switch (appWindow.State)
                        {
                            case esriWindowState.esriWSMinimize:
                                WindowsAPIWrapper.PostMessage(hLCMClientWinHandle, WM_ARCWIN_STATE_CHANGED, 0x2516, 1);
                                break;
                            case esriWindowState.esriWSMaximize:
                                break;
                            case esriWindowState.esriWSFloating:
                                break;
                            case esriWindowState.esriWSNormal:
                                WindowsAPIWrapper.PostMessage(hLCMClientWinHandle, WM_ARCWIN_STATE_CHANGED, 0x2516, 2);
                                break;
                        }
                    }
                    else
                    {
                        // Clearing the handle and the flag lets OnClick start a new client on the
                        // next click.
                        fLCMExtension.Process = IntPtr.Zero;
                        fChecked = false;
                    }
                }         
                     
                return fChecked;
            }
        }
        /// <summary>
        /// Returns false when the extension is disabled or when more than one ArcMap is running. A
        /// missing extension does not by itself disable the command.
        /// </summary>
        public Boolean Enabled
        {
            get
            {                
                if (fLCMExtension != null)
                {
                    if (fLCMExtension.ExtState == esriExtensionState.esriESDisabled)
                        return false;
                    else
                        return (!m_bMultiArcMapCopies);
                } 
                else 
                    return (!m_bMultiArcMapCopies);
            }
        }
        public Int32 HelpContextID
        {
            get
            {
                return cHELPID;
            }
        }

        public string HelpFile
        {
            get
            {
               // Built from fExecutablePath, so the help file is looked for in the directory
               // OnCreate recorded until OnClick switches the prefix to the registered path.
               return fExecutablePath + rsHELPFILE;
            }
        }

        public string Message
        {
            get
            {
                return rsMESSAGE;
            }
        }
        public string Name
        {
            get
            {
                return rsNAME;
            }
        }

        public string Tooltip
        {
            get
            {
                return rsTOOLTIP;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the given program with its arguments and returns the OS process handle, which
        /// Checked later uses to read the exit code. Any start failure, such as a missing
        /// executable, is rethrown as an ArgumentException carrying rsCANTRUN.
        /// </summary>
        private IntPtr StartProcess(String ProgramName, String Arguments)
        {
            try
            {
                System.Diagnostics.Process myP = new System.Diagnostics.Process();
                myP.StartInfo.FileName = ProgramName;
                myP.StartInfo.Arguments = Arguments;
                myP.Start();
                return myP.Handle;
            }
            catch (System.Exception) { throw new ArgumentException(rsCANTRUN); }
        }

        /// <summary>
        /// Launches the client at most once while it runs. It refuses when several ArcMaps are open
        /// and returns quietly when fChecked says the client is up. Otherwise it starts rsLCMSHELL
        /// from the registered path with "-app &lt;index&gt;", for example "-app 0" for the first
        /// table entry. Failures are appended to fCaption.
        /// </summary>
        public void OnClick()
        {
            if (m_bMultiArcMapCopies)
            {
                System.Windows.Forms.MessageBox.Show("Only one instance of Land Change Modeler will be allowed to run at one time.");
                return;
            }

            // Stops a second client from starting while Checked still reports the first one as
            // running.
            if (fChecked) return;

            try
            {
                fExecutablePath = Utilities.GetLCMRegisterdPath();

                fLCMExtension.Process = StartProcess(fExecutablePath + rsLCMSHELL, "-app " + fAppIndex.ToString());
                fChecked = true;
            }
            catch (System.Exception ex)
            {
                fCaption = fCaption + "[" + ex.ToString() + "]";
            }
        }

        #endregion

        #region Process Window Message

        #region Notify event raised on an add-feature request from the host.
        /// <summary>
        /// Signature of the DeviceNotify event; subscribers receive the raw window message.
        /// </summary>
        public delegate void DeviceNotifyDelegate(System.Windows.Forms.Message msg);
        /// <summary>
        /// Static, so handlers attached through any instance hear every wpADD_FEATURE message.
        /// WndProc raises it before calling AddFeature.
        /// </summary>
        public static event DeviceNotifyDelegate DeviceNotify;
        #endregion

        /// <summary>
        /// Writes this form's window handle as decimal text into ~hWnd.txt in the registered path,
        /// deleting any older copy first. GetBytes does not prepend a byte-order mark, so the file
        /// contains only the digits.
        /// </summary>
        private void outhWndToFile()
        {
            try
            {
                String tempFileName = Utilities.GetLCMRegisterdPath() + "~hWnd.txt";

                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }

                using (System.IO.FileStream fs = System.IO.File.Create(tempFileName, ArcLCMFireCommand.WM_USER))
                {
                    // Add some text to file
                    Byte[] temp = new System.Text.UTF8Encoding(true).GetBytes(Handle.ToString());
                    fs.Write(temp, 0, temp.Length);
                    fs.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Decodes the client's parameter string. The first field is the parameter count, and each
        /// following field ends with a comma, including the last one. Example: "2,a%2Cb,c," gives
        /// count 2, then "a%2Cb" decoded to "a,b", then "c". A non-numeric count returns an empty
        /// list.
        /// </summary>
        private List<string> ParseParamStr(String sParamStr)
        {
            List<String> sParamList = new List<string>();
            int nParamCounts = 0;
            int startIndex = 0;
            int endIndex = 0;
            // The count field must itself be followed by a comma; without one, IndexOf returns -1
            // and Substring throws.
            endIndex = sParamStr.IndexOf(ArcLCMFireCommand.PARAM_SEPERATOR, startIndex);
            String sParamNum = sParamStr.Substring(startIndex, endIndex - startIndex);
            if (Int32.TryParse(sParamNum, out nParamCounts))
            {
                for (int i = 1; i <= nParamCounts; i++)
                {
                    startIndex = endIndex + 1;
                    endIndex = sParamStr.IndexOf(ArcLCMFireCommand.PARAM_SEPERATOR, startIndex);
                    String sCurPara = sParamStr.Substring(startIndex, endIndex - startIndex);
                    // %2C is replaced before %25, so an escaped percent cannot form a new comma
                    // escape. For example, "%252C" decodes to the literal text "%2C", not to a
                    // comma.
                    sParamList.Add(sCurPara.Replace("%2C", ArcLCMFireCommand.PARAM_SEPERATOR).Replace("%25", "%"));                    
                }
            }

            return sParamList;
        }
        /// <summary>
        /// Dispatches client requests. Message 7712 carries a command code in wParam and an integer
        /// argument in lParam. WM_COPYDATA carries a code in wParam and a COPYDATASTRUCT whose
        /// lpData is a ParseParamStr string. Every message, handled or not, then goes on to the
        /// base form procedure.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {                        
            if (m.Msg == 7712)
            {
                if (m.WParam.ToInt32() == wpADD_FEATURE)
                {
                    if (DeviceNotify != null) DeviceNotify(m);
                    AddFeature(true);
                }
                else if (m.WParam.ToInt32() == wpADD_RASTER)
                {
                    AddRaster(true);
                }
                else if (m.WParam.ToInt32() == wpGET_PIXEL_TYPE_NAME)
                {
                    // lParam is reinterpreted as an rstPixelType enum value.
                    GetPixelTypeName((rstPixelType)(Int32)m.LParam);
                }
                else if (m.WParam.ToInt32() == wpSET_APPINDEX)
                {
                    Set_AppIndex(m.LParam.ToInt32());
                }
                else if (m.WParam.ToInt32() == wpSET_APPWIDTH)
                {
                    Set_AppWidth(m.LParam.ToInt32());
                }
                else if (m.WParam.ToInt32() == wpSET_WHANDLE)
                {
                    Set_WHandle(m.LParam);
                }
            }
            else if (m.Msg == WindowsAPIWrapper.WM_COPYDATA)
            {
                if (m.WParam.ToInt32() == wpMESSAGE_DIALOG)
                {
                    // Marshals the COPYDATASTRUCT out of lParam. The branches below index into the
                    // parsed list, so each request must carry at least as many parameters as its
                    // branch reads, four here.
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String Title = sParamList[0];
                    String Text = sParamList[1];
                    String OKText = sParamList[2];
                    String CancelText = sParamList[3];

                    MessageDialog(Title, Text, OKText, CancelText);
                }
                else if (m.WParam.ToInt32() == wpCREATE_RASTER_LAYER_FROM_FILE)
                {
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String FileName = sParamList[0];

                    // Copies the raster into the file geodatabase and builds a layer. This branch
                    // does not add the returned layer to the map.
                    CreateRasterLayerFromFile(FileName, false);
                }
                else if (m.WParam.ToInt32() == wpDISPLAY_MAP)
                {
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String FileName = sParamList[0];
                    int DisplayType = 0;
                    // A non-numeric display type parses to 0, which DisplayMap treats as the
                    // categorical display.
                    int.TryParse(sParamList[1], out DisplayType);
                    String PaletteFileToUse = sParamList[2];
                    // Only the exact string "1" forces a sole copy; any other value allows
                    // name_CopyN duplicates.
                    bool bForceSoleLayerCopy = (sParamList[3]=="1");

                    DisplayMap(FileName, DisplayType, PaletteFileToUse, bForceSoleLayerCopy);
                }
                else if (m.WParam.ToInt32() == wpOPEN_RASTER_WORKSPACE)
                {
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String FilePath = sParamList[0];
                    // The returned workspace is not kept. On failure, OpenRasterWorkspace shows
                    // its own message.
                    OpenRasterWorkspace(FilePath);
                }
                else if (m.WParam.ToInt32() == wpCOPY_TO_RST)
                {
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String FromFileName = sParamList[0];
                    String ToFileName = sParamList[1];

                    // Drops an identical request that arrives within 200 ms of the last CopyToRST
                    // finish. Example: the same from/to pair resent 150 ms after a copy finished
                    // is ignored, while a different target or a 250 ms gap runs the copy again.
                    if (!FromFileName.Equals(sLastToRSTCopyFromFileName) ||
                        !ToFileName.Equals(sLastToRSTCopyToFileName) ||
                        (DateTime.Now - LastToRSTCopyStartingTime).TotalMilliseconds >= 200.0
                        )
                    {
                        sLastToRSTCopyFromFileName = FromFileName;
                        sLastToRSTCopyToFileName = ToFileName;
                        CopyToRST(FromFileName, ToFileName);
                    }
                }
                else if (m.WParam.ToInt32() == wpSEND_STR_VALUE)
                {
                    WindowsAPIWrapper.COPYDATASTRUCT MyCDS = (WindowsAPIWrapper.COPYDATASTRUCT)m.GetLParam(typeof(WindowsAPIWrapper.COPYDATASTRUCT));
                    List<String> sParamList = ParseParamStr(MyCDS.lpData);

                    String ParamType = sParamList[0];
                    String ParamValue = sParamList[1];

                    // Type codes: 0 integer, 1 double, 2 string, 3 clear read-only attributes
                    // under the value's folder, 9 add a catalog folder connection for it. Other
                    // codes are ignored.
                    if (ParamType == "0")//nTYPE_INT
                    {
                        Int32.TryParse(ParamValue, out m_CurIntParam);
                    }
                    else if (ParamType == "1")//nTYPE_DOUBLE
                    {
                        Double.TryParse(ParamValue, out m_CurDoubleParam);
                    }
                    else if (ParamType == "2")//nTYPE_STRING 
                    {
                        m_CurStringParam = ParamValue;
                        // Path.GetExtension keeps the dot and the original case, so only a
                        // lower-case .clr suffix is remembered as the palette file.
                        if (System.IO.Path.GetExtension(m_CurStringParam) == ".clr")
                            clrMapFileName = m_CurStringParam;
                    }
                    else if (ParamType == "3")// Message for Set Auto-Clear ReadOnly attribute
                    {
                        // Takes the parent directory of the sent path, so a file path clears,
                        // recursively, the folder that contains it.
                        String FilePath = System.IO.Path.GetDirectoryName(ParamValue);
                        ClearReadOnlyForFilesInDirectory(FilePath);
                    }
                    else if (ParamType == "9")// Message for Set Auto-Connect to Folder
                    {
                        String FilePath = System.IO.Path.GetDirectoryName(ParamValue);
                        ConnectToFolder(FilePath);
                    }
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Shows the ArcGIS message dialog modally over the ArcMap main window and returns the
        /// user's choice. Callers in this class pass null as CancelText for an OK-only error.
        /// </summary>
        private bool MessageDialog(String Title, String Text, String OKText, String CancelText)
        {
            IMessageDialog MD = new MessageDialogClass();
            int hWnd = fApplication.hWnd;
            bool bRepValue = MD.DoModal(Title, Text, OKText, CancelText, hWnd);
            return bRepValue;
        }

        /// <summary>
        /// Copies FileName into LCM_FGDB.gdb through CopyRasterDatasetToFGdb, then reopens that
        /// geodatabase and wraps the copied dataset in a new raster layer made by the application's
        /// object factory. It must follow the copy, because the dataset name is rebuilt from the
        /// nDuplicateCount and iMaxDuplicateID the copy leaves. Any exception releases the
        /// workspace and yields null.
        /// </summary>
        private IRasterLayer CreateRasterLayerFromFile(String FileName, bool bForceSoleLayerCopy)
        {
            IWorkspace workspace = null;
            try
            {
                if (CopyRasterDatasetToFGdb(FileName, bForceSoleLayerCopy))
                {                    
                    IObjectFactory pOF = fApplication as IObjectFactory;
                    IRasterLayer pRasLyrHolder = pOF.Create("esriCarto.RasterLayer") as IRasterLayer;                    
                    String SpecifiedDSName = null;
                    String RasName = System.IO.Path.GetFileName(FileName);                    
                    int i1 = RasName.Length;
                    // Strips the last four characters, which assumes a three-letter extension.
                    // "2001 map.rst" becomes "2001 map", then "c2001 map" because a leading digit
                    // gets a c prefix, then "c2001_map". CopyRasterDatasetToFGdb applies the same
                    // steps, so the names match.
                    RasName = RasName.Substring(0, i1 - 4);
                    int numVal;
                    if (Int32.TryParse(RasName.Substring(0, 1), out numVal))
                        RasName = 'c' + RasName;
                    RasName = RasName.Replace(" ", "_");
                    workspace = OpenFileGdbWorkspace(System.IO.Path.GetDirectoryName(FileName));
                    
                    IEnumDataset enumDataset = workspace.get_Datasets(esriDatasetType.esriDTRasterDataset);
                    IDataset dataset = enumDataset.Next();                    

                    // Follows the naming in CopyRasterDatasetToFGdb. A forced sole copy, or no
                    // earlier duplicates, gives the plain name; otherwise the name is name_CopyN
                    // with N = iMaxDuplicateID.
                    if (bForceSoleLayerCopy)
                        SpecifiedDSName = RasName.ToLower();
                    else
                        if (nDuplicateCount == 0)
                            SpecifiedDSName = RasName.ToLower(); 
                        else 
                            SpecifiedDSName = RasName.ToLower() + "_Copy" + iMaxDuplicateID.ToString(); 

                    // Case-insensitive linear search. When nothing matches, dataset is null at the
                    // end of the loop.
                    while (dataset != null)
                    {
                        if (dataset.Name.ToLower().Equals(SpecifiedDSName.ToLower()))
                            break;
                        dataset = enumDataset.Next();
                    }
                    pRasLyrHolder.CreateFromDataset(dataset as IRasterDataset);
                    // Releases the geodatabase workspace's COM reference and forces a collection,
                    // so other unreferenced wrappers are freed at once.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workspace);
                    workspace = null;
                    System.GC.Collect();
                    return pRasLyrHolder;
                }
                return null;
            }
            catch (Exception)
            {
                if (workspace != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workspace);
                workspace = null;
                System.GC.Collect();
                return null;
            }        
        }

        private String AddFeature(bool MuliSelect)
        {
            return null;
        }

        /// <summary>
        /// Tests the ReadOnly bit of a file's attributes. File.GetAttributes throws when the path
        /// does not exist.
        /// </summary>
        private bool IsReadOnly(string path)
        {
            System.IO.FileAttributes fa = System.IO.File.GetAttributes(path);
            return (fa & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Clears the given bits and keeps the rest. For example, ReadOnly|Archive (0x21) minus
        /// ReadOnly (0x1) gives Archive (0x20).
        /// </summary>
        private static System.IO.FileAttributes RemoveAttribute(System.IO.FileAttributes attributes, System.IO.FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// Works depth-first: it clears the read-only bit on the directory itself, then on each
        /// file in it, then on every subdirectory by recursion. A null path does nothing; a missing
        /// directory makes the DirectoryInfo calls throw.
        /// </summary>
        private void ClearReadOnlyForFilesInDirectory(String DirPath)
        {
            if (DirPath!=null)
            {
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(DirPath);

                // Add support for hidden folders
                dir.Attributes = RemoveAttribute(dir.Attributes, System.IO.FileAttributes.ReadOnly);

                foreach (System.IO.FileInfo file in dir.GetFiles())
                {
                    file.Attributes = RemoveAttribute(file.Attributes, System.IO.FileAttributes.ReadOnly);
                }
                foreach (System.IO.DirectoryInfo dirChild in dir.GetDirectories())
                {
                    ClearReadOnlyForFilesInDirectory(dirChild.FullName);
                }
            }
        }

        /// <summary>
        /// Case-insensitive membership test against ReadOnlyRemovedDirList, which stores
        /// lower-cased paths.
        /// </summary>
        private bool IfThisDirHasRemovedReadOnly(String thisDir) 
        {
            return !(ReadOnlyRemovedDirList.IndexOf(thisDir.ToLower())==-1);
        }

        /// <summary>
        /// Treats a directory as a file geodatabase when its name ends in .gdb, in any case, and it
        /// contains a file called gdb. Example: C:\data\proj.gdb with C:\data\proj.gdb\gdb present.
        /// Names shorter than four characters fail the first test.
        /// </summary>
        private
        bool IfThisDirIsFileGeodatabase(String thisDir)
        {
            return (thisDir.Length >= 4 &&
                    thisDir.Substring(thisDir.Length - 4, 4).ToLower().Equals(".gdb") && 
                    System.IO.File.Exists(thisDir + @"\gdb"));
        }

        /// <summary>
        /// Exports a geodatabase raster as an RST file into a working directory, creating the
        /// directory if needed. Example: working directory C:\d\p.gdb_Copy and raster
        /// C:\d\p.gdb\landuse give C:\d\p.gdb_Copy\landuse.rst, since ChangeExtension adds .rst to
        /// an extensionless name. CopyToRST also sends its own reply to the client.
        /// </summary>
        private String ConvertToIdrRasterInRedirectedWorkingDir(String sIdrWorkingDirToCreate, String sInGeoDatabaseRasterFileToConvert) 
        {            
            if (!System.IO.Directory.Exists(sIdrWorkingDirToCreate))
                System.IO.Directory.CreateDirectory(sIdrWorkingDirToCreate);
                     
            String OutputRstFile = System.IO.Path.ChangeExtension(sIdrWorkingDirToCreate + @"\" + System.IO.Path.GetFileName(sInGeoDatabaseRasterFileToConvert),".rst");
            CopyToRST(sInGeoDatabaseRasterFileToConvert, OutputRstFile);
            
            return OutputRstFile;
        }

        /// <summary>
        /// Lets the user pick a raster in the ArcGIS catalog dialog and reports the chosen path to
        /// the client as message 1122. On cancel or refusal it sends an empty string instead. Only
        /// the first selected object is used. A raster inside a file geodatabase is first exported
        /// to RST in a sibling _Copy folder, and that file is reported instead.
        /// </summary>
        private String AddRaster(bool MuliSelect)
        {
            IObjectFactory pOF = fApplication as IObjectFactory;
            IGxDialog GxDialog = pOF.Create("esriCatalogUI.GxDialog") as IGxDialog;

            IEnumGxObject RASObjects;
            String sRasName = null;
            if (GxDialog.DoModalOpen(fApplication.hWnd, out RASObjects))
            {
                RASObjects.Reset();
                IGxObject RASObject = RASObjects.Next();
                sRasName = RASObject.FullName;
                String sRasFilePath = System.IO.Path.GetDirectoryName(sRasName);

                if (IfThisDirIsFileGeodatabase(sRasFilePath))
                {
                    String sRasCopyFilePath = sRasFilePath + "_Copy";
                    String NewRasFile = ConvertToIdrRasterInRedirectedWorkingDir(sRasCopyFilePath, sRasName);
                    sRasName = NewRasFile;                    
                }

                // Prompts only when the file is read-only, Yes to All has not been given, and the
                // file's directory has not already been cleared.
                if (IsReadOnly(sRasName) && !bAutoClearReadOnly && !IfThisDirHasRemovedReadOnly(System.IO.Path.GetDirectoryName(sRasName)))               
                {
                    int userChoice = Frm_ReadOnlyAlert.ShowReadOnlyAlertDialog();

                    // Yes to All also sets the session-wide flag, so later read-only rasters are
                    // accepted without asking.
                    if (userChoice == Frm_ReadOnlyAlert.YesAll)
                        bAutoClearReadOnly = true;

                    if (userChoice == Frm_ReadOnlyAlert.Yes ||
                        userChoice == Frm_ReadOnlyAlert.YesAll)
                    {
                        ClearReadOnlyForFilesInDirectory(System.IO.Path.GetDirectoryName(sRasName));
                        // Stored lower-cased to match the comparison in
                        // IfThisDirHasRemovedReadOnly.
                        ReadOnlyRemovedDirList.Add(System.IO.Path.GetDirectoryName(sRasName).ToLower()); 
                        WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 1122, sRasName);
                        // Releases the catalog object and collects before returning; each path
                        // after a successful dialog does the same.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(RASObject);
                        RASObject = null;
                        System.GC.Collect();
                        return sRasName;
                    }
                    else
                    {
                        WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 1122, "");
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(RASObject);
                        RASObject = null;
                        System.GC.Collect();
                        return null;
                    }
                }
                else
                {
                    WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 1122, sRasName);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(RASObject);
                    RASObject = null;
                    System.GC.Collect();
                    return sRasName;
                }
            }
            else
            {
                // A cancelled dialog still sends an empty reply, so the client learns that nothing
                // was chosen.
                WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 1122, "");
                return null;
            }          
        }

        /// <summary>
        /// Builds a colormap from a space-separated .clr file with one colour per line. Fields 1 to
        /// 3 are 0-255 components scaled to 0..1, and field 0 is ignored. Example: the line "5 255
        /// 128 0" appends red 1.0, green about 0.502 and blue 0.0 at the line's position, not at
        /// index 5.
        /// </summary>
        private IRasterColormap CreateDefColormap(String clrFileName)
        {
            List<Double> Blues = new List<Double>();
            List<Double> Reds = new List<Double>();
            List<Double> Greens = new List<Double>();
            string line;
            string[] arrString;

            using (System.IO.StreamReader file = System.IO.File.OpenText(clrFileName))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // Split on single spaces, so each line must hold at least four fields with no
                    // doubled spaces, or Parse or the index throws.
                    arrString = line.Split(' ');
                    Reds.Add(Int32.Parse(arrString[1]) / 255.0);
                    Greens.Add(Int32.Parse(arrString[2]) / 255.0);
                    Blues.Add(Int32.Parse(arrString[3]) / 255.0);
                }
                file.Close();
            }
            IRasterColormap pRasterColormap = new RasterColormapClass();
            pRasterColormap.BlueValues = Blues.ToArray();
            pRasterColormap.RedValues = Reds.ToArray();
            pRasterColormap.GreenValues = Greens.ToArray();
            return pRasterColormap;
        }

        /// <summary>
        /// Same 0..1 scaling as CreateDefColormap, but taken from a colour list, so list entry i
        /// becomes colormap entry i.
        /// </summary>
        private IRasterColormap CreateColormapUsingIdrColorList(List<IRgbColor> IdrColorList) 
        {
            List<Double> Blues = new List<Double>();
            List<Double> Reds = new List<Double>();
            List<Double> Greens = new List<Double>();
            for (int i = 0; i < IdrColorList.Count; i++)
            {
                Reds.Add(IdrColorList[i].Red / 255.0);
                Blues.Add(IdrColorList[i].Blue / 255.0);
                Greens.Add(IdrColorList[i].Green / 255.0);
            }
            IRasterColormap pRasterColormap = new RasterColormapClass();
            pRasterColormap.BlueValues = Blues.ToArray();
            pRasterColormap.RedValues = Reds.ToArray();
            pRasterColormap.GreenValues = Greens.ToArray();
            return pRasterColormap;
        }

        /// <summary>
        /// Reads the same .clr layout as CreateDefColormap but keeps field 0 as ValID, so colours
        /// can later be matched to category codes.
        /// </summary>
        private List<COLORLIST> ReadRGBColorsFromColormap(String clrFileName) 
        {
            List<COLORLIST> thisColormap = new List<COLORLIST>();
            string line;
            string[] arrString;
            COLORLIST thisColor;

            using (System.IO.StreamReader file = System.IO.File.OpenText(clrFileName))
            {
                while ((line = file.ReadLine()) != null)
                {
                    arrString = line.Split(' ');
                    thisColor = new COLORLIST();
                    thisColor.ValID = Int32.Parse(arrString[0]);
                    thisColor.Red = Int32.Parse(arrString[1]);
                    thisColor.Green = Int32.Parse(arrString[2]);
                    thisColor.Blue = Int32.Parse(arrString[3]);
                    thisColormap.Add(thisColor);
                }
                file.Close();
            }

            return thisColormap;
        }

        /// <summary>
        /// Copies the colormap of band 0 of colormapDataset onto rasterDataset, or deletes
        /// rasterDataset's colormap when colormapDataset is null. A source band without a colormap
        /// leaves the target unchanged.
        /// </summary>
        private void AddRemoveColormap(IRasterDataset rasterDataset, 
            IRasterDataset colormapDataset)
        {
            IRasterDatasetEdit3 dataEdit = (IRasterDatasetEdit3)rasterDataset;
            if (colormapDataset != null)
            {
                IRasterBandCollection pColormapBands = (IRasterBandCollection)colormapDataset;
                IRasterBand pColormapBand = pColormapBands.Item(0);
                IRasterColormap pRasterColormap = pColormapBand.Colormap;
                if (pRasterColormap != null)
                {
                    dataEdit.AlterColormap(pRasterColormap);
                }
            }
            else
            {
                dataEdit.DeleteColormap();
            }
        }

        /// <summary>
        /// Assigns thisColormap to a default raster built from band 0 of the layer's raster.
        /// </summary>
        private void AlterColormap(IRasterLayer lThisRasterLayer, IRasterColormap thisColormap)
        {                
            IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
            IRasterBand band = rasterBandCollection.Item(0);

            IRasterDataset rasterDataset = (IRasterDataset)band;
            IRaster2 raster = (IRaster2)rasterDataset.CreateDefaultRaster();
            raster.Colormap = thisColormap;
        }

        /// <summary>
        /// Builds a unique-value renderer with one class per attribute-table row. Each value comes
        /// from column 1 converted to a byte, each label from column 7, and every class gets the
        /// same green (0,128,0) fill. Returns null when there is no attribute table, the random
        /// ramp cannot be created, or any step throws, such as a value above 255 that
        /// Convert.ToByte rejects.
        /// </summary>
        private IRasterRenderer CreateUniqueValueRenderer(IRasterLayer lThisRasterLayer)
        {
            try
            {
                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterDataset rasterDataset = (IRasterDataset)band;
                IRaster2 raster = (IRaster2)rasterDataset.CreateDefaultRaster();
                ITable attTable = raster.AttributeTable;
                if (attTable != null)
                {
                    // RowCount(null) counts all rows and fixes the class count before any class is
                    // added.
                    int numClasses = Convert.ToInt32(attTable.RowCount(null));
                    IRandomColorRamp rColorRamp = new RandomColorRampClass();
                    rColorRamp.Size = numClasses;
                    rColorRamp.Seed = 100;
                    bool ok;
                    rColorRamp.CreateRamp(out ok);
                    if (!ok)
                    {
                        return null;
                    }
                    IRasterUniqueValueRenderer rasterUniqueValueRenderer = new RasterUniqueValueRendererClass();
                    IRasterRenderer rasterRendererNew = (IRasterRenderer)rasterUniqueValueRenderer;
                    rasterRendererNew.Raster = rasterDataset.CreateDefaultRaster();
                    rasterRendererNew.Update();
                    rasterUniqueValueRenderer.HeadingCount = 1;
                    rasterUniqueValueRenderer.set_ClassCount(0, numClasses);
                    rasterUniqueValueRenderer.Field = "Value";
                    for (int iClass = 0; iClass < numClasses; iClass++)
                    {
                        IRow row = attTable.GetRow(iClass);
                        rasterUniqueValueRenderer.AddValue(0, iClass, Convert.ToByte(row.get_Value(1)));
                        rasterUniqueValueRenderer.set_Label(0, iClass, Convert.ToString(row.get_Value(7)));
                        IRgbColor col = new RgbColorClass();
                        col.Red = 0;
                        col.Green = 128;
                        col.Blue = 0;
                        ISimpleFillSymbol simpleFillSymbol = new SimpleFillSymbolClass();
                        simpleFillSymbol.Color = col;
                        rasterUniqueValueRenderer.set_Symbol(0, iClass, (ISymbol)simpleFillSymbol);
                    }
                    return rasterRendererNew;
                }
                return null;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns every line of a text file in order. Exceptions from opening or reading pass on
        /// to the caller.
        /// </summary>
        private List<string> ReadIdrRDCFile(string sInIdrRDCFileName)
        {
            try
            {
                List<string> RDCPropList = new List<string>();
                string line;
                using (System.IO.StreamReader file = System.IO.File.OpenText(sInIdrRDCFileName))
                {
                    line = null;
                    while ((line = file.ReadLine()) != null)
                    {
                        RDCPropList.Add(line);
                    }
                    file.Close();
                }
                return RDCPropList;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Parses fixed-column lines: the first 14 characters are the key and the rest is the
        /// value, so each line must be at least 14 characters long. A key containing "legend cats"
        /// sets Cats. A key starting with "code" adds its characters 4 to 11, trimmed, as a code
        /// and the trimmed value as its name; "code      1 : Forest" adds code 1 and name Forest.
        /// </summary>
        private void GetIdrRDCCatLegends(List<String> inRDCPropList, 
                                         List<String> outCatCodeList,
                                         List<String> outCatNameList,
                                         out int Cats)
        {
            try
            {                
                String sKey = null, sValue = null;
                int sCats = 0;

                // The supplied lists are cleared before filling, so they end up holding only this
                // file's codes and names.
                if (outCatCodeList == null)
                    outCatCodeList = new List<string>();
                else
                    outCatCodeList.Clear();

                if (outCatNameList == null)
                    outCatNameList = new List<string>();
                else
                    outCatNameList.Clear();


                for (int i = 0; i < inRDCPropList.Count; i++)
                {
                    sKey = inRDCPropList[i].Substring(0, 14);
                    sValue = inRDCPropList[i].Substring(14);
                    if (sKey.ToLower().IndexOf("legend cats") != -1)
                        Int32.TryParse(sValue, out sCats);
                    if (sKey.Substring(0, 4).ToLower().Equals("code"))
                    {
                        outCatCodeList.Add(sKey.Substring(4,8).Trim());
                        outCatNameList.Add(sValue.Trim());
                    }
                }
                Cats = sCats;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Scans the same 14-column key/value lines for "min. value" and "max. value" keys. A
        /// missing or unparsable entry gives 0.0, and a later matching line overrides an earlier
        /// one.
        /// </summary>
        private void GetMinMaxValuesFromIdrRDC(List<String> inRDCPropList,
                                         out double MinValue,
                                         out double MaxValue)
        {
            try
            {
                String sKey = null, sValue = null;
                double sMinValue = 0.0, sMaxValue = 0.0;
                for (int i = 0; i < inRDCPropList.Count; i++)
                {
                    sKey = inRDCPropList[i].Substring(0, 14);
                    sValue = inRDCPropList[i].Substring(14);

                    if (sKey.ToLower().IndexOf("min. value") != -1)
                        Double.TryParse(sValue, out sMinValue);
                    if (sKey.ToLower().IndexOf("max. value") != -1)
                        Double.TryParse(sValue, out sMaxValue);
                }
                MinValue = sMinValue;
                MaxValue = sMaxValue;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Builds a unique-value renderer whose classes come from the legend codes and names in
        /// RefRDCFileName and whose colours come from the .clr list. The class count is set from
        /// the attribute-table row count, while the loop adds one class per legend entry. A code
        /// with no matching ValID keeps the fill symbol's default colour. Returns null on a missing
        /// table, a failed ramp or any exception.
        /// </summary>
        private IRasterRenderer CreateCustomUniqueValueRenderer(IRasterLayer lThisRasterLayer, List<COLORLIST> thisColormap, String RefRDCFileName)
        {
            try
            {
                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterDataset rasterDataset = (IRasterDataset)band;
                IRaster2 raster = (IRaster2)rasterDataset.CreateDefaultRaster();
                ITable attTable = raster.AttributeTable;
                if (attTable != null)
                {
                    int numClasses = Convert.ToInt32(attTable.RowCount(null));
                    IRandomColorRamp rColorRamp = new RandomColorRampClass();
                    rColorRamp.Size = numClasses;
                    rColorRamp.Seed = 100;
                    bool ok;
                    rColorRamp.CreateRamp(out ok);
                    if (!ok)
                    {
                        return null;
                    }
                    IRasterUniqueValueRenderer rasterUniqueValueRenderer = new RasterUniqueValueRendererClass();
                    IRasterRenderer rasterRendererNew = (IRasterRenderer)rasterUniqueValueRenderer;                      
                    rasterRendererNew.Raster = rasterDataset.CreateDefaultRaster();                    
                    rasterRendererNew.Update();
                    rasterUniqueValueRenderer.HeadingCount = 1;
                    rasterUniqueValueRenderer.set_ClassCount(0, numClasses);
                    rasterUniqueValueRenderer.Field = "Value";


                    int nLegends = 0;
                    List<String> CatCodes = new List<string>();
                    List<String> CatNames = new List<string>();
                    GetIdrRDCCatLegends(ReadIdrRDCFile(RefRDCFileName), CatCodes, CatNames, out nLegends);


                    for (int i = 0; i < nLegends; i++)
                    {
                        rasterUniqueValueRenderer.AddValue(0, i, CatCodes[i]);
                        rasterUniqueValueRenderer.set_Label(0, i, CatNames[i]);
                        ISimpleFillSymbol simpleFillSymbol = new SimpleFillSymbolClass();

                        for (int j = 0; j < thisColormap.Count; j++)
                        {
                            int curCatCode = 0;
                            // Codes are compared as numbers, so code "01" matches ValID 1, and a
                            // non-numeric code parses to 0.
                            Int32.TryParse(CatCodes[i], out curCatCode);                            
                            if (curCatCode == thisColormap[j].ValID)
                            {
                                IRgbColor col = new RgbColorClass();
                                col.Red = thisColormap[j].Red;
                                col.Green = thisColormap[j].Green;
                                col.Blue = thisColormap[j].Blue;                            
                                simpleFillSymbol.Color = col;
                                break;
                            }
                        }
                        rasterUniqueValueRenderer.set_Symbol(0, i, (ISymbol)simpleFillSymbol);
                    }
                    return rasterRendererNew;
                }
                return null;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the renderer for a categorical raster shown without a .clr file. It removes the
        /// dataset's colormap, reads the value range from the .rdc file, and adds one class for
        /// each integer in that range. Each class is labelled with the legend name where a code
        /// exists and with the number otherwise, and takes the palette colour at the value's own
        /// index. Finally the palette is applied as the raster's colormap.
        /// </summary>
        private IRasterRenderer CreateDefaultUniqueValueRenderer(IRasterLayer lThisRasterLayer, String inIDRSmpPalletteFile, String RefRDCFileName)
        {
            try
            {
                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterDataset rasterDataset = (IRasterDataset)band;
                IRaster2 raster = (IRaster2)rasterDataset.CreateDefaultRaster();
                (raster.RasterDataset as IRasterDatasetEdit3).DeleteColormap();
                ITable attTable = raster.AttributeTable;
                if (attTable != null)
                {
                    double MinLegendValue = 0.0;
                    double MaxLegendValue = 0.0;
                    int nLegends = 0;

                    List<String> CatCodes = new List<string>(), CatNames = new List<string>();
                    List<String> sRefRDCFile = ReadIdrRDCFile(RefRDCFileName);
                    GetMinMaxValuesFromIdrRDC(sRefRDCFile, out MinLegendValue, out MaxLegendValue);
                    // Inclusive range: min 1 and max 5 give 5 classes at indices 0 to 4, that is,
                    // the value minus minRange.
                    int numClasses = Convert.ToInt32(MaxLegendValue - MinLegendValue) +1;
                    GetIdrRDCCatLegends(sRefRDCFile, CatCodes, CatNames, out nLegends);
                    List<IRgbColor> IdrColorList = GetRGBColorsFromIDRPalleteFile(inIDRSmpPalletteFile);


                    IRasterUniqueValueRenderer rasterUniqueValueRenderer = new RasterUniqueValueRendererClass();
                    IRasterRenderer rasterRendererNew = (IRasterRenderer)rasterUniqueValueRenderer;                      
                    rasterRendererNew.Raster = rasterDataset.CreateDefaultRaster();
                    rasterRendererNew.Update();
                    rasterUniqueValueRenderer.HeadingCount = 1;
                    rasterUniqueValueRenderer.set_ClassCount(0, numClasses);
                    rasterUniqueValueRenderer.Field = "Value";
                    int minRange = Convert.ToInt32(MinLegendValue);
                    int maxRange = Convert.ToInt32(MaxLegendValue);
                    for (int i = minRange; i <= maxRange; i++)
                    {
                        int iCatVal = CatCodes.IndexOf(i.ToString());
                        if (iCatVal != -1)
                        {
                            rasterUniqueValueRenderer.AddValue(0, i - minRange, CatCodes[iCatVal]);
                            rasterUniqueValueRenderer.set_Label(0, i - minRange, CatNames[iCatVal]);
                        }
                        else
                        {
                            rasterUniqueValueRenderer.AddValue(0, i - minRange, i.ToString());
                            rasterUniqueValueRenderer.set_Label(0, i - minRange, i.ToString());
                        }
                        ISimpleFillSymbol simpleFillSymbol = new SimpleFillSymbolClass();
                        // The palette is indexed by the value itself, not by i - minRange, so
                        // value 3 takes palette entry 3. A value past the end of the palette
                        // throws, and the method returns null.
                        simpleFillSymbol.Color = IdrColorList[i];
                        rasterUniqueValueRenderer.set_Symbol(0, i - minRange, (ISymbol)simpleFillSymbol);
                    }

                    raster.Colormap = CreateColormapUsingIdrColorList(IdrColorList);
                    return rasterRendererNew;
                }
                return null;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Continuous renderer for band 0: a 255-step algorithmic ramp from fromColor to toColor,
        /// stretched over 2 standard deviations. Returns null if any step throws.
        /// </summary>
        private IRasterRenderer CreateStretchColorRampRenderer(IRasterLayer lThisRasterLayer, IColor fromColor, IColor toColor)
        {
            try
            {
                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterDataset rasterDataset = (IRasterDataset)band;
                IAlgorithmicColorRamp agColorRamp = new AlgorithmicColorRampClass();
                agColorRamp.Size = 255;
                agColorRamp.FromColor = fromColor;
                agColorRamp.ToColor = toColor;
                bool ok;
                agColorRamp.CreateRamp(out ok);

                IRasterStretchColorRampRenderer rasterStretchColorRampRendererNew = new RasterStretchColorRampRendererClass();
                IRasterRenderer rasterRendererNew = (IRasterRenderer)rasterStretchColorRampRendererNew; //get IRasterRenderer interface in order to set some of the properties.
                IRaster pRaster = rasterDataset.CreateDefaultRaster();
                rasterRendererNew.Raster = pRaster;
                rasterRendererNew.Update();
                rasterStretchColorRampRendererNew.BandIndex = 0;  //this is the band number in the  raster we should use for rendering
                rasterStretchColorRampRendererNew.ColorRamp = agColorRamp;

                //We need to use an interface of the renderer to set properties associated with the information
                //used to stretch the rendered image.
                //The interface is found on the renderer, not on display, so we set it with a rasterStretch interface, extracted from the renderer
                IRasterStretch rasterStretch = (IRasterStretch)rasterRendererNew;
                rasterStretch.StretchType = esriRasterStretchTypesEnum.esriRasterStretch_StandardDeviations;
                rasterStretch.StandardDeviationsParam = 2.0;

                return rasterRendererNew;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates an algorithmic ramp of the given size between the two colours and returns it
        /// once built.
        /// </summary>
        private IAlgorithmicColorRamp NewAlgorithmicColorRamp(IColor fromColor, IColor toColor, int size)
        {
            IAlgorithmicColorRamp agColorRamp = new AlgorithmicColorRampClass();
            agColorRamp.Size = size;
            agColorRamp.FromColor = fromColor;
            agColorRamp.ToColor = toColor;
            bool ok;
            agColorRamp.CreateRamp(out ok);
            return agColorRamp;
        }
        /// <summary>
        /// Builds an equal-interval classified renderer for band 0, with class colours sampled
        /// evenly from a palette file. When the band's maximum equals its minimum, classification
        /// and symbols are skipped and the renderer keeps its defaults. Exceptions yield null.
        /// </summary>
        private IRasterRenderer CreateClassifyColorRampRenderer(IRasterLayer lThisRasterLayer, int _classCount, String inIDRSmpPalletteFile)
        {
            try
            {
                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)lThisRasterLayer.Raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterDataset rasterDataset = (IRasterDataset)band;
                IRasterStatistics rasterStats = band.Statistics;                
                // Must calculate stats because CreateDefaultRaster() is screwing up the rendering...
                rasterStats.Recalculate();

                IRasterClassifyColorRampRenderer rasterClassifyColorRampRendererNew =
                   new RasterClassifyColorRampRendererClass();
                IRasterRenderer rasterRendererNew = (IRasterRenderer)rasterClassifyColorRampRendererNew; //get IRasterRenderer interface in order to set some of the properties.

                IRaster pRaster1 = rasterDataset.CreateDefaultRaster();
                rasterRendererNew.Raster = pRaster1;

                if (rasterStats.Maximum > rasterStats.Minimum)
                {
                    IClassify equalInterval = new EqualIntervalClass();
                    int nBreaks = _classCount;
                    (equalInterval as IClassifyMinMax2).ClassifyMinMax(rasterStats.Minimum, rasterStats.Maximum, ref nBreaks);
                    object classBreaks = equalInterval.ClassBreaks;
                    // Only the classifier's ClassID reaches the renderer, set as its
                    // classification method; the class count comes from _classCount.
                    UID classID = equalInterval.ClassID;
                    (rasterClassifyColorRampRendererNew as IRasterClassifyUIProperties).ClassificationMethod = classID;

                    rasterClassifyColorRampRendererNew.ClassCount = _classCount;
                    rasterRendererNew.Update();

                    ISimpleFillSymbol simpleFillSymbol = new SimpleFillSymbolClass();
                    List<IRgbColor> IdrColorList = GetRGBColorsFromIDRPalleteFile(inIDRSmpPalletteFile);
                    int idrIndexForThisClass = 0;
                    // Palette entries per class, by integer division. 256 colours and 16 classes
                    // give 16, so class i takes entry i*16 (0, 16, ..., 240). The clamp below
                    // keeps the index inside the list.
                    int idrClrNumPerClass = IdrColorList.Count / _classCount;
                    for (int i = 0; i < rasterClassifyColorRampRendererNew.ClassCount; i++)
                    {
                        //For Default Custom IDRISI-like Colored Renderer
                        idrIndexForThisClass = i * idrClrNumPerClass;
                        if (idrIndexForThisClass >= IdrColorList.Count) idrIndexForThisClass = IdrColorList.Count - 1;
                        simpleFillSymbol.Color = IdrColorList[idrIndexForThisClass];
                        rasterClassifyColorRampRendererNew.set_Symbol(i, simpleFillSymbol as ISymbol);                            
                    }
                }
                rasterRendererNew.Update();
                return rasterRendererNew;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads a binary palette: it skips 12 bytes, reads a 16-bit count, skips 4 more bytes,
        /// then reads count + 1 RGB byte triples, since the loop runs from 0 to numColors
        /// inclusive. Any failure closes the reader, shows a message box and returns null.
        /// </summary>
        private List<IRgbColor> GetRGBColorsFromIDRPalleteFile(String sPalleteFileName)
        {
            System.IO.BinaryReader binReader = null;
            try
            {
                List<IRgbColor> IdrColorList = new List<IRgbColor>();
                binReader = new System.IO.BinaryReader(System.IO.File.Open(sPalleteFileName, System.IO.FileMode.Open,
                                       System.IO.FileAccess.Read, System.IO.FileShare.Read));
                binReader.BaseStream.Seek(12, System.IO.SeekOrigin.Begin);
                UInt16 numColors = binReader.ReadUInt16();
                binReader.BaseStream.Seek(4, System.IO.SeekOrigin.Current);

                Byte[] colorVal = new Byte[3];
                for (int i = 0; i <= numColors; i++)
                {
                    binReader.Read(colorVal, 0, 3);

                    IRgbColor thisColor = new RgbColorClass();

                    thisColor.Red = colorVal[0];
                    thisColor.Green = colorVal[1];
                    thisColor.Blue = colorVal[2];

                    IdrColorList.Add(thisColor);
                }

                binReader.Close();
                return IdrColorList;
            }
            catch (Exception Ex)
            {
                if (binReader != null) binReader.Close();
                System.Windows.Forms.MessageBox.Show("Exception happens in GetRGBColorsFromIDRPalleteFile()");
                System.Console.WriteLine("{0} caught and ignored. Using default values.", Ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Ensures LCM_FGDB.gdb exists in RootPath. It returns true when the path is already a file
        /// geodatabase, otherwise creates one and returns true when creation yields a name. Errors
        /// return false.
        /// </summary>
        private bool IfCanFindFileGeodatabase(String RootPath)
        {
            try
            {
                IWorkspaceFactory workspaceFactory;
                IWorkspaceName workspaceName;

                String sFileGeodatabase = RootPath + @"\LCM_FGDB.gdb";
                bool ret = false;

                workspaceFactory = new FileGDBWorkspaceFactoryClass();

                if (workspaceFactory.IsWorkspace(sFileGeodatabase)) ret = true;

                if (!ret)
                {
                    System.Type fgdbWSF;
                    fgdbWSF = System.Type.GetTypeFromProgID("esriDataSourcesGDB.FileGDBWorkspaceFactory");
                    workspaceFactory = (IWorkspaceFactory)System.Activator.CreateInstance(fgdbWSF);
                    workspaceName = workspaceFactory.Create(RootPath, "LCM_FGDB.gdb", null, 0);

                    if (workspaceName != null) ret = true;
                }

                System.Runtime.InteropServices.Marshal.ReleaseComObject(workspaceFactory);
                workspaceFactory = null;
                System.GC.Collect();

                return ret;
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Debug.WriteLine(Ex.Message);
                System.GC.Collect();
                return false;
            }
        }

        /// <summary>
        /// Opens RootPath\LCM_FGDB.gdb, creating it first through IfCanFindFileGeodatabase when
        /// needed. Returns null when the geodatabase cannot be found or created, or when opening
        /// throws.
        /// </summary>
        private IWorkspace OpenFileGdbWorkspace(String RootPath)
        {
            IWorkspaceFactory workspaceFactory;
            String sFileGeodatabase = RootPath + @"\LCM_FGDB.gdb";
            IWorkspace ret = null;

                try
                {
                    workspaceFactory = new FileGDBWorkspaceFactoryClass();

                    if (IfCanFindFileGeodatabase(RootPath))
                        ret = workspaceFactory.OpenFromFile(sFileGeodatabase, 0);
                
                    return ret;        
                }
                catch (Exception Ex)
                {
                    System.Diagnostics.Debug.WriteLine(Ex.Message);                    
                    if (ret != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(ret);
                    ret = null;
                    System.GC.Collect();
                    return null;
                }        
            }



        /// <summary>
        /// Copies a raster file into the LCM_FGDB.gdb beside it with the CopyRaster geoprocessing
        /// tool. Only 8-bit unsigned, 16-bit signed and 32-bit float pixels are accepted; others
        /// show an error dialog and return false, as does a folder that cannot be opened. Without
        /// bForceSoleLayerCopy, existing datasets whose names start with the output name are
        /// counted into nDuplicateCount and iMaxDuplicateID, so the new copy is named name_CopyN.
        /// Exceptions are rethrown after the output workspace is released.
        /// </summary>
        private bool CopyRasterDatasetToFGdb(String RasterFileName, bool bForceSoleLayerCopy)
        {            
            IRasterWorkspace rasterWorkspace = null;
            IRasterDataset rasterDataset = null;
            IRaster raster = null;
            IRasterProps rasterProps = null;
            IWorkspace workspaceOut = null;

            rasterWorkspace = OpenRasterWorkspace(System.IO.Path.GetDirectoryName(RasterFileName));
            String msgg;

            if (rasterWorkspace == null) return false;
            try
            {
                rasterDataset = rasterWorkspace.OpenRasterDataset(System.IO.Path.GetFileName(RasterFileName));
                raster = rasterDataset.CreateDefaultRaster();
                rasterProps = raster as IRasterProps;
                
                // The non-short-circuit & evaluates all three comparisons; for these bool operands
                // the result is the same as with &&.
                if ( (rasterProps.PixelType != rstPixelType.PT_UCHAR )&
                    (rasterProps.PixelType != rstPixelType.PT_SHORT) &
                    (rasterProps.PixelType != rstPixelType.PT_FLOAT))
                {
                    msgg = rsPIXELTYP + "\r\n" + rsSUPPORTD + GetPixelTypeName(rstPixelType.PT_UCHAR) + ", " +
                        GetPixelTypeName(rstPixelType.PT_SHORT) + ", and " + GetPixelTypeName(rstPixelType.PT_FLOAT) + ".";
                    MessageDialog("Error", msgg, "OK", null);
                    return false;
                }
                String sRasName = System.IO.Path.GetFileName(RasterFileName);
                int i1 = sRasName.Length;
                sRasName = sRasName.Substring(0, i1 - 4);
                int numVal;
                if (Int32.TryParse(sRasName.Substring(0, 1), out numVal))
                    sRasName = 'c' + sRasName;
                sRasName = sRasName.Replace(" ", "_");
                workspaceOut = OpenFileGdbWorkspace(System.IO.Path.GetDirectoryName(RasterFileName));

                // Forced sole copy: deletes the first dataset whose name matches. Setting dataset
                // to null after the delete ends the loop, and the copy below writes the plain name
                // with OverwriteOutput on.
                if (bForceSoleLayerCopy)
                {
                    IEnumDataset enumDataset = workspaceOut.get_Datasets(esriDatasetType.esriDTRasterDataset);
                    IDataset dataset = enumDataset.Next();

                    while (dataset != null)
                    {
                        if (dataset.Name.ToLower().Equals(sRasName.ToLower()))
                        {
                            dataset.Delete();
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(dataset);
                            dataset = null;
                            System.GC.Collect();
                        }
                        else dataset = enumDataset.Next(); 
                    }
                }
                else
                {
                    IEnumDatasetName enumDatasetName = workspaceOut.get_DatasetNames(esriDatasetType.esriDTRasterDataset);
                    IDatasetName datasetName = enumDatasetName.Next();
                    nDuplicateCount = 0;
                    iMaxDuplicateID = -1; 
                    
                    while (datasetName != null)
                    {
                        // Prefix test: for the raster name landuse, the names landuse,
                        // landuse_copy2 and also landuse2 all match here.
                        if (datasetName.Name.ToLower().IndexOf(sRasName.ToLower()) == 0)
                        {
                            // For 8-bit unsigned rasters, only the exact name or names starting
                            // with name_copy are counted. Other pixel types count every prefix
                            // match, so landuse2 would count too and add ID 0.
                            if (rasterProps.PixelType == rstPixelType.PT_UCHAR)
                            {
                                if (datasetName.Name.ToLower().Equals(sRasName.ToLower()) ||
                                    datasetName.Name.ToLower().IndexOf(sRasName.ToLower() + "_copy") == 0  )
                                {
                                    nDuplicateCount++;
                                    int i2 = datasetName.Name.ToLower().IndexOf("_copy");
                                    int k = 0;
                                    if (i2 != -1)
                                    {
                                        // The digits after _copy give the copy number, so
                                        // landuse_copy3 yields 3. A suffix that does not parse is
                                        // counted but leaves the maximum unchanged.
                                        if (Int32.TryParse(datasetName.Name.ToLower().Substring(i2 + 5), out k))
                                        {
                                            if (k > iMaxDuplicateID) iMaxDuplicateID = k; 
                                        }
                                    }
                                    else
                                    {
                                        // The original dataset without a suffix counts as ID 0.
                                        k = 0;
                                        if (k > iMaxDuplicateID) iMaxDuplicateID = k; 
                                    }
                                }
                            }
                            else
                            {
                                nDuplicateCount++;
                                int i2 = datasetName.Name.ToLower().IndexOf("_copy");
                                int k = 0;
                                if (i2 != -1)
                                {
                                    if (Int32.TryParse(datasetName.Name.ToLower().Substring(i2 + 5), out k))
                                    {
                                        if (k > iMaxDuplicateID) iMaxDuplicateID = k; 
                                    }
                                }
                                else
                                {
                                    k = 0;
                                    if (k > iMaxDuplicateID) iMaxDuplicateID = k; 
                                }
                            }
                            datasetName = enumDatasetName.Next();
                        }
                        else datasetName = enumDatasetName.Next(); 
                    }
                }
                // Next free copy number: existing IDs 0 and 3 give 4. With no matches, the ID
                // stays -1 and nDuplicateCount stays 0, which selects the plain name below.
                if (iMaxDuplicateID != -1) iMaxDuplicateID = iMaxDuplicateID + 1; 

                String sTempOutRasFile = null;

                System.Runtime.InteropServices.Marshal.ReleaseComObject(workspaceOut);
                workspaceOut = null;
                System.GC.Collect();

                ESRI.ArcGIS.Geoprocessing.IGeoProcessor2 geoProcessor = new GeoProcessorClass();
                // OverwriteOutput replaces an existing output dataset of the same name.
                // AddOutputsToMap false keeps the tool from adding the result to the map;
                // DisplayMap adds the layer itself.
                geoProcessor.OverwriteOutput = true;
                geoProcessor.AddOutputsToMap = false;
                geoProcessor.SetEnvironmentValue("workspace", System.IO.Path.GetDirectoryName(RasterFileName) + @"\LCM_FGDB.gdb");
                
                IVariantArray parameters = new VarArrayClass();
                if (bForceSoleLayerCopy)
                {
                    parameters.Add(RasterFileName);
                    parameters.Add(System.IO.Path.GetDirectoryName(RasterFileName) + @"\LCM_FGDB.gdb\" + sRasName);
                }
                else
                {
                    if (nDuplicateCount == 0)
                    {
                        parameters.Add(RasterFileName);
                        parameters.Add(System.IO.Path.GetDirectoryName(RasterFileName) + @"\LCM_FGDB.gdb\" + sRasName);
                    }
                    else
                    {
                        // For a duplicate copy, the source .rst, its .rdc and, if present, its
                        // .smp are first copied beside it under the name plus a random number.
                        // That temporary file becomes the tool's input, and the temporaries are
                        // deleted after the tool succeeds.
                        String sRandomSuffix = new Random().Next().ToString();
                        sTempOutRasFile = (System.IO.Path.GetDirectoryName(RasterFileName) + @"\" + sRasName + sRandomSuffix + @".rst");
                        System.IO.File.Copy(System.IO.Path.ChangeExtension(RasterFileName, ".rdc"),
                                            System.IO.Path.ChangeExtension(sTempOutRasFile, ".rdc"),
                                            true);
                        System.IO.File.Copy(RasterFileName, sTempOutRasFile, true);
                        String origSmpFile = System.IO.Path.ChangeExtension(RasterFileName, ".smp");
                        String sTempSmp = System.IO.Path.ChangeExtension(sTempOutRasFile, ".smp");
                        if (System.IO.File.Exists(origSmpFile))
                            System.IO.File.Copy( origSmpFile, sTempSmp, true);

                        parameters.Add(sTempOutRasFile);

                        parameters.Add(System.IO.Path.GetDirectoryName(RasterFileName) + @"\LCM_FGDB.gdb\"
                                                        + sRasName + "_Copy" + iMaxDuplicateID.ToString() );
                    }

                }
                // Positional CopyRaster arguments after input and output, where # keeps a
                // parameter at its default. The NoData value depends on pixel type: -3.402823e+038
                // for 32-bit float, -32768 for 16-bit signed, and 0 for 8-bit unsigned.
                parameters.Add("#");    // config_keyword
                parameters.Add("#");    // background_value
                if (rasterProps.PixelType == rstPixelType.PT_FLOAT)
                    parameters.Add("-3.402823e+038");   //nodata_value
                else if (rasterProps.PixelType == rstPixelType.PT_SHORT)
                    parameters.Add("-32768");   //nodata_value
                else if (rasterProps.PixelType == rstPixelType.PT_UCHAR)
                    parameters.Add("0");   //nodata_value

                parameters.Add("NONE");    // colormap_to_RGB
                parameters.Add("NONE");    // pyramids
                parameters.Add("#");    //raster_statistics

                Object missing = null;
                try
                {
                    geoProcessor.Execute("CopyRaster", parameters, null);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(geoProcessor);
                    System.GC.Collect();
                }
                catch (Exception eError)
                {
                    // On tool failure, the geoprocessor's messages are written to the console
                    // before the exception is rethrown to the outer handler.
                    string msg = geoProcessor.GetMessages(ref missing);
                    System.Console.WriteLine(msg);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(geoProcessor);
                    System.GC.Collect();
                    throw eError;
                }
                String SmpTempFile;
                if (sTempOutRasFile != null)
                {
                    System.IO.File.Delete(sTempOutRasFile);
                    System.IO.File.Delete(System.IO.Path.ChangeExtension(sTempOutRasFile, ".rdc"));
                    SmpTempFile = System.IO.Path.ChangeExtension(sTempOutRasFile, ".smp");
                    if (System.IO.File.Exists(SmpTempFile)) System.IO.File.Delete(SmpTempFile);
                }
                raster = null;
                rasterDataset = null;
                return true;
            }
            catch (Exception eError1)
            {
                if (workspaceOut != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workspaceOut);
                workspaceOut = null;
                System.GC.Collect();
                throw eError1;
            }
        }

        /// <summary>
        /// Adds FileName to the focus map as a new layer built from its geodatabase copy, after
        /// clearing display caches and switching off automatic caching. With bForceSoleLayerCopy,
        /// map layers whose file name equals the raster name without extension are disconnected and
        /// removed first. DisplayType selects the renderer: 0 categorical, 1 a 16-class palette
        /// classification, 2 a green-to-red stretch. Nothing is added when the layer cannot be
        /// created.
        /// </summary>
        private void DisplayMap(String FileName, int DisplayType, String PaletteFileToUse, bool bForceSoleLayerCopy)
        {
            try
            {
                IMxDocument mxd = fApplication.Document as IMxDocument;
                IMap map = mxd.FocusMap;

                IActiveView activeView = map as IActiveView;
                IMapCache cache = map as IMapCache;
                IRasterLayer pRasLyr;
                String sLyrType = null;

                activeView.ScreenDisplay.RemoveAllCaches();
                cache.EmptyCache();
                cache.AutoCacheActive = false;

                IDataLayer2 dlay;

                String RasName = System.IO.Path.GetFileName(FileName);
                int i1 = RasName.Length;
                RasName = RasName.Substring(0, i1 - 4);

                if (bForceSoleLayerCopy)
                {
                    for (int i = 0; i < map.LayerCount; i++)
                    {
                        sLyrType = map.get_Layer(i).GetType().ToString();
                        pRasLyr = map.get_Layer(i) as IRasterLayer;
                        if (pRasLyr != null)
                        {
                            if (System.IO.Path.GetFileName(pRasLyr.FilePath.ToLower()).Equals(RasName.ToLower()))
                            {
                                dlay = pRasLyr as IDataLayer2;
                                // Disconnects the layer from its dataset before it is removed from
                                // the map.
                                dlay.Disconnect();
                                map.DeleteLayer(pRasLyr);
                                pRasLyr = null;
                                activeView.Refresh();
                                mxd.UpdateContents();
                            }
                        }
                    }
                }
                pRasLyr = CreateRasterLayerFromFile(FileName, bForceSoleLayerCopy);

                if (pRasLyr == null) return;

                pRasLyr.Cached = true;
                ILayer pLayer = pRasLyr as ILayer;

                // Type 0: a non-empty palette path that exists on disk gives the custom
                // unique-value renderer built from the .clr and the raster's .rdc. An empty
                // palette, once a palette has been used, gives the default renderer built from
                // Symbols\Qual.smp. In other cases, including a non-empty path that does not
                // exist, the layer keeps the renderer it was created with.
                if (DisplayType == 0)
                {
                    if (PaletteFileToUse != "")
                    {
                        if (System.IO.File.Exists(PaletteFileToUse))
                        {
                            clrMapFileName = PaletteFileToUse;
                            pRasLyr.Renderer = CreateCustomUniqueValueRenderer(pRasLyr, ReadRGBColorsFromColormap(clrMapFileName),
                                                System.IO.Path.ChangeExtension(FileName, ".rdc"));
                            bColorMapHasBeenUsed = true; 
                        }
                    }
                    else if (bColorMapHasBeenUsed)
                    {
                        String qualPallateFile = Utilities.GetLCMRegisterdPath() + @"Symbols\Qual.smp";
                        pRasLyr.Renderer = CreateDefaultUniqueValueRenderer(pRasLyr, qualPallateFile,
                                                                System.IO.Path.ChangeExtension(FileName, ".rdc"));
                    }
                }
                else if (DisplayType == 1)
                    pRasLyr.Renderer = CreateClassifyColorRampRenderer(pRasLyr, 16, PaletteFileToUse);
                else if (DisplayType == 2)
                {
                    // Type 2 ramps from pure green at the low end to pure red at the high end.
                    IRgbColor fromColor = new RgbColorClass();
                    fromColor.Red = 0;
                    fromColor.Green = 255;
                    fromColor.Blue = 0;
                    IRgbColor toColor = new RgbColorClass();
                    toColor.Red = 255;
                    toColor.Green = 0;
                    toColor.Blue = 0;
                    pRasLyr.Renderer = CreateStretchColorRampRenderer(pRasLyr, fromColor, toColor);
                }
                map.AddLayer(pLayer);
                activeView.Refresh();
                
                mxd.UpdateContents();
            }
            catch (Exception eErr)
            {
                throw eErr;
            }
        }

        /// <summary>
        /// Opens a plain folder as a raster workspace. On failure it shows an error box and returns
        /// null, and callers test for that null.
        /// </summary>
        private IRasterWorkspace OpenRasterWorkspace(String FilePath)
        {
            IWorkspaceFactory2 workspaceFactory = null;
            workspaceFactory = new RasterWorkspaceFactoryClass() as IWorkspaceFactory2;
            IRasterWorkspace rasterWorkspace = null;

            try
            {
                rasterWorkspace = workspaceFactory.OpenFromFile(FilePath, 0) as IRasterWorkspace;
                return rasterWorkspace;
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("The LCM application requires an input raster file for model analysis be read from a regular Windows file directory.","Error in LCM");
                if (rasterWorkspace != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rasterWorkspace);
                rasterWorkspace = null;
                System.GC.Collect();
                return null;
            }
        }

        /// <summary>
        /// Opens a geodatabase path with a factory chosen by extension: .gdb uses the
        /// file-geodatabase factory and .mdb the Access factory. Any other extension returns null,
        /// and a failed open shows a message box and returns null.
        /// </summary>
        private IWorkspace OpenWorkspace(String FilePath)
        {
            IWorkspaceFactory2 workspaceFactory = null;

            if (System.IO.Path.GetExtension(FilePath).ToLower().Equals(null))
                workspaceFactory = new RasterWorkspaceFactoryClass() as IWorkspaceFactory2;
            else
            {
                if (System.IO.Path.GetExtension(FilePath).ToLower().Equals(".gdb"))
                    workspaceFactory = new FileGDBWorkspaceFactoryClass();
                else if (System.IO.Path.GetExtension(FilePath).ToLower().Equals(".mdb"))
                    workspaceFactory = new AccessWorkspaceFactoryClass();
                else
                {
                    return null;
                }
            }

            IWorkspace ret = null;

            try
            {
                ret = workspaceFactory.OpenFromFile(FilePath, 0);
                return ret;
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Failed to open the workspace.", "Error in LCM");
                if (ret != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ret);
                ret = null;
                System.GC.Collect();
                return null;
            }
        }

        /// <summary>
        /// Readable name for an rstPixelType, used in the unsupported-pixel-type error text. Values
        /// not listed give Unknown.
        /// </summary>
        private String GetPixelTypeName(rstPixelType aPixelType)
        {
            switch (aPixelType)
            {
                case rstPixelType.PT_U1: return "1-bit";
                case rstPixelType.PT_U2: return "2-bit unsigned integer";
                case rstPixelType.PT_U4: return "4-bit unsigned integer";
                case rstPixelType.PT_UCHAR: return "8-bit unsigned integer";
                case rstPixelType.PT_CHAR: return "8-bit signed integer";
                case rstPixelType.PT_USHORT: return "16-bit unsigned integer";
                case rstPixelType.PT_SHORT: return "16-bit signed integer";
                case rstPixelType.PT_ULONG: return "32-bit unsigned integer";
                case rstPixelType.PT_LONG: return "32-bit signed integer";
                case rstPixelType.PT_FLOAT: return "32-bit single precision float";
                case rstPixelType.PT_DOUBLE: return "32-bit double precision float";
                case rstPixelType.PT_COMPLEX: return "Complex single precision";
                case rstPixelType.PT_DCOMPLEX: return "Complex double precision";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Shows the class-name field picker modally with the string fields and this form, then
        /// reports whether SelClassNameField holds a value.
        /// </summary>
        private bool SelectClassNameField(List<String> _FieldsList, ArcLCMFireCommand hostForm)
        {
            Frm_ClassNamePicker frmClassNamePicker = new Frm_ClassNamePicker(_FieldsList, hostForm);
            frmClassNamePicker.ShowDialog(); 
            return (SelClassNameField != null);
        }
        private void CopyToRST(String FromFileName, String ToFileName)
        {
            IWorkspace workspace = null;
            IDataset dataset = null;
            IRasterWorkspace rasterWorkspace = null;
            IRasterDataset rasterDataset = null;
            IRaster raster = null;
            IRasterProps rasterProps = null;
            ISaveAs rasterSaveAs = null;
            String cWhole = null;
            bool bClassNameSelectionCancelled = false;
            // Example: C:\d\lu.rst@999 reads C:\d\lu.rst and asks for the legend. Without the tag,
            // the whole string is the source path.
            int iLegendTagIndex = FromFileName.IndexOf("@999");
            bool bLegendRequested = (iLegendTagIndex != -1);
            String sInRasterFile = null;

            if (!bLegendRequested)
                sInRasterFile = FromFileName;
            else
                sInRasterFile = FromFileName.Substring(0, iLegendTagIndex);

            String sInRasterDir = System.IO.Path.GetDirectoryName(sInRasterFile);
            // A .gdb directory must pass the gdb-file test of IfThisDirIsFileGeodatabase, while an
            // .mdb path is recognised by its suffix alone.
            bool bInGeodatabase = IfThisDirIsFileGeodatabase(sInRasterDir) ||
                                  sInRasterDir.ToLower().EndsWith(".mdb");

            if (!bInGeodatabase)
            {
                rasterWorkspace = OpenRasterWorkspace(sInRasterDir);
                if (rasterWorkspace == null) return;
                rasterDataset = rasterWorkspace.OpenRasterDataset(System.IO.Path.GetFileName(sInRasterFile));
            }
            else
            {
                workspace = OpenWorkspace(sInRasterDir);
                if (workspace == null) return;

                IEnumDataset enumDataset = workspace.get_Datasets(esriDatasetType.esriDTRasterDataset);
                dataset = enumDataset.Next();

                // Looks the dataset up by case-insensitive name. A matching dataset that is not a
                // raster ends the request without a reply.
                while (dataset != null)
                {
                    if (dataset.Name.ToLower().Equals(System.IO.Path.GetFileName(sInRasterFile).ToLower()))
                    {
                        rasterDataset = dataset as IRasterDataset;
                        if (rasterDataset != null) break;
                        return;
                    }
                    dataset = enumDataset.Next();
                }
            }

            try
            {
                raster = rasterDataset.CreateDefaultRaster();
                rasterProps = raster as IRasterProps;

                if ((rasterProps.PixelType != rstPixelType.PT_UCHAR) &
                    (rasterProps.PixelType != rstPixelType.PT_SHORT) &
                    (rasterProps.PixelType != rstPixelType.PT_FLOAT))
                {
                    String msgg = rsPIXELTYP + "\r\n" + rsSUPPORTD + GetPixelTypeName(rstPixelType.PT_UCHAR) + ", " +
                        GetPixelTypeName(rstPixelType.PT_SHORT) + ", and " + GetPixelTypeName(rstPixelType.PT_FLOAT) + ".";
                    MessageDialog("Error", msgg, "OK", null);
                    return;
                }

                IRasterBandCollection rasterBandCollection = (IRasterBandCollection)raster;
                IRasterBand band = rasterBandCollection.Item(0);
                IRasterStatistics rasterStats = band.Statistics;
                rasterStats.Recalculate();

                // Reply so far: <ToFileName with .rdc>;<output name>;xmin;xmax;ymin;ymax;min;max;
                // with numbers in current-culture ToString form. Example: C:\out\lu.rst with
                // extent 0-100 by 0-50 and values 1-3 gives C:\out\lu.rdc;lu;0;100;0;50;1;3;
                cWhole = System.IO.Path.ChangeExtension(ToFileName, ".rdc") + ";";
                String sOutRasName = System.IO.Path.GetFileName(ToFileName);
                sOutRasName = sOutRasName.Substring(0, sOutRasName.Length - 4);
                cWhole = cWhole + sOutRasName + ";";
                cWhole = cWhole + rasterProps.Extent.XMin.ToString() + ";" + rasterProps.Extent.XMax.ToString() + ";"
                                + rasterProps.Extent.YMin.ToString() + ";" + rasterProps.Extent.YMax.ToString() + ";";
                cWhole = cWhole + rasterStats.Minimum.ToString() + ";" + rasterStats.Maximum.ToString() + ";";

                bool bCanSave = true;
                // An integer raster with values 0 and 1 counts as Boolean and never gets a legend.
                // The legend is read only for other integer rasters, and only when @999 was given.
                bool bIsBoolean = rasterProps.IsInteger & rasterStats.Minimum == 0.0 & rasterStats.Maximum == 1.0;
                bool bReadLegend = rasterProps.IsInteger & !bIsBoolean & bLegendRequested;

                if (bReadLegend)
                {
                    int numOfClassNames = 0;
                    List<String> classValues = new List<string>();
                    List<String> classNames = new List<string>();

                    ITable attTable = band.AttributeTable;
                    if (attTable != null)
                    {
                        // The class-name field is looked for under four spellings, then as the
                        // last field when its name contains both class and name, and finally by
                        // asking the user to choose among the string fields.
                        int iHasValueIndex = attTable.FindField("Value");
                        int iHasClassNamesIndex = attTable.FindField("Class_Names");
                        if (iHasClassNamesIndex == -1)
                            iHasClassNamesIndex = attTable.FindField("Class_Name");
                        if (iHasClassNamesIndex == -1)
                            iHasClassNamesIndex = attTable.FindField("ClassNames");
                        if (iHasClassNamesIndex == -1)
                            iHasClassNamesIndex = attTable.FindField("ClassName");
                        if (iHasClassNamesIndex == -1)
                        {
                            int diffStrCnt = attTable.Fields.FieldCount - 1;
                            String lastFieldStr = attTable.Fields.get_Field(diffStrCnt).Name;
                            if (lastFieldStr.ToLower().IndexOf("class") != -1 & lastFieldStr.ToLower().IndexOf("name") != -1)
                            {
                                iHasClassNamesIndex = diffStrCnt;
                            }
                            else
                            {
                                List<String> _FieldsList = new List<String>();
                                for (int i1 = 0; i1 < attTable.Fields.FieldCount; i1++)
                                {
                                    if (attTable.Fields.get_Field(i1).Type == esriFieldType.esriFieldTypeString)
                                        _FieldsList.Add(attTable.Fields.get_Field(i1).Name);
                                }
                                if (SelectClassNameField(_FieldsList, this))
                                {
                                    for (int i1 = 0; i1 < attTable.Fields.FieldCount; i1++)
                                    {
                                        if (attTable.Fields.get_Field(i1).Name.Equals(SelClassNameField))
                                        {
                                            iHasClassNamesIndex = i1;
                                            break;
                                        }
                                    }

                                    // The chosen field's values are copied row by row into a new
                                    // Class_Name text field, the original field is deleted, and
                                    // the index is then set to the last field position.
                                    IFieldEdit fldEdt = new FieldClass();
                                    fldEdt.Name = "Class_Name";
                                    fldEdt.Type = esriFieldType.esriFieldTypeString;
                                    fldEdt.Editable = true;
                                    attTable.AddField((IField)fldEdt);
                                    int pNewFieldIndex = attTable.Fields.FieldCount - 1;
                                    for (int i1 = 0; i1 < attTable.RowCount(null); i1++)
                                    {
                                        String x1 = attTable.GetRow(i1).get_Value(iHasClassNamesIndex).ToString();
                                        IRow row = attTable.GetRow(i1);
                                        if (attTable.Fields.get_Field(pNewFieldIndex).Editable)
                                        {
                                            row.set_Value(pNewFieldIndex, x1);
                                            row.Store();
                                        }
                                        String x = attTable.GetRow(i1).get_Value(pNewFieldIndex).ToString();
                                    }
                                    attTable.DeleteField(attTable.Fields.get_Field(iHasClassNamesIndex));
                                    iHasClassNamesIndex = attTable.Fields.FieldCount - 1;
                                }
                                else bClassNameSelectionCancelled = true;
                            }
                        }

                        if (bClassNameSelectionCancelled)
                        {
                            LastToRSTCopyStartingTime = DateTime.Now;
                            if (rasterWorkspace != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(rasterWorkspace);
                            rasterWorkspace = null;
                            System.GC.Collect();
                            cWhole = "-999;-1;";
                            WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 7788, cWhole);
                            return;
                        }

                        List<int> objValue = new List<int>();
                        // Non-recycling cursor over all rows. A row adds a value/name pair only
                        // when both the Value field and a class-name field were found, and blank
                        // entries become Undefined.
                        ICursor ipCursor = attTable.Search(null, false);
                        IRow ipRow = null;
                        String classValue = null;
                        String objName = null;

                        while ((ipRow = ipCursor.NextRow()) != null)
                        {
                            objValue.Add(ipRow.OID);

                            if (iHasValueIndex != -1 & iHasClassNamesIndex != -1)
                            {
                                numOfClassNames++;
                                classValue = ipRow.get_Value(iHasValueIndex).ToString();
                                if (classValue.Trim() == "")
                                    classValue = "Undefined";
                                classValues.Add(classValue);

                                objName = ipRow.get_Value(iHasClassNamesIndex).ToString();
                                if (objName.Trim() == "")
                                    objName = "Undefined";
                                classNames.Add(objName);
                            }
                        }
                    }

                    if (numOfClassNames > 0)
                    {
                        // The legend part starts with the negated pair count, followed by
                        // value;name pairs. Example with classes 1 Forest and 2 Urban:
                        // -2;1;Forest;2;Urban;. Without a legend request, the part is just -1;.
                        cWhole = cWhole + "-" + numOfClassNames.ToString() + ";";
                        for (int i = 0; i < numOfClassNames; i++)
                        {
                            cWhole = cWhole + classValues[i] + ";";
                            cWhole = cWhole + classNames[i] + ";";
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Legend/Class-Name in Attribute Table must be defined for the imported raster through ArcGIS.", "Error in LCM");
                        bCanSave = false;
                    }
                }
                else
                {
                    cWhole = cWhole + "-1;";
                }

                if (bCanSave)
                {
                    rasterSaveAs = rasterDataset as ISaveAs;
                    // RST support is checked before the old target is deleted, so an unsupported
                    // format leaves any existing file in place.
                    if (!rasterSaveAs.CanSaveAs("RST"))
                    {
                        MessageDialog("Error", rsRSTNOTSP, "OK", null);
                        return;
                    }
                    if (System.IO.File.Exists(ToFileName))
                    {
                        System.IO.File.Delete(ToFileName);
                    }

                    rasterWorkspace = OpenRasterWorkspace(System.IO.Path.GetDirectoryName(ToFileName));
                    // The client is told only when SaveAs returns a dataset. Resources are
                    // released and the time is stamped either way.
                    if (rasterSaveAs.SaveAs(System.IO.Path.GetFileName(ToFileName),
                                rasterWorkspace as IWorkspace,
                                "RST") != null)
                        WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 7788, cWhole);

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(raster);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rasterDataset);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rasterWorkspace);
                    raster = null;
                    rasterDataset = null;
                    rasterWorkspace = null;
                    System.GC.Collect();
                    LastToRSTCopyStartingTime = DateTime.Now;
                }
                else
                {
                    cWhole = "-999;-1;";
                    WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 7788, cWhole);
                    LastToRSTCopyStartingTime = DateTime.Now;
                }
            }
            catch (Exception)
            {
                LastToRSTCopyStartingTime = DateTime.Now;
                if (rasterWorkspace != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rasterWorkspace);
                rasterWorkspace = null;
                System.GC.Collect();
                System.Windows.Forms.MessageBox.Show("Failed to open the specified raster file. Check if the file holds a legal raster format supported by ArcGIS.", "Error in LCM");
                cWhole = "-999;-1;";
                WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 7788, cWhole);
            }
        }

        /// <summary>
        /// Adds a catalog folder connection for FolderName and refreshes the catalog tree; type-9
        /// string values trigger this.
        /// </summary>
        private void ConnectToFolder(String FolderName)
        {
            IGxApplication CatalogApp = fApplication as IGxApplication;
            CatalogApp.Catalog.ConnectFolder(FolderName);
            CatalogApp.Refresh("0");                     
        }

        /// <summary>
        /// Moves the catalog to Folder Connections and joins the full names of its children as
        /// "a;b;" with a trailing semicolon. When at least one exists, it sends that string to the
        /// client as message 8899. Returns the joined string, or null when there are none.
        /// </summary>
        private String GetNamesOfConnectedFolders()
        {
            List<string> FolderList = new List<String>();
            string msg = null;
            IGxApplication CatalogApp = fApplication as IGxApplication;
            ESRI.ArcGIS.Catalog.IGxSelection pgxSelection = null;
            ESRI.ArcGIS.Catalog.IGxObject pGxObject = null;
            CatalogApp.Location = "Folder Connections";
            pgxSelection = CatalogApp.Selection; 
     
            pGxObject = pgxSelection.Location;
            if (pGxObject is IGxObjectContainer)
            {
                IGxObjectContainer gxContainer = null;
                IEnumGxObject enumGxObject = null;
                IGxObject gxObject = null;
                gxContainer = pGxObject as IGxObjectContainer;
                enumGxObject = gxContainer.Children;
                if (enumGxObject != null)
                {
                    gxObject = enumGxObject.Next();
                    while (gxObject != null)
                    {
                        FolderList.Add(gxObject.FullName);
                        gxObject = enumGxObject.Next();
                    }
                }
            }
            if (FolderList.Count > 0)
            {
                for (int i = 0; i < FolderList.Count; i++)
                {
                    msg = msg + FolderList[i] + ";";
                }
                WindowsAPIWrapper.SendWindowsStringMessage(hLCMClientWinHandle, 8899, msg);
            }
            return msg; 
        }

        /// <summary>
        /// Finds App in the running-application table by reference comparison and returns its
        /// position, or -1 when it is absent.
        /// </summary>
        private int GetAppRotIndex(IApplication App)
        {
            IAppROT AppROT = new AppROTClass();
            int iAppIndex = -1;
            try
            {
                for (int i = 0; i <= AppROT.Count - 1; i++)
                {
                    if (AppROT[i] == App)
                    {
                        iAppIndex = i;
                        break;
                    }
                }
            }
            finally
            {
                AppROT = null;
            }

            return iAppIndex;
        }

        /// <summary>
        /// Walks the running-application table for entries named ArcMap. The first match stores its
        /// index and puts the application in fApplication. A second match stops the scan and
        /// returns -9, the value the constructor tests for multiple copies. Returns -1 when no
        /// ArcMap is found.
        /// </summary>
        private int GetAppRotIndex(String ExtAppName)
        {
            IAppROT AppROT = new AppROTClass();
            int iAppIndex = -1;
            string ApplicationName = null;
            int i1 = 0;
            try
            {
                for (int i = 0; i <= AppROT.Count - 1; i++)
                {
                    ApplicationName = AppROT[i].Name;
                    if (ApplicationName == "ArcMap")
                    {
                        if (i1 == 0)
                        {
                            iAppIndex = i;
                            
                            fApplication = AppROT[i];
                            i1++;
                        } 
                        else 
                        {
                            iAppIndex = -9;
                            i1++;
                            break;
                        }
                    }
                }
            }
            finally
            {
                AppROT = null;
            }

            return iAppIndex;
        }
        /// <summary>
        /// An index of -1 clears fChecked, so OnClick may launch the client again; other values are
        /// ignored.
        /// </summary>
        private void Set_AppIndex(int Value)
        {
            if (Value == -1)
            {
                fChecked = false;
            }
        }

        /// <summary>
        /// Moves ArcMap's window to x = Value and top 0, with width equal to the working area's
        /// right edge minus Value and height equal to its bottom edge. The working area is that of
        /// the screen containing (0,0). Example: a 1920x1040 working area and Value 600 give left
        /// 600, width 1320 and height 1040. Exceptions are rethrown.
        /// </summary>
        private void Set_AppWidth(int Value)
        {            
            System.Drawing.Rectangle WorkingArea = System.Windows.Forms.Screen.GetWorkingArea(new Point(0, 0));

            try
            {
                IWindowPosition AppWinPos = fApplication as IWindowPosition;
                AppWinPos.Move(Value, 0, WorkingArea.Right - Value, WorkingArea.Bottom);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Records the client window used for all replies, saves it under SysValue2 and immediately
        /// sends the list of connected folders. A failure shows the rsCANTFIND dialog.
        /// </summary>
        private void Set_WHandle(IntPtr Value)
        {
            try
            {
                hLCMClientWinHandle = Value;
                Utilities.SaveWinHandle(Value, "SysValue2");
                GetNamesOfConnectedFolders(); 
            }
            catch (System.Exception)
            {
                MessageDialog("Error", rsCANTFIND, "OK", null);
            }
        }

        #endregion
        
        #region Strings

        private static string rsCANTSIZE = "Cannot set the window size.";
        /// <summary>
        /// rsRSTNOTSP is shown when the raster cannot be saved as RST, and rsPIXELTYP with
        /// rsSUPPORTD make up the unsupported-pixel-type error text.
        /// </summary>
        private static string rsRSTNOTSP = "IDRISI Raster A.1 format not supported.";
        private static string rsCANTSAVE = "Cannot be converted to \"IDRISI Raster A.1\" file format.";
        private static string rsPIXELTYP = "Pixel Type \"%s\" is not currently supported.";
        private static string rsSUPPORTD = "The supported types are : ";
        private static string rsCANTDISP = "Cannot display file.";
        private static string rsCANTSTRC = "Cannot create stretch renderer.";
        private static string rsCANTCLAS = "Cannot create classified renderer.";
        private static string rsCANTFIND = "Cannot find the Extension.";

        /// <summary>
        /// Identity strings returned by the ICommand properties Caption, Name, Category, Message
        /// and Tooltip, plus the help id and help file name.
        /// </summary>
        private static string rsCAPTION = "Land Change Modeler";
        private static string rsNAME = "LCMCommandES";
        private static string rsBITMAP = "LCM_ES";
        private static string rsCATEGORY = "Elberia Labs Extension";
        private static int cHELPID = 900;
        private static string rsHELPFILE = "Idrisi32.hlp";
        private static string rsMESSAGE = "Click to launch Land Change Modeler";
        private static string rsTOOLTIP = "Land Change Modeler For Ecological Sustainability";

        private static string rsCANTFEXE = "Cannot find \"%s%s\"";
        private static string rsCANTRUN = "Cannot start LCM application";

        // Programs
        private static string rsLCMSHELL = "IdrExtMgr.exe";
        /// <summary>
        /// Extension name that OnCreate looks up. rsLCMSHELL above is the executable OnClick
        /// launches from the registered path.
        /// </summary>
        private static string rsLCMEXTENSION = "ArcLCM.Extension.ArcLCMExtensionMgr";

        #endregion
    }
}
