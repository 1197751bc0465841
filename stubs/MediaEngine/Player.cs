// Stand-in for the native engine's timeline player: a thread that steps through the document at
// the timeline frame rate, asks the host to refresh the document at each position, renders each
// track's frame and hands the frames to the host, ending with end-of-stream at the stop position.
// It outputs no sound; volume and mute are kept as state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MCEmediaKernel
{
    public unsafe delegate void MCERefreshCallback(bool bIsPreview, UInt64 nPos, IMCEDocument* pDoc);

    /// <summary>Takes one reference of every frame (ISampleBuffer*) in the map.</summary>
    public delegate bool MCEDeliverCallback(Dictionary<ulong, IntPtr> frames, bool bIsEndOfStream, bool bIsPreview, bool bIsSeek);

    class PlayerState
    {
        public bool Preview;
        public MCERefreshCallback Refresh;
        public MCEDeliverCallback Deliver;
        public IntPtr Document;
        public IntPtr AudioDocument;
        public double Position;
        public double StopPosition;
        public double FrameRate;
        public int Volume;
        public bool Paused;
        public bool Muted;
        public bool SeekOnce;
        public volatile bool Stopping;
        public Thread Thread;
    }

    public static unsafe class MCEplayer
    {
        public static void* MCEPlayerCreate(bool bIsPreview, MCERefreshCallback refresh, MCEDeliverCallback deliver)
        {
            return Native.Keep(new PlayerState { Preview = bIsPreview, Refresh = refresh, Deliver = deliver }).ToPointer();
        }

        /// <summary>Positions are in 100-ns units. A null audio document plays no sound.</summary>
        public static void MCEPlayerStart(void* player, IMCEDocument* pDoc, IMCEDocument* pAudioDoc, UInt64 start, UInt64 stop, double frameRate)
        {
            MCEPlayerStop(player);
            PlayerState state = State(player);
            state.Document = (IntPtr)pDoc;
            state.AudioDocument = (IntPtr)pAudioDoc;
            state.Position = start / 1e7;
            state.StopPosition = stop / 1e7;
            state.FrameRate = frameRate;
            state.Paused = false;
            state.Stopping = false;
            state.Thread = new Thread(() => Run(state)) { IsBackground = true };
            state.Thread.Start();
        }

        static void Run(PlayerState state)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (long step = 1; !state.Stopping; step++)
            {
                if (!state.Paused)
                {
                    state.Deliver(RenderAt(state, state.Position), false, state.Preview, false);
                    state.Position += 1.0 / state.FrameRate;
                    if (state.Position >= state.StopPosition)
                    {
                        state.Deliver(new Dictionary<ulong, IntPtr>(), true, state.Preview, false);
                        return;
                    }
                }
                int wait = (int)(step * 1000 / state.FrameRate - clock.ElapsedMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }

        static Dictionary<ulong, IntPtr> RenderAt(PlayerState state, double pos)
        {
            IMCEDocument* doc = (IMCEDocument*)state.Document;
            state.Refresh(state.Preview, (UInt64)(pos * 1e7), doc);
            return MCEDocument.Render(doc, pos);
        }

        public static void MCEPlayerSetVolume(void* player, int nDB)
        {
            State(player).Volume = nDB;
        }

        public static void MCEPlayerPause(void* player, bool bMute)
        {
            PlayerState state = State(player);
            state.Paused = true;
            state.Muted = bMute;
        }

        public static void MCEPlayerResume(void* player, UInt64 pos, bool bMute)
        {
            PlayerState state = State(player);
            state.Position = pos / 1e7;
            state.Muted = bMute;
            state.Paused = false;
        }

        public static void MCEPlayerStopAudio(void* player)
        {
            State(player).AudioDocument = IntPtr.Zero;
        }

        /// <summary>Stops the thread and waits for it, unless called from the thread itself.</summary>
        public static void MCEPlayerStop(void* player)
        {
            PlayerState state = State(player);
            state.Stopping = true;
            Thread thread = state.Thread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        /// <summary>Asks the thread to stop without waiting; safe inside the deliver callback.</summary>
        public static void MCEPlayerStopAsync(void* player)
        {
            State(player).Stopping = true;
        }

        /// <summary>Prepares seeking on the document; with bSeekOnce only the next seek delivers.</summary>
        public static void MCEPlayerSeekBegin(void* player, IMCEDocument* pDoc, IMCEDocument* pAudioDoc, bool bSeekOnce)
        {
            MCEPlayerStop(player);
            PlayerState state = State(player);
            state.Document = (IntPtr)pDoc;
            state.AudioDocument = (IntPtr)pAudioDoc;
            state.SeekOnce = bSeekOnce;
            state.Stopping = false;
        }

        /// <summary>Delivers the frames at pos (100-ns units) as a seek.</summary>
        public static void MCEPlayerSeek(void* player, UInt64 pos)
        {
            PlayerState state = State(player);
            if (state.Document == IntPtr.Zero || state.Stopping)
                return;
            state.Position = pos / 1e7;
            state.Deliver(RenderAt(state, state.Position), false, state.Preview, true);
            if (state.SeekOnce)
                state.Stopping = true;
        }

        static PlayerState State(void* player)
        {
            return Native.Get<PlayerState>((IntPtr)player);
        }
    }
}
