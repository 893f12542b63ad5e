/*
 * Exposes a COM server that forwards each call as a Windows message to one external window, whose
 * handle is read once in the constructor. Calls that carry strings build a comma-terminated list
 * that starts with its field count, escape each text field with Field, and send it through
 * SendWindowsStringMessage with the command code as message id. Calls that carry only integers use
 * SendMessage with message 7712, the command code as wParam and the value as lParam. No reply is
 * read back: string-returning methods return null, and Boolean ones return true once the send
 * returns without throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using ArcLCM.Extension;

namespace ArcLCM.Server
{
    //********************** Interfaces ********************/

    [Guid("80B9E735-F9E5-4e4b-B4E2-AB46F4E36286")]
    public interface IArcLCMServer
    {
        void Set_AppIndex(int Value);

        void Set_AppWidth(int Value);

        void Set_WHandle(IntPtr Value);

        bool CreateRasterLayerFromFile(string FileName);

        bool MessageDialog(string Title, string Text, string OKText, string CancelText);

        string AddFeature(Boolean MuliSelect);

        string AddRaster(Boolean MuliSelect);

        void DisplayMap(string FileName, int DisplayType, string PaletteFileToUse,Boolean bForceSoleLayerCopy);

        Boolean OpenRasterWorkspace(string FilePath);

        string GetPixelTypeName(int aPixelType);

        void CopyToRST(string FromFileName, string ToFileName);

        void SendStrValue(int ValueType, string StrValue);
    }

    //******************* Implementations *******************/

    [Guid("AA99F884-8C8B-40bb-8887-F1305DBBD7C2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcLCM.Server.ArcLCMServer")]
    public class ArcLCMServer : IArcLCMServer
    {
        /// <summary>
        /// Command codes: the message id for string sends, or the wParam of message 7712 for
        /// integer sends, so each must match what the host window expects.
        /// </summary>
        private const Int32 wpMESSAGE_DIALOG = 5575;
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
        private const String PARAM_SEPERATOR = ",";
        /// <summary>
        /// Joined to "~hWnd.txt" with no separator in between, so the registered path has to end
        /// with one for the file to be found.
        /// </summary>
        private string sArcLCMPath = null;
        /// <summary>
        /// Target of every send; set only in the constructor.
        /// </summary>
        private IntPtr hExtWnd = IntPtr.Zero;

        public ArcLCMServer()
        {
            sArcLCMPath = Utilities.GetLCMRegisterdPath();
            Int32 _value = 0;

            // TryParse leaves _value at 0 when the text isn't an integer, so the handle becomes
            // IntPtr.Zero.
            Int32.TryParse(Utilities.GetWinHandle("SysValue1"), out _value);
            hExtWnd = new IntPtr(_value);
        }

        /// <summary>
        /// Scans the handle file line by line and returns the first line that parses as Int32, for
        /// example 1234 from the lines "abc" and "1234", or 0 when no line parses; open or read
        /// failures propagate to the caller.
        /// </summary>
        Int32 gethWndFromFile()
        {
            try
            {
                String path = sArcLCMPath + "~hWnd.txt";
                Int32 result = 0;
                using (StreamReader sr = File.OpenText(path))
                {
                    String s = String.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (Int32.TryParse(s, out result))
                            break; ;
                    }
                    sr.Close();
                }
                return result;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// A value as one field of a comma-separated list: "%" and "," become "%25" and "%2C", which
        /// the host window turns back when it parses the list.
        /// </summary>
        private static string Field(string Value)
        {
            // ("" + Value) turns null into an empty field. "%" must be escaped before "," so the
            // "%" of a produced "%2C" isn't escaped again: "a,b%" becomes "a%2Cb%25".
            return ("" + Value).Replace("%", "%25").Replace(PARAM_SEPERATOR, "%2C");
        }

        public Boolean MessageDialog(string Title, string Text, string OKText, string CancelText)
        {
            try
            {
                // The leading 4 is the count of fields that follow; every field ends with a comma,
                // so commas within a value are escaped.
                string paramList = "4," + Field(Title) + "," + Field(Text) + "," + Field(OKText) + "," + Field(CancelText) + ",";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpMESSAGE_DIALOG, paramList);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }
        public Boolean CreateRasterLayerFromFile(string FileName)
        {
            try
            {
                // One field, giving for example "1,C:\data\x.tif,".
                string paramList = "1," + Field(FileName) + ",";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpCREATE_RASTER_LAYER_FROM_FILE, paramList);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }
        public string AddFeature(Boolean MuliSelect)
        {
            // MuliSelect isn't sent; only the command code reaches the window, and whatever
            // SendMessage returns is discarded.
            WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpADD_FEATURE, 0);
            return null;
        }
        public string AddRaster(Boolean MuliSelect)
        {
            // Same as AddFeature with the raster code.
            WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpADD_RASTER, 0);
            return null;
        }
        public void DisplayMap(string FileName, int DisplayType, string PaletteFileToUse,Boolean bForceSoleLayerCopy)
        {
            try
            {
                // DisplayType goes unescaped because an integer's text holds no comma; the bool
                // adds the fourth field, e.g. "4,a.rst,2,p.pal,1,".
                string paramList = "4," + Field(FileName) + "," + DisplayType.ToString() + "," + Field(PaletteFileToUse) + ",";
                if (bForceSoleLayerCopy)
                    paramList += "1,";
                else
                    paramList += "0,";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpDISPLAY_MAP, paramList);
            }
            catch (Exception ex) { throw ex; }
        }

        public Boolean OpenRasterWorkspace(string FilePath)
        {
            try
            {
                string paramList = "1," + Field(FilePath) + ",";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpOPEN_RASTER_WORKSPACE, paramList);
                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        public string GetPixelTypeName(int aPixelType) 
        {
            // The pixel type travels as lParam; the name is never returned to the caller.
            WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpGET_PIXEL_TYPE_NAME, aPixelType);
            return null;
        }
        public void CopyToRST(string FromFileName, string ToFileName)
        {
            try
            {
                string paramList = "2," + Field(FromFileName) + "," + Field(ToFileName) + ",";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpCOPY_TO_RST, paramList);
            }
            catch (Exception ex) { throw ex; }
        }
        public void Set_AppIndex(int Value) 
        {
            // Value is passed directly as lParam.
            WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpSET_APPINDEX, Value);
        }
        public void Set_AppWidth(int Value)
        {
            WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpSET_APPWIDTH, Value);
        }
        public void Set_WHandle(IntPtr Value) 
        {
            try
            {
                // ToInt32 throws OverflowException for a handle beyond 32 bits in a 64-bit
                // process, and the catch rethrows it.
                WindowsAPIWrapper.SendMessage(hExtWnd, 7712u, wpSET_WHANDLE, Value.ToInt32());
            }
            catch (Exception ex) { throw ex; }
        }

        public void SendStrValue(int ValueType, string StrValue)
        {
            try
            {
                // Two fields: the raw integer type, then the escaped text, e.g. "2,3,abc,".
                string paramList = "2," + ValueType.ToString() + "," + Field(StrValue) + ",";
                WindowsAPIWrapper.SendWindowsStringMessage(hExtWnd, wpSEND_STR_VALUE, paramList);
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
