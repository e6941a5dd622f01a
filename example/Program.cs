/*
 * Opens the camera at the given index, lists its size table and applies the chosen size and image
 * settings, then previews, snapshots and records into the output folder. Each SDK call passes
 * through Step; only a failed open or a bad size index stops early, returning 1.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using static USBSDK_CMOS_Demo.DllFunction;

namespace USBSDK_CMOS_Demo
{
    /// <summary>
    /// Drives a camera. Arguments: its index, a size's index in its table, an output folder.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Counts frame callbacks; read once on the main thread after the half-second preview.
        /// </summary>
        static int frames;

        // Kept referenced, as the driver calls them.
        static DL_FRAMECALLBACK frameCallBack = (pFrame, lpContext) => frames++;
        /// <summary>
        /// Shared by auto exposure and white balance; the context (1 or 2) is ignored, so both
        /// print alike.
        /// </summary>
        static DL_AUTOCALLBACK autoCallBack = (nValue, lpContext) => Console.WriteLine("  settled on level " + nValue);

        /// <summary>
        /// CallerArgumentExpression fills call with the argument's source text, so a successful
        /// open prints "USB_Initialize(null, ref index, ref capInfo, ref hCamera): 0".
        /// </summary>
        static int Step(int status, [CallerArgumentExpression("status")] string call = null)
        {
            Console.WriteLine(call + ": " + status);
            return status;
        }

        public static int Main(string[] args)
        {
            int index = int.Parse(args[0]), size = int.Parse(args[1]);
            string dir = Directory.CreateDirectory(args[2]).FullName;
            CapInfoStruct capInfo = new CapInfoStruct();
            IntPtr hCamera = IntPtr.Zero;
            // A nonzero status leaves no handle, so the run ends before any other call.
            if (Step(USB_Initialize(null, ref index, ref capInfo, ref hCamera)) != 0)
            {
                Console.WriteLine("No camera at index " + args[0]);
                return 1;
            }
            int num = 0, r = 0, g = 0, b = 0;
            CAMERA camType = 0;
            IntPtr pName = Marshal.AllocHGlobal(256);
            Step(USB_GetTotalDeviceNum(hCamera, ref num));
            Step(USB_GetFriendlyName(hCamera, pName));
            Step(USB_GetDeviceType(hCamera, ref camType));
            Console.WriteLine("  " + num + " cameras; this is " + Marshal.PtrToStringAuto(pName) + ", a " + camType);
            Marshal.FreeHGlobal(pName);

            // Finds the size table by the model's name: CAMERA_130 minus its first seven
            // characters gives "130", so the field read is lpszResolution130.
            TagResolution[] table = (TagResolution[])typeof(DllFunction).GetField("lpszResolution" + camType.ToString().Substring(7)).GetValue(null);
            for (int i = 0; i < table.Length; i++)
                Console.WriteLine("  " + i + ": " + table[i].m_szDesc);
            // The unsigned cast also rejects negatives: -1 becomes 4294967295, never below the
            // table's length.
            if ((uint)size >= table.Length)
            {
                Console.WriteLine(camType + " has no size " + args[1]);
                USB_Uninitialize(hCamera);
                return 1;
            }
            // USB_Initialize already filled capInfo; only width and height change before it is
            // sent back.
            capInfo.Width = table[size].m_width;
            capInfo.Height = table[size].m_height;
            Step(USB_SetCapInfo(hCamera, ref capInfo));

            Step(USB_SetContrastValue(hCamera, 50));
            Step(USB_SetParamFlip(hCamera, FLIP_MODE.FLIP_NATURAL));
            Step(USB_SetParamColor(hCamera, COLOR_MODE.COLOR_RGB));
            Step(USB_SetGainR(hCamera, 28));
            Step(USB_SetGainG(hCamera, 32));
            Step(USB_SetGainB(hCamera, 36));
            Step(USB_GetGainR(hCamera, ref r));
            Step(USB_GetGainG(hCamera, ref g));
            Step(USB_GetGainB(hCamera, ref b));
            Console.WriteLine("  gains: " + r + ", " + g + ", " + b);

            // Registered before StartView so the count covers the whole preview.
            Step(USB_SetFrameCallBack(hCamera, frameCallBack, IntPtr.Zero));
            Step(USB_StartView(hCamera, "Preview", 0, 0, 0, 640, 480, IntPtr.Zero, IntPtr.Zero));
            Thread.Sleep(500);
            float fFrameRate = 0;
            Step(USB_GetFrameRate(hCamera, ref fFrameRate));
            Console.WriteLine("  " + fFrameRate + " frames a second; " + frames + " so far");

            Step(USB_SetDoAE(hCamera, true, 100, autoCallBack, 1));
            Step(USB_SetDoAWB(hCamera, true, 0, autoCallBack, 2));

            // Three bytes a pixel for the RGB frame and one for the raw frame; at 640 by 480 that
            // is 921600 and 307200 bytes.
            IntPtr pDest = Marshal.AllocHGlobal(capInfo.Width * capInfo.Height * 3);
            capInfo.pBuffer = Marshal.AllocHGlobal(capInfo.Width * capInfo.Height);
            Step(USB_GetRgbFrameToBmp(hCamera, ref capInfo, pDest, dir + "/frame.bmp", true));
            Step(USB_GetRgbFrameToJpeg(hCamera, ref capInfo, pDest, dir + "/frame.jpg", 90));
            Step(USB_GetRawFrame(hCamera, ref capInfo));
            Step(USB_GetRawFrameToBmp(hCamera, ref capInfo, dir + "/raw.bmp"));
            Marshal.FreeHGlobal(pDest);
            Marshal.FreeHGlobal(capInfo.pBuffer);
            // Recording needs a running preview, so it sits between StartView and StopView; the
            // sleep makes it about one second long.
            Step(USB_CaptureToAvi(hCamera, true, dir + "/video.avi"));
            Thread.Sleep(1000);
            Step(USB_CaptureToAvi(hCamera, false, null));

            Step(USB_StopView(hCamera));
            Step(USB_Uninitialize(hCamera));
            return 0;
        }
    }
}
