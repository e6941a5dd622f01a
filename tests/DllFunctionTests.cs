/*
 * Exercises each exported call on camera 0, a 130 model, checking status codes, pixel bytes and
 * file sizes. xUnit builds a fresh instance per test, so the constructor opens the camera for
 * every test and refills hCamera and capInfo; many assertions add several statuses and expect a
 * sum of 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using USBSDK_CMOS_Demo;
using Xunit;
using static USBSDK_CMOS_Demo.DllFunction;

// Each job through DllFunction and the stand-in's camera 0, a 130.
public class DllFunctionTests
{
    const int NoCamera = 1, NullHandle = 2, NullPointer = 3, BadParameter = 4, NoFile = 5, NotViewing = 6, Viewing = 7;
    static readonly string dir = Directory.CreateTempSubdirectory().FullName;
    IntPtr hCamera;
    CapInfoStruct capInfo;

    public DllFunctionTests()
    {
        Assert.Equal(0, Open(0));
    }

    int Open(int index)
    {
        return USB_Initialize(null, ref index, ref capInfo, ref hCamera);
    }

    int StartView()
    {
        return USB_StartView(hCamera, "Preview", 0, 0, 0, 640, 480, IntPtr.Zero, IntPtr.Zero);
    }

    byte[] Grab()
    {
        byte[] frame = new byte[capInfo.Width * capInfo.Height * 3];
        IntPtr pDest = Marshal.AllocHGlobal(frame.Length);
        Assert.Equal(0, USB_GetRgbFrameToBmp(hCamera, ref capInfo, pDest, null, false));
        Marshal.Copy(pDest, frame, 0, frame.Length);
        Marshal.FreeHGlobal(pDest);
        return frame;
    }

    [Fact]
    public void OpensAndClosesACameraByIndex()
    {
        Assert.Equal(0, USB_Uninitialize(hCamera));
        // With two devices reported, index 2 is past the last and finds no camera.
        Assert.Equal(NoCamera, Open(2));
        Assert.Equal(NullHandle, USB_Uninitialize(IntPtr.Zero));
    }

    [Fact]
    public void IdentifiesTheCameraAndItsTable()
    {
        int num = 0;
        CAMERA camType = 0;
        IntPtr pName = Marshal.AllocHGlobal(256);
        Assert.Equal(0, USB_GetTotalDeviceNum(hCamera, ref num) + USB_GetFriendlyName(hCamera, pName) + USB_GetDeviceType(hCamera, ref camType));
        // Opening fills capInfo with the first size in the model's table.
        Assert.Equal((2, "CMOS 130 stand-in", CAMERA.CAMERA_130, lpszResolution130[0].m_width), (num, Marshal.PtrToStringAuto(pName), camType, capInfo.Width));
        Marshal.FreeHGlobal(pName);
    }

    [Fact]
    public void SetsTheCaptureFormatFromTheTable()
    {
        capInfo.Width = lpszResolution130[1].m_width;
        Assert.Equal(0, USB_SetCapInfo(hCamera, ref capInfo));
        capInfo.Height = 1025;
        // The width from entry 1 alone is accepted, but a height of 1025 is refused.
        Assert.Equal(BadParameter, USB_SetCapInfo(hCamera, ref capInfo));
    }

    [Fact]
    public void PreviewsAtASteadyFrameRate()
    {
        float fFrameRate = 0;
        Assert.Equal(0, StartView());
        Assert.Equal(Viewing, StartView());
        Assert.Equal(0, USB_SetShowVideo(hCamera, true) + USB_SetVideoSize(hCamera, 640, 480) + USB_SetScrollOffset(hCamera, 10, 20) + USB_SetShowAutoMark(hCamera, true));
        Thread.Sleep(500);
        Assert.Equal(0, USB_GetFrameRate(hCamera, ref fFrameRate));
        Assert.InRange(fFrameRate, 5, 11);
        Assert.Equal(0, USB_StopView(hCamera));
        Assert.Equal(NotViewing, USB_StopView(hCamera));
    }

    [Fact]
    public void HandsEachFrameToTheCallback()
    {
        // Sized for the 1280 by 1024 frame the camera opens with, at three bytes a pixel.
        byte[] frame = new byte[1280 * 1024 * 3];
        int frames = 0;
        DL_FRAMECALLBACK frameCallBack = (pFrame, lpContext) =>
        {
            Marshal.Copy(pFrame, frame, 0, frame.Length);
            // The context is 1, so this counts frames; 350 ms of preview must give 2 to 4.
            frames += (int)lpContext;
        };
        Assert.Equal(0, USB_SetFrameCallBack(hCamera, frameCallBack, 1) + StartView());
        Thread.Sleep(350);
        Assert.Equal(0, USB_StopView(hCamera));
        Assert.InRange(frames, 2, 4);
        Assert.Equal(Grab(), frame);
    }

    [Fact]
    public void AdjustsTheImage()
    {
        byte[] plain = Grab();
        // left is the first pixel of row 512 (512 × 1280 × 3 = 1966080) and right the last pixel
        // of that row, 3837 bytes further; a left-right flip swaps them.
        int r = 0, g = 0, b = 0, left = 512 * 1280 * 3, right = left + 1279 * 3;
        Assert.Equal(0, USB_SetContrastValue(hCamera, 50) + USB_SetGainR(hCamera, 16) + USB_SetGainB(hCamera, 64) + USB_SetParamFlip(hCamera, FLIP_MODE.FLIP_LEFTRIGHT)
            + USB_GetGainR(hCamera, ref r) + USB_GetGainG(hCamera, ref g) + USB_GetGainB(hCamera, ref b));
        Assert.Equal((16, 32, 64), (r, g, b));
        byte[] adjusted = Grab();
        // Pixels are B, G, R: blue gain 64 doubles the default 32 and red gain 16 halves it, while
        // green stays at 32.
        Assert.Equal((plain[right] * 2, plain[right + 1], plain[right + 2] / 2), (adjusted[left], adjusted[left + 1], adjusted[left + 2]));
        Assert.Equal(0, USB_SetParamColor(hCamera, COLOR_MODE.COLOR_GRAY));
        adjusted = Grab();
        Assert.Equal((adjusted[left], adjusted[left]), (adjusted[left + 1], adjusted[left + 2]));
        // FLIP_MODE has four members, so 4 is out of range.
        Assert.Equal(BadParameter, USB_SetParamFlip(hCamera, (FLIP_MODE)4));
    }

    [Fact]
    public void RunsAutoExposureAndWhiteBalance()
    {
        int level = 0, r = 0;
        // The context 1000 is added to the level, so a mean level of 60, the target passed, gives
        // 1060, allowing one either side.
        DL_AUTOCALLBACK autoCallBack = (nValue, lpContext) => level = nValue + (int)lpContext;
        Assert.Equal(0, USB_SetDoAE(hCamera, true, 60, autoCallBack, 1000));
        Assert.InRange(level, 1059, 1061);
        Assert.Equal(0, USB_SetGainR(hCamera, 64) + USB_SetDoAWB(hCamera, true, 0, autoCallBack, 0) + USB_GetGainR(hCamera, ref r));
        // White balance pulls the red gain set to 64 back to about 32.
        Assert.InRange(r, 31, 33);
    }

    [Fact]
    public void WritesSnapshots()
    {
        capInfo.pBuffer = Marshal.AllocHGlobal(1280 * 1024);
        IntPtr pDest = Marshal.AllocHGlobal(1280 * 1024 * 3);
        Assert.Equal(0, USB_GetRgbFrameToBmp(hCamera, ref capInfo, pDest, dir + "/rgb.bmp", true) + USB_GetRgbFrameToJpeg(hCamera, ref capInfo, pDest, dir + "/rgb.jpg", 90)
            + USB_GetRawFrame(hCamera, ref capInfo) + USB_GetRawFrameToBmp(hCamera, ref capInfo, dir + "/raw.bmp"));
        // Each file length is a fixed header plus the pixels: three bytes each for RGB, one each
        // for raw.
        Assert.Equal((54 + 1280 * 1024 * 3, 1078 + 1280 * 1024), (new FileInfo(dir + "/rgb.bmp").Length, new FileInfo(dir + "/raw.bmp").Length));
        Assert.Equal(0xD8FF, BitConverter.ToUInt16(File.ReadAllBytes(dir + "/rgb.jpg")));
        // A null destination gives NullPointer; a path in a missing folder gives NoFile.
        Assert.Equal(NullPointer, USB_GetRgbFrameToBmp(hCamera, ref capInfo, IntPtr.Zero, null, false));
        Assert.Equal(NoFile, USB_GetRawFrameToBmp(hCamera, ref capInfo, dir + "/none/raw.bmp"));
        Marshal.FreeHGlobal(pDest);
        Marshal.FreeHGlobal(capInfo.pBuffer);
    }

    [Fact]
    public void RecordsVideoWhilePreviewing()
    {
        string avi = dir + "/video.avi";
        Assert.Equal(NotViewing, USB_CaptureToAvi(hCamera, true, avi));
        capInfo.Width = 640;
        capInfo.Height = 480;
        // The 640 by 480 size is set before previewing so each recorded frame holds 640 × 480 × 3
        // bytes.
        Assert.Equal(0, USB_SetCapInfo(hCamera, ref capInfo) + StartView() + USB_CaptureToAvi(hCamera, true, avi));
        Thread.Sleep(450);
        Assert.Equal(0, USB_CaptureToAvi(hCamera, false, null) + USB_StopView(hCamera));
        // The frame count sits as a 32-bit value at byte 48; 450 ms should hold 3 to 6 frames.
        int frames = BitConverter.ToInt32(File.ReadAllBytes(avi), 48);
        Assert.InRange(frames, 3, 6);
        // Each frame adds its pixel bytes plus 8 to a fixed 224 bytes: one frame gives 224 +
        // 921608 = 921832.
        Assert.Equal(224 + frames * (8 + 640 * 480 * 3), new FileInfo(avi).Length);
    }
}
