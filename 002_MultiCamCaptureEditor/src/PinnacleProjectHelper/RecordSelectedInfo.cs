/*
 * One timestamped recorder event: the active file, the state reached, its time and whether audio
 * was off. RecordSelectedInfoList turns ordered runs of these into clips and totals.
 */
namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    // a hangosított felvételből lesz
    // vágat/jelenet
    internal struct RecordSelectedInfo
    {
        public string FilePath;

        public RecordState State;

        /// <summary>
        /// Treated as milliseconds by the list's total and clock-format helpers.
        /// </summary>
        public ulong Time;

        public bool IsAudioDisabled;

        public enum RecordState
        {
            begin,
            recording,
            pause,
            pausing,
            continued ,
            stop
        }

        public RecordSelectedInfo(string fileName, RecordState state, ulong time, bool bAudioDisabled)
        {
            FilePath = fileName;
            State = state;
            Time = time;
            IsAudioDisabled = bAudioDisabled;
        }
    }
}
