/*
 * Turns an editor document into a project XML file whose VFNGDocument root holds an ObjectData
 * section and an ArchiveData section. Init must run first. It sets the SDK XML on the sequence and
 * builds a filtered track from each of the editor's tracks 1 and 0 when that track is a MultiCam
 * or PIP track. It then adds one video track per source and collects in the archive the binary
 * blocks that PIP filters and transitions refer to by memory ID. Save stores the sequence under
 * ObjectData and the archive under ArchiveData, then writes the tree as UTF-16 text to the path
 * given to the constructor. Archive and sequence are created once per instance, so a second call
 * to Init appends a second set of tracks and blocks.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class Document : MCLObject
    {
        /// <summary>
        /// Receives the file info list and the binary blocks that filters and transitions reference
        /// by memory ID; Save writes it under ArchiveData.
        /// </summary>
        private Archive m_Archive = new Archive();
        /// <summary>
        /// Init fills this with tracks, and Save serializes it through Store under ObjectData.
        /// </summary>
        private PinnacleSequence m_Sequence = new PinnacleSequence();

        /// <summary>
        /// Destination path taken from the constructor; it is read only when Save opens the file.
        /// </summary>
        private string m_filePath = string.Empty;

        public Document(string filePath)
        {
            m_filePath = filePath;
        }

        /// <summary>
        /// The whole tree is built in memory first, so a failure in Store or in the archive save
        /// returns false before the file is opened. The writer uses Encoding.Unicode, which is
        /// UTF-16 and agrees with the declared encoding.
        /// </summary>
        public bool Save()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration docType = xmlDoc.CreateXmlDeclaration("1.0", "UTF-16", null);
            XmlElement emVFNGDocument = xmlDoc.CreateElement("VFNGDocument");
            XmlElement emObjectData = xmlDoc.CreateElement("ObjectData");
            XmlElement emArchiveData = xmlDoc.CreateElement("ArchiveData");

            if (!Store(Sequence, xmlDoc, ref emObjectData))
                return false;
            emVFNGDocument.AppendChild(emObjectData);

            if (!m_Archive.Save(xmlDoc, ref emArchiveData))
                return false;
            emVFNGDocument.AppendChild(emArchiveData);

            // The declaration is appended before the root element so it comes first in the output.
            xmlDoc.AppendChild(docType);
            xmlDoc.AppendChild(emVFNGDocument);

            // XmlException and I/O errors from opening or writing the file are turned into false.
            try
            {
                // The false argument means an existing file at the path is overwritten, not
                // appended to.
                using (TextWriter writer = new StreamWriter(m_filePath, false,  System.Text.Encoding.Unicode))
                {
                    xmlDoc.Save(writer);
                }
            }
            catch (XmlException )
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two passes over track.Clips. The first indexes transition clips by their position in the
        /// list. The second builds one SelectedInfo for each non-transition clip that has a file
        /// record, with times in whole milliseconds. A transition directly before a clip moves its
        /// begin earlier and lengthens it by half the transition. A transition directly after
        /// lengthens it by half again. The filled transition map is handed back through transList
        /// so the caller can find each clip's following transition by ClipIndex.
        /// </summary>
        private List<SelectedInfo> GetSelectedInfoFromTrack(MultiCamCaptureEditor.Track track, ref Dictionary<int, MultiCamCaptureEditor.Clip> transList)
        {
            List<SelectedInfo> retList = new List<SelectedInfo>();
            // Replaces whatever dictionary the caller passed in, so the caller always gets a map
            // built from this track alone.
            transList = new Dictionary<int, MultiCamCaptureEditor.Clip>();
            for (int i = 0; i < track.Clips.Count; i++)
            {
                MultiCamCaptureEditor.Clip clip = track.Clips[i];
                if (MultiCamCaptureEditor.Clip.ClipType.Transition == clip.Type)
                {
                    transList[i] = clip;
                }
            }
            for (int i = 0; i < track.Clips.Count; i++)
            {
                MultiCamCaptureEditor.Clip clip = track.Clips[i];
                if (transList.ContainsKey(i))
                    continue;
                SelectedInfo info = new SelectedInfo();
                // Clips without a record, such as black Color clips with no source, are skipped;
                // ClipIndex keeps the position in track.Clips so neighbouring transitions can
                // still be found by index.
                MCCFileRecord record = clip.Source == null ? null : DBManager.GetRecordFromGUID(clip.Source.RecordID);
                if (record != null)
                {
                    info.ClipIndex = i;
                    info.FilePath = record.GetFullFileName();
                    // Audio is disabled unless the track itself is an Audio or Microphone track.
                    info.IsAudioDisabled =  (track.Type != MultiCamCaptureEditor.Track.TrackType.Audio && track.Type != MultiCamCaptureEditor.Track.TrackType.Microphone);
                    // Seconds become milliseconds. Convert.ToUInt32 rounds to the nearest whole
                    // value and throws OverflowException when the result falls outside the
                    // unsigned 32-bit range.
                    info.BeginTime = Convert.ToUInt32(clip.ClipIn * 1000);
                    info.Duration = Convert.ToUInt32(clip.Duration * 1000);
                    // Example: ClipIn 10 s, Duration 5 s, a 2 s transition before and a 1 s
                    // transition after. BeginTime becomes 10000 - 1000 = 9000 and Duration becomes
                    // 5000 + 1000 + 500 = 6500.
                    if (transList.ContainsKey(i - 1))
                    {
                        info.BeginTime -= Convert.ToUInt32(transList[i - 1].Duration / 2 * 1000);
                        info.Duration += Convert.ToUInt32(transList[i - 1].Duration / 2 * 1000);
                    }
                    if (transList.ContainsKey(i + 1))
                    {
                        info.Duration += Convert.ToUInt32(transList[i + 1].Duration / 2 * 1000);
                    }
                    retList.Add(info);
                
                }
            }
            return retList;
        }

        /// <summary>
        /// Call before Save. Uses the end of the last clip on editor track 0 as the mark-out for
        /// every stream. Then converts editor tracks 1 and 0 into filtered tracks and appends one
        /// video track per entry of the sequence's source list.
        /// </summary>
        public void Init(XmlDocument sdkXmlDoc, MultiCamCaptureEditor.Document doc)
        {
            //init Archive
            FileInfoDocument fileInfoDoc = new FileInfoDocument();
            List<TrackClipSourceInfo> sourceList = doc.Sequence.GetSourceList();
            MultiCamCaptureEditor.Track track = doc.Sequence.GetTrack(0);
            DateTime tempTime = new DateTime(0);
            // With an empty track 0, tempTime stays at tick zero and DefaultMarkOut ends up as 0.
            if (track.GetClipCount() != 0)
            {
                MultiCamCaptureEditor.Clip clip = track.GetClip(track.GetClipCount() - 1);              
                tempTime = new DateTime();
                // The end time (ClipIn + Duration) is taken in milliseconds, split into hours,
                // minutes, seconds and milliseconds, then added to a zero DateTime. Example:
                // 3725.5 s gives 3725500 ms, which splits into 1 h, 2 min, 5 s and 500 ms, and the
                // next line recombines it into 3725.5.
                ulong totalmillisecond = Convert.ToUInt32((clip.ClipIn+ clip.Duration) * 1000);
                tempTime = tempTime.AddHours(totalmillisecond / (3600 * 1000));
                tempTime = tempTime.AddMinutes((totalmillisecond % (3600 * 1000)) / (60 * 1000));
                tempTime = tempTime.AddSeconds((totalmillisecond % (60 * 1000)) / 1000);
                tempTime = tempTime.AddMilliseconds(totalmillisecond % 1000);
            }
            double DefaultMarkOut = tempTime.Hour * 3600 + tempTime.Minute * 60 + tempTime.Second + tempTime.Millisecond / 1000.0;

            Archive.Document = fileInfoDoc;

            //init Sequence////////////////////////////////////////////////////////////////
            Sequence.MultiCamSDKDocument = sdkXmlDoc;

            // Track 1 is handled before track 0, so its filtered track is added to
            // Sequence.TrackList ahead of track 0's. A track of any other type adds nothing.
            for (int i = 1; i >= 0; --i)
            {
                track = doc.Sequence.GetTrack(i);
                switch (track.Type)
                {
                    case MultiCamCaptureEditor.Track.TrackType.MultiCam:
                    case MultiCamCaptureEditor.Track.TrackType.PIP:
                        Track filterTrack = new Track();
                        // The name depends on the index, not the type: index 0 is always named
                        // MultiCam-Track and index 1 Pip-Track.
                        filterTrack.TrackName = i == 0 ? "MultiCam-Track" : "Pip-Track";
                        bool hasFilter = false;
                        string memoryid = string.Empty;
                        // Only index 1 gets a filter. Its icon position chooses which property
                        // block ID every clip's filter references. That block is added to the
                        // binary archive once for the track, not once per clip.
                        if (i == 1)
                        {
                            hasFilter = true;

                            switch (track.PIPIconPosition)
                            {
                                case PipIconPosition.UpLeft:
                                    memoryid = BinaryBlock.LeftUpperPropertyID;
                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = BinaryBlock.LeftUpperPropertyID, BlockContent = BinaryBlock.LeftUpperPropertyString });
                                    break;
                                case PipIconPosition.UpRight:
                                    memoryid = BinaryBlock.RightUpperPropertyID;
                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = BinaryBlock.RightUpperPropertyID, BlockContent = BinaryBlock.RightUpperPropertyString });
                                    break;
                                case PipIconPosition.BottomLeft:
                                    memoryid = BinaryBlock.LeftBottomPropertyID;
                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = BinaryBlock.LeftBottomPropertyID, BlockContent = BinaryBlock.LeftBottomPropertyString });
                                    break;  
                                case PipIconPosition.BottomRight:
                                    memoryid = BinaryBlock.RightBottomPropertyID;
                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = BinaryBlock.RightBottomPropertyID, BlockContent = BinaryBlock.RightBottomPropertyString });
                                    break;
                            }
                        }
                        Dictionary<int, MultiCamCaptureEditor.Clip> transList = new Dictionary<int, MultiCamCaptureEditor.Clip>();
                        List<SelectedInfo> selectedInfoList = GetSelectedInfoFromTrack(track, ref transList);
                        foreach (SelectedInfo selectedInfo in selectedInfoList)
                        {
                            if (null != selectedInfo.FilePath)
                            {
                                #region sdkDatasource
                                Clip clip1 = new Clip();
                                StreamSource stream1 = new StreamSource();
                                
                                // Every stream is marked out at the end of the edited sequence,
                                // whatever the clip's own length.
                                stream1.ClipOut = DefaultMarkOut;
                                stream1.SetFile(selectedInfo.FilePath);
                                // Clips built from these tracks use stream track index 0, while
                                // the source tracks built below count from 1.
                                stream1.TrackIndex = 0;
                                stream1.MediaSource = fileInfoDoc.GetFileInfoByPath(selectedInfo.FilePath);
                                clip1.Stream = stream1;
                                // MarkIn and RecIn both take the adjusted begin time, so the clip
                                // keeps its timeline position. With BeginTime 9000 and Duration
                                // 6500 ms, the clip covers 9.0 to 15.5 s.
                                clip1.MarkIn = selectedInfo.BeginTime / 1000.0;
                                clip1.RecIn = selectedInfo.BeginTime / 1000.0;
                                clip1.MarkOut = (selectedInfo.BeginTime + (double)selectedInfo.Duration) / 1000.0;

                                if (hasFilter)
                                    clip1.FilterList.Filters.Add(new Filter()
                                    {
                                        MemoryID = memoryid,
                                        PropertyID = Filter.PropertyEffectID,
                                        PropertyName = "Property"
                                    });
                                // Only a transition directly after the clip is encoded, as its
                                // FadeOut; one before it only affected the timing computed
                                // earlier.
                                if (transList.ContainsKey(selectedInfo.ClipIndex + 1))
                                {
                                    clip1.HasTrans = true;
                                    clip1.TransDur = transList[selectedInfo.ClipIndex+1].Duration;
                                    // The as cast yields null when the transition clip is not a
                                    // TxClip. In that case only HasTrans and TransDur are set.
                                    TxClip txClip = transList[selectedInfo.ClipIndex + 1] as MultiCamCaptureEditor.TxClip;
                                    if (txClip != null && txClip.TxItem !=null)
                                    {
                                        // Matching checks whether the lower-cased effect file name
                                        // contains a given name, tried in the order slide,
                                        // clockwipe, crossfade, fadeinandout. A name matching none
                                        // of them leaves FadeOut unset.
                                        if (txClip.TxItem.FileName.ToLower().Contains("slide.mfx"))
                                        {
                                            // Direction 0 is right, 1 down, 2 left and 3 up. Any
                                            // other value sets no FadeOut.
                                            switch (txClip.TxItem.Direction)
                                            {
                                                case 0:
                                                    clip1.FadeOut = new Transition()
                                                    {
                                                        CreateId = Transition.TransitionSlideRightID,
                                                        MemoryID = Transition.TransitionSlideRightMemoryID,
                                                        PropertyID = Transition.TransitionSlideRightPropertyID,
                                                        PropertyName = Transition.TransitionSlideRightName
                                                    };
                                                    // A block is added for each clip that uses a
                                                    // transition, so one transition type used by several
                                                    // clips adds several blocks with the same memory ID.
                                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionSlideRightContent });

                                                    break;
                                                case 1:
                                                    clip1.FadeOut = new Transition()
                                                    {
                                                        CreateId = Transition.TransitionSlideDownID,
                                                        MemoryID = Transition.TransitionSlideDownMemoryID,
                                                        PropertyID = Transition.TransitionSlideDownPropertyID,
                                                        PropertyName = Transition.TransitionSlideDownName
                                                    };
                                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionSlideDownContent });
                                                    break;
                                                case 2:
                                                    clip1.FadeOut = new Transition()
                                                    {
                                                        CreateId = Transition.TransitionSlideLeftID,
                                                        MemoryID = Transition.TransitionSlideLeftMemoryID,
                                                        PropertyID = Transition.TransitionSlideLeftPropertyID,
                                                        PropertyName = Transition.TransitionSlideLeftName
                                                    };
                                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionSlideLeftContent });
                                                    break;
                                                case 3:
                                                    clip1.FadeOut = new Transition()
                                                    {
                                                        CreateId = Transition.TransitionSlideUpID,
                                                        MemoryID = Transition.TransitionSlideUpMemoryID,
                                                        PropertyID = Transition.TransitionSlideUpPropertyID,
                                                        PropertyName = Transition.TransitionSlideUpName
                                                    };
                                                    Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionSlideUpContent });
                                                    break;
                                            }
                                        }
                                        else if (txClip.TxItem.FileName.ToLower().Contains("clockwipe.mfx"))
                                        {
                                            clip1.FadeOut = new Transition()
                                            {
                                                CreateId = Transition.TransitionClockWipeID,
                                                MemoryID = Transition.TransitionClockWipeMemoryID,
                                                PropertyID = Transition.TransitionClockWipePropertyID,
                                                PropertyName = Transition.TransitionClockWipeName
                                            };
                                            Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionClockWipeContent });
                                        }
                                        else if (txClip.TxItem.FileName.ToLower().Contains("crossfade.mfx"))
                                        {
                                            clip1.FadeOut = new Transition()
                                            {
                                                CreateId = Transition.TransitionCrossFadeID,
                                                MemoryID = Transition.TransitionCrossFadeMemoryID,
                                                PropertyID = Transition.TransitionCrossFadePropertyID,
                                                PropertyName = Transition.TransitionCrossFadeName
                                            };
                                            Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionCrossFadeContent });

                                        }
                                        else if (txClip.TxItem.FileName.ToLower().Contains("fadeinandout.mfx"))
                                        {
                                            clip1.FadeOut = new Transition()
                                            {
                                                CreateId = Transition.TransitionFadeInOutID,
                                                MemoryID = Transition.TransitionFadeInOutMemoryID,
                                                PropertyID = Transition.TransitionFadeInOutPropertyID,
                                                PropertyName = Transition.TransitionFadeInOutName
                                            };
                                            Archive.BinaryArchive.BinaryBlockList.Add(new BinaryBlock() { BinBlockID = clip1.FadeOut.MemoryID, BlockContent = Transition.TransitionFadeInOutContent });
                                        }
                                    }
                                }
                                filterTrack.ClipList.Add(clip1);
                                #endregion

                            }
                        }
                        Sequence.TrackList.Add(filterTrack);
                        break;
                }
            }

            // Numbering starts at 1 and drives both TrackIndex and the track name; for example,
            // the second source becomes Video_Track_2 with TrackIndex 2.
            int j = 1;
            foreach (TrackClipSourceInfo source in sourceList)
            {
                Track t = new Track();
                #region sdkDataSource

                Clip clip = new Clip();
                StreamSource stream = new StreamSource();
                // Each source track holds one clip marked out at DefaultMarkOut and placed on the
                // timeline at the source's ClipIn.
                stream.ClipOut = DefaultMarkOut;
                stream.SetFile(source.FullPath);
                stream.TrackIndex = j;
                stream.MediaSource = fileInfoDoc.GetFileInfoByPath(source.FullPath);
                clip.Stream = stream;
                clip.MarkOut = DefaultMarkOut;

                clip.RecIn = source.ClipIn;
                t.ClipList.Add(clip);
                t.TrackName = "Video_Track_" + j.ToString();
                Sequence.TrackList.Add(t);
                #endregion
                j++;
            }
        }

        /// <summary>
        /// Read-only access to the instance Init fills and Save stores.
        /// </summary>
        public PinnacleSequence Sequence
        {
            get
            {
                return m_Sequence;
            }
           
        }

        public Archive Archive
        {
            get
            {
                return m_Archive;
            }
        }
    }
}
