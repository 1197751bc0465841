/*
 * Turns volume and audio-source selection changes into undoable steps. DoAction reads the value
 * that is live now into a fresh AudioUndoRedoItem, applies the value this item holds, and passes
 * the fresh item to DoActionEnd, so each replay produces the opposite step. Volume steps go
 * through CaptureManager and are copied to whichever preview controls exist. Selection steps read
 * the live state from the preview control and apply the stored state to the timeline.
 */
using Capture;
using System.Collections.Generic;
using System.Windows;

namespace MultiCamCaptureEditor
{
    public class AudioUndoRedoItem : BaseUndoRedoItem
    {
        private AudioActionType _audioActionType;
        private int _volumeValue;
        /// <summary>
        /// Selected sources for an AudioSelection step. Both constructors start it as an empty set,
        /// never null.
        /// </summary>
        private HashSet<AudioSelectItem> _source;
        /// <summary>
        /// IsAuto and IsNone go with Source: all three are read together from the preview control
        /// and applied together to the timeline.
        /// </summary>
        private bool _isAuto;
        private bool _isNone;

        public AudioUndoRedoItem()
            : base(ActionType.AudioAction)
        {
            _isAuto = false;
            _isNone = false;
            _source = new HashSet<AudioSelectItem>();
        }

        public AudioUndoRedoItem(AudioActionType type)
            : base(ActionType.AudioAction)
        {
            _audioActionType = type;
            _isAuto = false;
            _isNone = false;
            _source = new HashSet<AudioSelectItem>();
        }

        public AudioActionType AudioActionType
        {
            get { return _audioActionType; }
            set { _audioActionType = value; }
        }
        public int Volume
        {
            get { return _volumeValue; }
            set { _volumeValue = value; }
        }
        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }
        public bool IsNone
        {
            get { return _isNone; }
            set { _isNone = value; }
        }
        public HashSet<AudioSelectItem> Source
        {
            get { return _source; }
            set { _source = value; }
        }
        public override void DoAction()
        {
            // Opposite step: it receives what is live before this item's values are applied.
            AudioUndoRedoItem newUndoItem = new AudioUndoRedoItem();

            switch (AudioActionType)
            {
                case AudioActionType.Volume:
                    {
                        newUndoItem.AudioActionType = AudioActionType.Volume;
                        // The current volume is read before SetVolume. Reading it afterwards would
                        // record the new value, and the opposite step would change nothing.
                        newUndoItem.Volume = CaptureManager.GetVolume();
                        CaptureManager.SetVolume(Volume);

                        // Either preview control may be absent, so each one is updated only when
                        // its static instance is set.
                        if (PreviewControl._previewControl != null)
                        {
                            PreviewControl._previewControl.UpdateVolumeValue(Volume);
                        }

                        if (StagePreviewControl._stagePreviewControl != null)
                        {
                            StagePreviewControl._stagePreviewControl.UpdateVolumeValue(Volume);
                        }
                        break;
                    }
                case AudioActionType.AudioSelection:
                    {
                        newUndoItem.AudioActionType = AudioActionType.AudioSelection;
                        newUndoItem.IsAuto = PreviewControl._previewControl.AudioSelectionAuto;
                        newUndoItem.IsNone = PreviewControl._previewControl.AudioSelectionNone;
                        newUndoItem.Source = PreviewControl._previewControl.SelectedAudioSource;
                        // The stored selection is applied first, and UpdateAudioClip runs after
                        // it.
                        TimelineControl._timeLineControl.UpdateAudioSelection(this.Source, this.IsAuto, this.IsNone);
                        TimelineControl._timeLineControl.UpdateAudioClip();
                        break;
                    }
            }
            DoActionEnd(newUndoItem);
        }


    }
}
