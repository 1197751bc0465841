/*
 * Derives results from the ordered events of a recording session. SplitClips builds clip segments
 * with paused time cut out, GetTotalTime sums the recorded spans, and the last two methods format
 * that total as a clock time. Entries are expected in ascending time order, since all differences
 * are unsigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    /// <summary>
    /// Ez tart nyilván a felvétel alatti A-V vágatok tartalmát 
    /// </summary>
    internal class RecordSelectedInfoList : List<RecordSelectedInfo>
    {
        /// <summary>
        /// Szünetek kivágásával vágatok előállítására alkalmas
        /// </summary>
        public List<SelectedInfo> SplitClips()
        {
            List<SelectedInfo> selectList = new List<SelectedInfo>();

            // An empty list throws here; the first entry's time is the origin that clip begin
            // times are measured from.
            ulong begin = this[0].Time;
            ulong clipPausedTime = 0;

            for (int i = 1, ie = this.Count(); i < ie; i++)
            {
                // Each span from entry i-1 to entry i is classed by the state at its start, so the
                // last entry only closes a span.
                switch (this[i - 1].State)
                {
                    case RecordSelectedInfo.RecordState.pause:
                    case RecordSelectedInfo.RecordState.pausing:
                        clipPausedTime += this[i].Time - this[i - 1].Time;
                        break;
                    case RecordSelectedInfo.RecordState.begin:
                    case RecordSelectedInfo.RecordState.continued:
                    case RecordSelectedInfo.RecordState.recording:
                        SelectedInfo selInfo = new SelectedInfo();
                        // Example: begin@1000, pause@3000, continued@5000, stop@6000 on one file
                        // give 0+2000, then 2000 paused, then 5000-2000-1000 = 2000 for 1000 ms.
                        selInfo.BeginTime = this[i - 1].Time - clipPausedTime - begin;
                        selInfo.Duration = this[i].Time - this[i - 1].Time;
                        selInfo.FilePath = this[i - 1].FilePath;
                        selInfo.IsAudioDisabled = this[i - 1].IsAudioDisabled;
                        // A segment on the same file that starts where the previous one ends is
                        // merged into it, so the example above yields one clip: 0 for 3000.
                        if (selectList.Count > 0 && selectList[selectList.Count - 1].FilePath == selInfo.FilePath 
                            && selectList[selectList.Count - 1].BeginTime + selectList[selectList.Count - 1].Duration == selInfo.BeginTime
                            )
                        {
                            selInfo.BeginTime = selectList[selectList.Count - 1].BeginTime;
                            selInfo.Duration = selectList[selectList.Count - 1].Duration + selInfo.Duration;
                            selectList.RemoveAt(selectList.Count - 1);
                        }
                        selectList.Add(selInfo);
                        break;
                    case RecordSelectedInfo.RecordState.stop:
                    // Spans after stop add neither a clip nor paused time, so a gap after stop
                    // still moves later begin times forward.
                    default:
                        break;
                }
            }
            return selectList;
        }

        /// <summary>
        /// A clipek összhossza
        /// </summary>
        /// <returns>ms</returns>
        public ulong GetTotalTime()
        {
            ulong totalTime = 0;
            ulong beginTime = 0;
            bool bStart = false;
            // A span opens at begin or continued and closes at the next pause or stop, e.g. the
            // events above total 2000+1000 = 3000.
            foreach (var item in this)
            {
                switch (item.State)
                {
                    case RecordSelectedInfo.RecordState.begin:
                    case RecordSelectedInfo.RecordState.continued:
                        bStart = true;
                        beginTime = item.Time;
                        break;
                    case RecordSelectedInfo.RecordState.pause:
                    case RecordSelectedInfo.RecordState.stop:
                        if (bStart)
                        {
                            if(item.Time > beginTime)
                            {
                                totalTime += item.Time - beginTime;
                            }
                            bStart = false;
                        }
                        break;
                    case RecordSelectedInfo.RecordState.recording:
                    case RecordSelectedInfo.RecordState.pausing:
                    default:
                        break;
                }
            }
            return totalTime;
        }

        public DateTime GetDateTime()
        {

            ulong totalTime = GetTotalTime();

            // Builds a DateTime from midnight of year 1 plus the total split into parts, e.g.
            // 3,725,500 ms gives 01:02:05.500.
            DateTime dateTime = new DateTime();
            dateTime = dateTime.AddHours(totalTime / (3600*1000));
            dateTime = dateTime.AddMinutes((totalTime % (3600 * 1000))/(60*1000));
            dateTime = dateTime.AddSeconds((totalTime % (60 * 1000))/1000);
            return dateTime.AddMilliseconds(totalTime % 1000);
        }

        public string ToShortDateString()
        {
            DateTime dt = GetDateTime();
            // Prints only hours, minutes and seconds, so milliseconds and any whole days are
            // dropped.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", dt.Hour, dt.Minute, dt.Second);
        }

    }

}
