// Stand-in for the native engine's recorder: a camera recording writes a stand-in video file
// (see Decoder.cs) holding the camera's size, frame rate, colour, whether a microphone was
// recorded with it and the length; a microphone alone writes a silent PCM .wav file. Times are
// in milliseconds; paused time does not count.
using System;

namespace Recorder
{
    class RecorderState
    {
        public string Path;
        public int Width;
        public int Height;
        public double FrameRate;
        public uint Color;
        public bool HasVideo;
        public bool HasAudio;
        public ulong Start;
        public ulong PausedAt;
        public ulong PausedTotal;
    }

    public static unsafe class RecordManager
    {
        public static global::RecordManager* Create(string path, Camera* camera, Microphone* microphone, UInt64 startTime)
        {
            RecorderState state = new RecorderState { Path = path, HasVideo = camera != null, HasAudio = microphone != null, Start = startTime };
            if (camera != null)
            {
                state.Width = camera->Width;
                state.Height = camera->Height;
                state.FrameRate = camera->Value[MCEDevice.PropFrameRate];
                state.Color = camera->Color;
                Write(state, 0);
            }
            global::RecordManager* recorder = Native.New<global::RecordManager>();
            recorder->State = Native.Keep(state);
            return recorder;
        }

        public static void Pause(global::RecordManager* recorder, UInt64 uTime, bool bPause)
        {
            RecorderState state = Native.Get<RecorderState>(recorder->State);
            if (bPause && state.PausedAt == 0)
                state.PausedAt = uTime;
            else if (!bPause && state.PausedAt != 0)
            {
                state.PausedTotal += uTime - state.PausedAt;
                state.PausedAt = 0;
            }
        }

        public static void Stop(global::RecordManager* recorder, UInt64 dTime)
        {
            RecorderState state = Native.Get<RecorderState>(recorder->State);
            Pause(recorder, dTime, false);
            Write(state, dTime > state.Start ? (dTime - state.Start - state.PausedTotal) / 1000.0 : 0);
        }

        public static string GetPath(global::RecordManager* recorder)
        {
            return Native.Get<RecorderState>(recorder->State).Path;
        }

        public static void Release(global::RecordManager* recorder)
        {
            Native.Free(recorder->State);
            System.Runtime.InteropServices.NativeMemory.Free(recorder);
        }

        static void Write(RecorderState state, double duration)
        {
            if (state.HasVideo)
                MCEMediaFile.WriteVideo(state.Path, state.Width, state.Height, state.FrameRate, duration, state.HasAudio, state.Color);
            else
                MCEMediaFile.WriteWave(state.Path, duration);
        }
    }
}
