using System;
using System.Runtime.InteropServices;

namespace USBSDK_CMOS_Demo
{
    /// <summary>
    /// The frame's size, and the caller's buffer of Width * Height bytes for the raw frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CapInfoStruct
    {
        public IntPtr pBuffer;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// The camera model: CAMERA_130 has lpszResolution130, and so on.
    /// </summary>
    public enum CAMERA
    {
        CAMERA_900,
        CAMERA_500P,
        CAMERA_500,
        CAMERA_300,
        CAMERA_200,
        CAMERA_130,
        CAMERA_36,
        CAMERA_120,
        CAMERA_1400,
        CAMERA_1000,
        CAMERA_140,
    }

    public enum FLIP_MODE
    {
        FLIP_NATURAL,
        FLIP_LEFTRIGHT,
        FLIP_UPDOWN,
        FLIP_ROTATE180,
    }

    public enum COLOR_MODE
    {
        COLOR_RGB,
        COLOR_GRAY,
    }

    /// <summary>
    /// Called when auto exposure or white balance has finished, with the frame's mean level.
    /// </summary>
    public delegate void DL_AUTOCALLBACK(int nValue, IntPtr lpContext);

    /// <summary>
    /// Called for each frame with its pixels of B, G and R, top row first.
    /// </summary>
    public delegate void DL_FRAMECALLBACK(IntPtr pFrame, IntPtr lpContext);
}
