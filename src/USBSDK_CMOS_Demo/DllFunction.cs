/*
 * Exposes the native camera library CamAPIu.dll to managed code through static P/Invoke
 * declarations, and adds fixed tables of selectable frame sizes. USB_Initialize receives the
 * camera handle by reference, and every other entry point takes a handle as its first argument.
 * Strings use CharSet.Auto, so they are marshaled as Unicode on current Windows. Each bool
 * parameter crosses as a four-byte Win32 BOOL, the P/Invoke default. The resolution tables are
 * public static arrays shared by all callers, and each table with more than one entry lists its
 * sizes in descending pixel count.
 */
using System;
using System.Runtime.InteropServices;

namespace USBSDK_CMOS_Demo
{
    /// <summary>
    /// Has no instance state, since every member is static, so it is used only through the type
    /// name.
    /// </summary>
    public class DllFunction
    {
        //CAMAPIU.DLL interface  
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_Initialize(String pFilterName, ref int pIndex, ref CapInfoStruct pCapInfo, ref IntPtr hCamera);
        /// <summary>
        /// USB_Initialize above takes pIndex, pCapInfo and hCamera by reference, so the native code
        /// can write back through each of them.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_Uninitialize(IntPtr hCamera);
        /// <summary>
        /// The structure goes by reference, so the native side receives a pointer to the caller's
        /// CapInfoStruct.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetCapInfo(IntPtr hCamera, ref CapInfoStruct pCapInfo);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetContrastValue(IntPtr hCamera, int fValue);
        /// <summary>
        /// The device type comes back through the ref argument; the int return is a separate value.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetDeviceType(IntPtr hCamera, ref CAMERA CamType);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetShowAutoMark(IntPtr hCamera, bool bShow);
        /// <summary>
        /// Enum arguments here and in USB_SetParamColor are passed by value as their underlying
        /// integral value.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetParamFlip(IntPtr hCamera, FLIP_MODE DLParam);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetParamColor(IntPtr hCamera, COLOR_MODE DLParam);
        /// <summary>
        /// The argument list follows the Win32 window-creation pattern: title, style bits,
        /// position, size, parent window and menu-or-ID.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_StartView(IntPtr hCamera, string lpszWindowName, UInt32 dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hwndParent, IntPtr nIDorHMenu);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_StopView(IntPtr hCamera);
        /// <summary>
        /// The delegate is turned into a native function pointer that does not keep it alive, so
        /// the caller must hold a reference to pfAWBCallback for as long as the library may invoke
        /// it; lpContext is an IntPtr handed over unchanged.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetDoAWB(IntPtr hCamera, bool bAWB, byte btTarget, DL_AUTOCALLBACK pfAWBCallback, IntPtr lpContext);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetDoAE(IntPtr hCamera, bool bAE, byte btTarget, DL_AUTOCALLBACK pfAECallback, IntPtr lpContext);
        /// <summary>
        /// pDest is a raw pointer, so the caller allocates, sizes and frees any destination buffer;
        /// the marshaler does not manage it.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetRgbFrameToBmp(IntPtr hCamera, ref CapInfoStruct pCapInfo, IntPtr pDest, string strFileName, bool SaveData);
        /// <summary>
        /// The same buffer rule applies to pDest here.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetRgbFrameToJpeg(IntPtr hCamera, ref CapInfoStruct pCapInfo, IntPtr pDest, string strFileName, int nQuality);     
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetRawFrame(IntPtr hCamera, ref CapInfoStruct pCapInfo);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetShowVideo(IntPtr hCamera, bool bShow);
        /// <summary>
        /// The same lifetime rule as the AE and AWB callbacks applies: keep FrameCB referenced
        /// while the library may call it.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetFrameCallBack(IntPtr hCamera, DL_FRAMECALLBACK FrameCB, IntPtr lpContext);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetVideoSize(IntPtr hCamera, int nWidth, int nHeight);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetScrollOffset(IntPtr hCamera, int Xoffset, int Yoffset);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_CaptureToAvi(IntPtr hCamera, bool bStart, string strFileName);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetRawFrameToBmp(IntPtr hCamera, ref CapInfoStruct pCapInfo, string strFileName);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetGainR(IntPtr hCamera, int nIdxR);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetGainG(IntPtr hCamera, int nIdxG);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_SetGainB(IntPtr hCamera, int nIdxB);
        /// <summary>
        /// The getters take ref int, so each gain value comes back through the argument rather than
        /// the return value.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetGainR(IntPtr hCamera, ref int nIdxR);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetGainG(IntPtr hCamera, ref int nIdxG);
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetGainB(IntPtr hCamera, ref int nIdxB);
        /// <summary>
        /// Takes a camera handle, but reports the count through pNum.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetTotalDeviceNum(IntPtr hCamera, ref int pNum);
        /// <summary>
        /// The name goes through a raw IntPtr, so the caller owns the buffer, and its content is
        /// not converted by the marshaler.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetFriendlyName(IntPtr hCamera, IntPtr pName);
        /// <summary>
        /// The rate is written through a single-precision float reference.
        /// </summary>
        [DllImport("CamAPIu.dll", CharSet = CharSet.Auto)]
        public static extern int USB_GetFrameRate(IntPtr hCamera, ref float pfFrameRate);

        /// <summary>
        /// Each step halves both dimensions: 3488/2 = 1744, 1744/2 = 872, and 2560/2 = 1280, 1280/2
        /// = 640. As a result, each entry has a quarter of the pixels of the one before it.
        /// </summary>
        public static TagResolution[] lpszResolution900 = new TagResolution[]
        {
            new TagResolution("3488 * 2560", 3488, 2560),
            new TagResolution("1744 * 1280", 1744, 1280),
            new TagResolution("872 * 640", 872, 640),
        };

        /// <summary>
        /// Follows the same halving pattern: 2560 to 1280 to 640, and 1944 to 972 to 486. The first
        /// width, 2560, differs from the 2592 that heads lpszResolution500, although the heights
        /// match.
        /// </summary>
        public static TagResolution[] lpszResolution500P = new TagResolution[]
        {
            new TagResolution("2560 * 1944", 2560, 1944),
            new TagResolution("1280 * 972", 1280, 972),
            new TagResolution("640 * 486", 640, 486),
        };

        /// <summary>
        /// The label string repeats the width and height, so editing an entry means changing all
        /// three values together.
        /// </summary>
        public static TagResolution[] lpszResolution500 = new TagResolution[]
        {
            new TagResolution("2592 * 1944", 2592, 1944),
            new TagResolution("2048 * 1536", 2048, 1536),
            new TagResolution("1600 * 1200", 1600, 1200),
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        }; 

        /// <summary>
        /// Equals lpszResolution500 without its first entry. lpszResolution200 and
        /// lpszResolution130 below each drop one more leading entry in the same way.
        /// </summary>
        public static TagResolution[] lpszResolution300 = new TagResolution[]
        {
            new TagResolution("2048 * 1536", 2048, 1536),
            new TagResolution("1600 * 1200", 1600, 1200),
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };

        public static TagResolution[] lpszResolution200 = new TagResolution[]
        {
            new TagResolution("1600 * 1200", 1600, 1200),
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };

        public static TagResolution[] lpszResolution130 = new TagResolution[]
        {
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };

        /// <summary>
        /// Has a single entry, so 0 is the only valid index.
        /// </summary>
        public static TagResolution[] lpszResolution36 = new TagResolution[]
        {
            new TagResolution("752 * 480", 752, 480),
        };

        /// <summary>
        /// Two entries share width 1280 and differ only in height (960 and 720), so width alone
        /// does not identify an entry.
        /// </summary>
        public static TagResolution[] lpszResolution120 = new TagResolution[]
        {
            new TagResolution("1280 * 960", 1280, 960),
            new TagResolution("1280 * 720", 1280, 720),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };

        /// <summary>
        /// Ends with the same six sizes as lpszResolution300, from 2048 * 1536 down to 640 * 480,
        /// after three larger ones.
        /// </summary>
        public static TagResolution[] lpszResolution1400 = new TagResolution[]
        {
            new TagResolution("4608 * 3288", 4608, 3288),
            new TagResolution("3488 * 2560", 3488, 2560),
            new TagResolution("2592 * 1944", 2592, 1944),
            new TagResolution("2048 * 1536", 2048, 1536),
            new TagResolution("1600 * 1200", 1600, 1200),
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };
        /// <summary>
        /// Differs from lpszResolution1400 only in its first entry, 3840 * 2748 instead of 4608 *
        /// 3288.
        /// </summary>
        public static TagResolution[] lpszResolution1000 = new TagResolution[]
        {
            new TagResolution("3840 * 2748", 3840, 2748),
            new TagResolution("3488 * 2560", 3488, 2560),
            new TagResolution("2592 * 1944", 2592, 1944),
            new TagResolution("2048 * 1536", 2048, 1536),
            new TagResolution("1600 * 1200", 1600, 1200),
            new TagResolution("1280 * 1024", 1280, 1024),
            new TagResolution("1024 * 768", 1024, 768),
            new TagResolution("800 * 600", 800, 600),
            new TagResolution("640 * 480", 640, 480),
        };

        /// <summary>
        /// Holds one fixed size. These arrays are public and mutable, so a change made through any
        /// caller is seen by all of them.
        /// </summary>
        public static TagResolution[] lpszResolution140 = new TagResolution[]
        {
            new TagResolution("1360 * 1024", 1360, 1024),
        };
    }
}
