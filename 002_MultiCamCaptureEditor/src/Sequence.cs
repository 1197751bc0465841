/*
 * Holds an ordered list of tracks for a document plus the current clip selection, and answers
 * lookups over them. Tracks are added either by type rules, with PIP tracks grouped after the last
 * PIP and title tracks before the keystroke track, or at an explicit index. Numbered track types
 * get the smallest free number appended to their name. The list order is what is saved to and read
 * back from XML. GetReproduction builds a deep copy for undo snapshots, remapping clip links,
 * source tracks and the selection onto the copies by id.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Xml;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.Controls.Settings;

using MultiCamCaptureEditor.PinnacleProjectHelper;
namespace MultiCamCaptureEditor
{
    public class Sequence : DocObject
    {
        /// <summary>
        /// Order is significant: GetMultTrackClipInterval reads index 0 as the main track, and
        /// GetReproduction relies on copies keeping the same indexes.
        /// </summary>
        List<Track> _trackList;
        /// <summary>
        /// The single selected clip; RemoveTrack clears it when its track goes away, and
        /// GetReproduction maps it to the copied clip with the same id.
        /// </summary>
        Clip clipSeleted;

        public List<Clip> ClipSeletedList = new List<Clip>();//进去剪辑之前的历史记录

        public Sequence()
        {
            _trackList = new List<Track>(); 
        }

        public List<TrackClipSourceInfo> GetSourceList()
        {
            var res = new List<TrackClipSourceInfo>();
            if (_trackList == null)
                return res;
            foreach (var track in _trackList)
            {
                // Relies on the enum's numeric order: only types strictly between Title and
                // Keystroke are kept.
                if (track.Type <= Track.TrackType.Title
                    || track.Type >= Track.TrackType.Keystroke)
                    continue;

                // Only tracks holding exactly one clip are listed; empty tracks and tracks with
                // several clips are skipped.
                if (track.GetClipCount() != 1)
                    continue;

					var firstClip = track.GetClip(0);
                // The clip's source GUID is resolved in the database; a record that no longer
                // exists drops the track from the result.
                var record = DBManager.GetRecordFromGUID(firstClip.Source.RecordID);
                if (record == null)
                {
                    continue;
                }

                var item = new TrackClipSourceInfo()
                {
                    ClipIn = firstClip.ClipIn,
                    FullPath = record.GetFullFileName(),
                    Type = track.Type
                };
                res.Add(item);
            }

            return res;
        }

        public int GetTrackCount()
        {
            return _trackList.Count;
        }

			public int GetVideoTrackCount()
			{
				return _trackList.Where(c => c.Type == Track.TrackType.Video).Count();
			}

        /// <summary>
        /// Out-of-range indexes, including any index on an empty list, return null instead of
        /// throwing.
        /// </summary>
        public Track GetTrack(int index)
        {
            if (index < 0 || index >= _trackList.Count)
                return null;

            return _trackList[index];
        }

        /// <summary>
        /// This and GetKeystrokeTrack return the first track of the type, or null when there is
        /// none.
        /// </summary>
        public Track GetTitleTrack()
        {
            return _trackList.FirstOrDefault<Track>(item => item.Type == Track.TrackType.Title);
        }

        public Track GetKeystrokeTrack()
        {
            return _trackList.Find(item => item.Type == Track.TrackType.Keystroke);
        } 

        public Track GetTrack(ulong id)
        {
            return _trackList.Find(c => c.Id == id);
        }

        /// <summary>
        /// Looks only at the last clip of each track and keeps the one ending latest; the
        /// comparison is strict and starts from 0, so ties keep the earlier track and null comes
        /// back when no clip ends after 0.
        /// </summary>
        public Clip GetLastClip()
        {
            double maxTime = 0;
            Clip lastClip = null;
            foreach (var track in _trackList)
            {
                int count = track.GetClipCount();
                if (count > 0)
                {
                    Clip clip = track.GetClip(count - 1);
                    if (clip.ClipOut > maxTime)
                    {
                        maxTime = clip.ClipOut;
                        lastClip = clip;
                    }

                }
            }
            return lastClip;
        }

        public int GetTrackIndex(ulong id)
        {
            for (int i = 0; i < _trackList.Count; i++)
            {
                var track = _trackList[i];
                if (track.Id == id)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns false when no track has this id. Clearing the selection first keeps clipSeleted
        /// from pointing into a track that is no longer in the sequence.
        /// </summary>
        public bool RemoveTrack(ulong id)
        {
            var doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

            Track track = _trackList.Find(c => c.Id == id);

            if (track == null)
            {
                return false;
            }

            if (clipSeleted?.ClipTrack.Id == id)
            {
                clipSeleted = null;
            }

            _trackList.Remove(track);

            return true;
        }

        public void AddTrack(Track.TrackType type, string name = null)
        {
            Track track = Track.GenerateTrack(type);
            if (name == null)
            {
                track.Name = GetTrackName(track.Type);
            }
            else
            {
                track.Name = name;
            }
            // PIP tracks stay together: with [MultiCam, PIP, Keystroke] the last PIP is at 1, so
            // the new one goes to 2, giving [MultiCam, PIP, PIP, Keystroke]. With no PIP yet it
            // goes to index 1, which needs at least one existing track, as List.Insert at 1 throws
            // on an empty list.
            if (type == Track.TrackType.PIP)
            {
                int insertIndex = _trackList.FindLastIndex(item => item.Type == Track.TrackType.PIP);
                if (insertIndex == -1) //没有找到，就在多机位轨道下添加
                    _trackList.Insert(1, track);
                else if (insertIndex == _trackList.Count - 1)//如果新建的是最后一条，直接增加，不需要插入
                    _trackList.Add(track);
                else
                    _trackList.Insert(insertIndex + 1, track);
            }
            else
            {
                _trackList.Add(track);
            }

        }

        /// <summary>
        /// Inserts the title track directly before the first Keystroke track; with no Keystroke
        /// track the loop inserts nothing. The preview is told to add its title camera either way,
        /// and the track is returned.
        /// </summary>
        public Track AddTitleTrack()
        {
            Track track = Track.GenerateTrack(Track.TrackType.Title);
            track.Name = GetTrackName(track.Type);
            for (int i = 0; i < _trackList.Count; i++)
            {
                if (_trackList[i].Type == Track.TrackType.Keystroke)
                {
                    _trackList.Insert(i, track);
                    break;
                }
            }

            PreviewControl._previewControl.AddTitleCamera();
            return track;
        }

        /// <summary>
        /// Tries baseName plus " 1", " 2" and so on, returning the first name no track has: with "X
        /// 1" and "X 3" present it returns "X 2".
        /// </summary>
        string GetTrackName(string baseName)
        {
            int tempIndex = 1;
            while (true)
            {
                string tempName = baseName + " " + tempIndex;
                if (IsValidTrackName(tempName))
                    return tempName;
                tempIndex++;
            }
        }

        /// <summary>
        /// MultiCam, Title and Keystroke tracks get the plain translated name with no number, so
        /// their names can repeat; the other listed types get a numbered name from the overload
        /// above. A type not in the switch gets an empty name.
        /// </summary>
        string GetTrackName(Track.TrackType type)
        {
            string trackName = "";
            switch (type)
            {
                case Track.TrackType.MultiCam:
                    trackName = StringTranslator.GetString("Main_TrackName");
                    break;
                case Track.TrackType.PIP:
                    trackName =  GetTrackName(StringTranslator.GetString("PIP_TrackName"));
                    break;
                case Track.TrackType.Title:
                    trackName = StringTranslator.GetString("Title_TrackName");
                    break;

                case Track.TrackType.Video:
                    trackName = GetTrackName(StringTranslator.GetString("Video_TrackName"));
                    break;
                case Track.TrackType.Audio:
                    trackName = GetTrackName(StringTranslator.GetString("Audio_TrackName"));
                    break;
                case Track.TrackType.ScreenCapture:
                    trackName = GetTrackName(StringTranslator.GetString("ScreenCapture_TrackName"));
                    break;
                case Track.TrackType.Camera:
                    trackName = GetTrackName(StringTranslator.GetString("Camera_TrackName"));
                    break;
                case Track.TrackType.Picture:
                    trackName = GetTrackName(StringTranslator.GetString("Image_TrackName"));
                    break;
                case Track.TrackType.Microphone:
                    trackName = GetTrackName(StringTranslator.GetString("Microphone_TrackName"));
                    break;
                case Track.TrackType.Keystroke:
                    trackName = StringTranslator.GetString("Keystroke_TrackName");
                    break;
            }

            return trackName;
        }

        /// <summary>
        /// Case-sensitive exact comparison against every track name.
        /// </summary>
        bool IsValidTrackName(string name)
        {
            foreach (var track in _trackList)
            {
                if (track.Name == name)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Always overwrites any existing name, then places the track by the same PIP rule as
        /// AddTrack(type, name).
        /// </summary>
        public void AddTrack(Track track)
        {
            track.Name = GetTrackName(track.Type);
            if (track.Type == Track.TrackType.PIP)
            {
                int insertIndex = _trackList.FindLastIndex(item => item.Type == Track.TrackType.PIP);
                if (insertIndex == -1) //没有找到，就在多机位轨道下添加
                    _trackList.Insert(1, track);
                else if (insertIndex == _trackList.Count - 1)//如果新建的是最后一条，直接增加，不需要插入
                    _trackList.Add(track);
                else
                    _trackList.Insert(insertIndex + 1, track);
            }
            else
            {
                _trackList.Add(track);
            }
        }

        /// <summary>
        /// Inserts at exactly index with no PIP grouping and keeps the name unless needSetName is
        /// true; index must lie between 0 and the track count, or List.Insert throws.
        /// </summary>
        public void AddTrack(Track track, int index, bool needSetName = false)
        {
            if (needSetName)
            {
                track.Name = GetTrackName(track.Type);
            }

            _trackList.Insert(index, track);
        }

        /// <summary>
        /// Orders tracks by the numeric value of their type; List.Sort is not stable, so tracks of
        /// equal type may change order.
        /// </summary>
        void _Sort()
        {
            _trackList.Sort((first, second) =>
            {
                return Math.Sign((int)first.Type - (int)second.Type);
            });
        }

        public int IndexOfTrack(Track track)
        {
            int index = _trackList.IndexOf(track);
            return index;
        }

        public Clip ClipSeleted {
            get
            {
                return clipSeleted;
            }
            set
            {
                clipSeleted = value;
            }
        }

        /// <summary>
        /// A time span on the timeline; Move is carried along but not used by the range checks.
        /// </summary>
        public struct Range
        {
            public double clipIn;
            public double clipOut;
            public double Move;
            public Range(double clipin, double clipout)
            {
                clipIn = clipin;
                clipOut = clipout;
                Move = 0;

            }
            public Range(double clipin, double clipout, double move)
            {
                clipIn = clipin;
                clipOut = clipout;
                Move = move;
            }

            /// <summary>
            /// True only if the whole span fits, with both ends inclusive: for Range(2, 5), (2, 5)
            /// is inside and (1, 3) is not.
            /// </summary>
            public bool IsInRange(double leftTime, double rightTime)
            {
                if (leftTime >= clipIn && rightTime <= clipOut)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public bool IsInRange(double time)
            {
                if (time >= clipIn && time <= clipOut)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Matches by clip id rather than reference, so copies made by GetReproduction still count
        /// as selected.
        /// </summary>
        public bool IsSeletedListClip(ulong id)
        {
            foreach(Clip item in ClipSeletedList)
            {
                if(item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Walks track 0 and merges each chain of linked clips into one Range from the first clip's
        /// ClipIn to the last linked clip's ClipOut. Example: A 0-3 linked to B 3-7, then unlinked
        /// C 9-10, gives (0, 7) and (9, 10). Results are appended without clearing the list, and
        /// track 0 must exist.
        /// </summary>
        public void GetMultTrackClipInterval(ref List<Range> list)
        {
            var track = GetTrack(0);
            for (int index = 0; index < track.GetClipCount();)
            {
                Clip clip = track.GetClip(index);
                Range item = new Range(clip.ClipIn, clip.ClipOut);
                ulong curId = clip.Id;

                while (track.IsLinkNextClip(curId))
                {
                    var tempIndex = track.GetClipIndex(curId);
                    var nextClip = track.GetClip(tempIndex + 1);
                    curId = nextClip.Id;
                    item.clipOut = nextClip.ClipOut;
                }

                // Jumping past the last clip of the chain keeps linked clips from starting ranges
                // of their own.
                index = track.GetClipIndex(curId) + 1;

                list.Add(item);
            }
        }

        /// <summary>
        /// Returns the smallest positive number no track uses as LinkNumber: with 1 and 2 taken it
        /// returns 3. Each candidate is checked against every track.
        /// </summary>
        public ulong GetLinkNumber()
        {
            ulong value = 1;
            while (true)
            {
                if (IsValidLinkNumber(value))
                    return value;
                value++;
            }
        }

        bool IsValidLinkNumber(ulong value)
        {
            foreach (var track in _trackList)
            {
                if (track.LinkNumber == value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same search over the AudioSyncId of every clip in every track: with 1 and 3 used it
        /// returns 2.
        /// </summary>
        public ulong GetAudioSyncId()
        {
            ulong value = 1;
            while (true)
            {
                if (IsValidAudioSyncId(value))
                    return value;
                value++;
            }
        }

        bool IsValidAudioSyncId(ulong value)
        {
            foreach (var track in _trackList)
            {
                foreach (var clip in track.Clips)
                {
                    if (clip.AudioSyncId == value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region DocObject
        /// <summary>
        /// Only child elements that DocObject.Load turns into a Track are kept, appended in file
        /// order with no renaming or PIP placement; anything else is ignored, and the method always
        /// returns true.
        /// </summary>
        public override bool Load(XmlElement ele)
        {

            if (ele.ChildNodes.Count != 0)
            {
                foreach (XmlNode itemNode in ele.ChildNodes)
                {
                    XmlElement item = itemNode as XmlElement;
                    DocObject obj;
                    if (DocObject.Load(item, out obj))
                    {
                        if (obj is Track)
                        {
                            _trackList.Add(obj as Track);
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Tracks are written in list order under a new Sequence element, which is appended to
        /// parent only after every track is stored, so a failing track leaves parent unchanged and
        /// returns false.
        /// </summary>
        public override bool Store(XmlDocument doc, XmlElement parent)
        {
            var seqEle = doc.CreateElement("Sequence");
            foreach (Track track in _trackList)
            {
                if (!track.Store(doc, seqEle))
                    return false;
            }

            parent.AppendChild(seqEle);

            return true;
        }
        #endregion

        /// <summary>
        /// Deep copy for undo snapshots: tracks are copied first, then clips are rebuilt track by
        /// track with each clip type's copy constructor.
        /// </summary>
        public Sequence GetReproduction()
        {
            Sequence sequence = new Sequence();
            for (int i = 0; i < _trackList.Count; i++)
            {
                Track track = Track.CopyTrack(_trackList[i]);
                // Copied tracks must land at the same indexes as the originals, because clips
                // below are placed by index i; they keep their names.
                sequence.AddTrack(track, i);

            }

            // needAdd carries over to the next clip: it is set when a transition has a right
            // neighbour, and the next copied clip is then joined to that transition.
            bool needAdd = false;
            for (int i = 0; i < _trackList.Count; i++)
            {
                for (int j = 0; j < _trackList[i].Clips.Count; j++)
                {
                    Clip clip = null;
                    if (_trackList[i].Clips[j].Type == Clip.ClipType.Title)
                    {
                        clip = new TitleClip(_trackList[i].Clips[j] as TitleClip);
                    }
                    else if (_trackList[i].Clips[j].Type == Clip.ClipType.Keystroke)
                    {
                        clip = new KeystrokeClip(_trackList[i].Clips[j] as KeystrokeClip);
                    }
                    else if (_trackList[i].Clips[j].Type == Clip.ClipType.Transition)
                    {
                        clip = new TxClip(_trackList[i].Clips[j]);
                    }
                    else
                    {
                        clip = new Clip(_trackList[i].Clips[j], true);
                    }
                    // The copy keeps the original id so links, source tracks and the selection can
                    // be matched between the two sequences.
                    clip.Id = _trackList[i].Clips[j].Id;
                    clip.ClipTrack = sequence._trackList[i];
                    if (_trackList[i].Clips[j].SourceTrack != null)
                    {
                        // SourceTrack is remapped by id to the copied track, so the snapshot does
                        // not refer back into the live sequence.
                        clip.SourceTrack = sequence.GetTrack(_trackList[i].Clips[j].SourceTrack.Id);
                    }

                    // Index j - 1 of the copied track is taken to be the previous clip's copy,
                    // which is why each copy is appended only at the end of this iteration.
                    if(needAdd)
                    {
                        clip.LeftTxClip = sequence._trackList[i].Clips[j-1];
                        (sequence._trackList[i].Clips[j - 1] as TxClip).RightClip = clip;
                        needAdd = false;
                    }
                    if (clip.Type == Clip.ClipType.Transition)
                    {
                        // The transition's item model is copied too, and its left link goes to the
                        // copy just before it.
                        var ele = _trackList[i].Clips[j] as TxClip;
                        (clip as TxClip).TxItem = new TxItemModel(ele.TxItem);
                        if(ele.LeftClip != null)
                        {
                            (clip as TxClip).LeftClip = sequence._trackList[i].Clips[j - 1];
                            sequence._trackList[i].Clips[j - 1].RightTxClip = clip;
                        }
                        if(ele.RightClip != null)
                        { 
                            needAdd = true;
                        }
                    }
                    // Selection is remapped by id onto the copies, for the single selected clip
                    // and for each clip in ClipSeletedList.
                    if (ClipSeleted != null && clip.Id == ClipSeleted.Id)
                    {
                        sequence.ClipSeleted = clip;
                    }

                    if(ClipSeletedList.Count>0)
                    { 
                        foreach (Clip item in ClipSeletedList)
                        {
                            if (clip.Id == item.Id)
                            { 
                                sequence.ClipSeletedList.Add(clip);
                                break;
                            } 
                        }
                    }
                    sequence._trackList[i].Clips.Add(clip);
                }
            }

            return sequence;
        }
    }
}
