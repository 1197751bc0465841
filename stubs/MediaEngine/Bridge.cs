// Stand-in for the native preview bridge that hands the composed program picture to other
// applications; it holds a reference to the latest frame it was sent.
using System;

class BridgeState
{
    public int Width;
    public int Height;
    public double FrameRate;
    public IntPtr Frame;
}

public static unsafe class MCEPreview
{
    public static void* CreateBridge(int width, int height, double frameRate)
    {
        return Native.Keep(new BridgeState { Width = width, Height = height, FrameRate = frameRate }).ToPointer();
    }

    public static void SendSampleBuffer(void* bridge, ISampleBuffer* sample)
    {
        BridgeState state = Native.Get<BridgeState>((IntPtr)bridge);
        if (state == null || sample == null)
            return;
        MCESample.Release((ISampleBuffer*)state.Frame);
        MCESample.AddRef(sample);
        state.Frame = (IntPtr)sample;
    }

    public static void StopBridge(void* bridge)
    {
        BridgeState state = Native.Get<BridgeState>((IntPtr)bridge);
        MCESample.Release((ISampleBuffer*)state.Frame);
        Native.Free((IntPtr)bridge);
    }
}
