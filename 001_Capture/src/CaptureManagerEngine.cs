using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using MCEmediaKernel;

namespace Capture
{
	/// <summary>
	/// The half of CaptureManager that drives the native engine: the instance and its lifetime,
	/// the device, recorder and exporter tables, property mapping, and the documents that the
	/// players and exporters render.
	/// </summary>
	public partial class CaptureManager
	{
		static readonly object _instanceLock = new object();

		readonly Dictionary<string, string> _filePaths = new Dictionary<string, string>();
		readonly Dictionary<string, List<Action>> _presets = new Dictionary<string, List<Action>>();
		unsafe ISampleBuffer* m_pMergedSample;

		/// <summary>
		/// Creates and initialises the one instance on first use. The program reads it once at start
		/// (and ProfileDialog from a worker thread), so the creation is locked.
		/// </summary>
		public static CaptureManager Instance
		{
			get
			{
				lock (_instanceLock)
				{
					if (_instance == null)
					{
						CaptureManager manager = new CaptureManager();
						manager._Initialize();
						_instance = manager;
					}
					return _instance;
				}
			}
		}

		unsafe void _Initialize()
		{
			m_Proj = new ProjectSetting();
			m_pExporterLock = new object();
			m_pExporterLockForKeystroke = new object();
			_InitPropertyMap();
			m_pMCEDoc = MCEDocument.Create();
			m_pMCEPrevDoc = MCEDocument.Create();
			m_pAudioDoc = MCEDocument.Create();
			m_pPlayerInstance = MCEplayer.MCEPlayerCreate(false, RefreshMCEDocument, _DeliverSamples);
			m_pPreviewPlayer = MCEplayer.MCEPlayerCreate(true, RefreshMCEDocument, _DeliverSamples);
		}

		/// <summary>
		/// The teardown at close: stops the players and devices, cancels the exports and releases
		/// the bridge, recorders, decoders and devices. The exporters are not waited for: a running
		/// one may be waiting on the UI thread, which calls this, and the process ends next. The
		/// instance stays usable, since the program's timers may still call in until then.
		/// </summary>
		public static unsafe void Release()
		{
			CaptureManager manager = Instance;
			manager.Dispose();
			StopMCEBridge();
			MCESample.Release(manager.m_pSample);
			manager.m_pSample = null;
			MCESample.Release(manager.m_pMergedSample);
			manager.m_pMergedSample = null;
			MCESample.Release(manager.m_pSeekSample);
			manager.m_pSeekSample = null;
			manager._Wait();
			manager._CancelExport();
			foreach (string deviceID in new List<string>(manager._cameras.Keys))
				manager._Delete(deviceID, 0, IntPtr.Zero);
			foreach (string deviceID in new List<string>(manager._microphones.Keys))
				manager._Delete(deviceID, 0, IntPtr.Zero);
			ReleaseAllDecoders();
		}

		internal unsafe void _StopAllRunning()
		{
			MCEplayer.MCEPlayerStop(m_pPlayerInstance);
			MCEplayer.MCEPlayerStop(m_pPreviewPlayer);
			foreach (IntPtr camera in _cameras.Values)
				((Camera*)camera.ToPointer())->Running = 0;
			foreach (IntPtr microphone in _microphones.Values)
				((Microphone*)microphone.ToPointer())->Running = 0;
		}

		#region Devices

		internal IList<DeviceInfo> _EnumerateDeviced(DeviceType type)
		{
			bool video = type == DeviceType.VIDEO;
			List<String> removed = video ? _removedCameras : _removedMicrophones;
			List<DeviceInfo> devices = new List<DeviceInfo>();
			foreach (MCEDeviceEntry entry in video ? MCEDevice.EnumerateCameras() : MCEDevice.EnumerateMicrophones())
			{
				DeviceStatus status = removed.Contains(entry.Id) ? DeviceStatus.Removed : DeviceStatus.WaitForConnect;
				devices.Add(new DeviceInfo(entry.Serial, GetMultiLanguage(entry.Name), entry.Id, status, !video ? SourceType.Audio : entry.Screen ? SourceType.Screen : SourceType.VideoCapture));
			}
			return devices;
		}

		/// <summary>
		/// A setup with a monitor is a screen capture of its capture area (the whole of that monitor
		/// when no area is set, the first one when it is not connected); any other id must be a
		/// camera the engine enumerates. Settings made before the camera existed are applied to it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _CreateCamera(string deviceID, CameraSetupInfo info)
		{
			if (_cameras.ContainsKey(deviceID))
				_Delete(deviceID, 0, IntPtr.Zero);
			CaptureRect area = new CaptureRect();
			if (info.MonitorIdentifer != null && info.CapRect.IsValid)
				area = info.CapRect;
			else if (info.MonitorIdentifer != null)
			{
				MonitorInfo[] monitors = _EnumerateMoniter();
				area = (Array.Find(monitors, monitor => monitor.mIdentifer == info.MonitorIdentifer) ?? monitors[0]).mRect;
			}
			Camera* camera = MCEDevice.CreateCamera(deviceID, info.Width, info.Height, info.FrameRate, info.CodecType, area.Width, area.Height);
			if (camera == null)
				return false;
			camera->Track = (long)info.MCCEHandle;
			_cameras[deviceID] = new IntPtr(camera);
			if (_presets.ContainsKey(deviceID))
			{
				foreach (Action preset in _presets[deviceID])
					preset();
				_presets.Remove(deviceID);
			}
			return true;
		}

		/// <summary>Keeps a setting made for an enumerated camera that is not created yet.</summary>
		void _Preset(string deviceID, Action preset)
		{
			if (!Array.Exists(MCEDevice.EnumerateCameras(), entry => entry.Id == deviceID))
				return;
			if (!_presets.ContainsKey(deviceID))
				_presets[deviceID] = new List<Action>();
			_presets[deviceID].Add(preset);
		}

		/// <summary>subHwnd is the id of the track that shows the camera.</summary>
		internal unsafe int _Connect(string deviceID, IntPtr mainHwnd, IntPtr subHwnd)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera == null)
				return -1;
			camera->Connected = 1;
			camera->Track = (long)subHwnd;
			return 0;
		}

		/// <summary>Connects a microphone, opening it on first use.</summary>
		internal unsafe int _Connect(string deviceID)
		{
			Microphone* microphone = _GetMicrophone(deviceID);
			if (microphone == null)
			{
				microphone = MCEDevice.CreateMicrophone(deviceID);
				if (microphone == null)
					return -1;
				_microphones[deviceID] = new IntPtr(microphone);
			}
			microphone->Connected = 1;
			microphone->Running = 1;
			return 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _Preview(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera == null || camera->Connected == 0)
				return false;
			camera->Running = 1;
			return true;
		}

		internal unsafe void _Pause(string deviceID, [MarshalAs(UnmanagedType.U1)] bool pause)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
				camera->Paused = pause ? 1 : 0;
		}

		internal void _Select(string deviceID)
		{
			if (_cameras.ContainsKey(deviceID))
				_selectedCamera = _cameras[deviceID];
		}

		internal unsafe void _Run(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
				camera->Running = 1;
		}

		internal unsafe void _Stop(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
				camera->Running = 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _IsCameraRunning(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			return camera != null && camera->Running != 0;
		}

		/// <summary>Stops and releases the device's recorder at dTime, then closes the device.</summary>
		internal unsafe void _Delete(string deviceID, UInt64 dTime, IntPtr hwnd)
		{
			if (_recorders.ContainsKey(deviceID))
			{
				RecordManager* recorder = (RecordManager*)_recorders[deviceID].ToPointer();
				_recorders.Remove(deviceID);
				Recorder.RecordManager.Stop(recorder, dTime);
				Recorder.RecordManager.Release(recorder);
			}
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
			{
				if (_selectedCamera == _cameras[deviceID])
					_selectedCamera = IntPtr.Zero;
				_cameras.Remove(deviceID);
				MCEDevice.ReleaseCamera(camera);
			}
			Microphone* microphone = _GetMicrophone(deviceID);
			if (microphone != null)
			{
				_microphones.Remove(deviceID);
				MCEDevice.ReleaseMicrophone(microphone);
			}
			if (_chromakeyPreviewImage.ContainsKey(deviceID))
			{
				_chromakeyPreviewImage[deviceID].Release();
				_chromakeyPreviewImage.Remove(deviceID);
			}
		}

		/// <summary>The camera's current frame for the track it is connected to, or null.</summary>
		internal unsafe FrameData _GetFrameData(string deviceID, IntPtr hwnd)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera == null || camera->Track != (long)hwnd)
				return null;
			ISampleBuffer* frame = MCEDevice.GetFrame(camera);
			return frame == null ? null : new FrameData(frame);
		}

		internal unsafe void _GetResolution(string deviceID, ref int width, ref int height)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
			{
				width = camera->Width;
				height = camera->Height;
			}
		}

		internal unsafe void _SetResolution(string deviceID, int width, int height)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
			{
				camera->Width = width;
				camera->Height = height;
			}
			else
				_Preset(deviceID, () => _SetResolution(deviceID, width, height));
		}

		/// <summary>Codec name ("AVC", "MJPEG") to "WxH" to the frame rates offered at that size.</summary>
		internal Dictionary<string, Dictionary<string, IList<int>>> _EnumerateResolution(string deviceID)
		{
			Dictionary<string, Dictionary<string, IList<int>>> formats = new Dictionary<string, Dictionary<string, IList<int>>>();
			foreach (MCEFormat format in MCEDevice.EnumerateFormats(deviceID))
			{
				if (!formats.ContainsKey(format.Codec))
					formats[format.Codec] = new Dictionary<string, IList<int>>();
				string size = format.Width + "x" + format.Height;
				if (!formats[format.Codec].ContainsKey(size))
					formats[format.Codec][size] = new List<int>();
				formats[format.Codec][size].Add(format.FrameRate);
			}
			return formats;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal bool _QuerySupport(string deviceID, int width, int height)
		{
			foreach (MCEFormat format in MCEDevice.EnumerateFormats(deviceID))
			{
				if (format.Width == width && format.Height == height)
					return true;
			}
			return false;
		}

		/// <summary>The codecs the device offers, as CodecType bits.</summary>
		internal int _GetNativeCodecs(string deviceID)
		{
			int codecs = 0;
			foreach (MCEFormat format in MCEDevice.EnumerateFormats(deviceID))
				codecs |= (int)(format.Codec == "AVC" ? CodecType.AVC : CodecType.MJPEG);
			return codecs;
		}

		internal unsafe MonitorInfo[] _EnumerateMoniter()
		{
			int count;
			NativeMemory.Free(_MoniterInfo);
			_MoniterInfo = MoniterUtil._EnumerateMonitors(out count);
			MonitorInfo[] monitors = new MonitorInfo[count];
			for (int index = 0; index < count; index++)
			{
				std.MonitorInfoBlock block = _MoniterInfo[index];
				monitors[index] = new MonitorInfo();
				monitors[index].mRect = new CaptureRect(block.Top, block.Bottom, block.Left, block.Right);
				monitors[index].mMonitorName = MoniterUtil._GetMonitorName(index);
				monitors[index].mIdentifer = MoniterUtil._GetMonitorIdentifer(index);
			}
			return monitors;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _IsUseCompressedStream(string deviceID)
		{
			return _GetCamera(deviceID) != null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _IsUseAvcStream(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			return camera != null && camera->Value[_PropertyMap[PropertyID.Codec]] == (int)CodecType.AVC;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _IsNormalCamera(string deviceID)
		{
			return _GetCamera(deviceID) != null && !_IsDVCamcorder(deviceID) && !_IsDSLRDevice(deviceID);
		}

		/// <summary>A null or unknown id is no DV camcorder.</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe bool _IsDVCamcorder(string deviceID)
		{
			foreach (MCEDeviceEntry entry in MCEDevice.EnumerateCameras())
			{
				if (entry.Id == deviceID)
				{
					IMoniker* moniker = MCEDevice.GetMoniker(deviceID);
					bool bRet = _IsDVCamcorder(moniker, entry.Name);
					NativeMemory.Free(moniker);
					return bRet;
				}
			}
			return false;
		}

		internal unsafe UInt64 _GetExtDeviceId(IMoniker* moniker)
		{
			return moniker->ExtDeviceId;
		}

		internal unsafe void _SetChromaKey(ChromaKeyInfo info, string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			if (camera == null)
				return;
			if (info.UpdateImage)
			{
				if (_chromakeyPreviewImage.ContainsKey(deviceID))
					_chromakeyPreviewImage[deviceID].Release();
				_chromakeyPreviewImage.Remove(deviceID);
				FrameData background = _ReadFrame(info.FullFileName, 0, 0);
				if (background != null)
					_chromakeyPreviewImage[deviceID] = background;
			}
			ISampleBuffer* backBuffer = null;
			if (!info.IsTransparentBack && _chromakeyPreviewImage.ContainsKey(deviceID))
			{
				backBuffer = _chromakeyPreviewImage[deviceID].buffer;
				MCESample.AddRef(backBuffer);
			}
			uint key = 0xFF000000u | ((uint)info.R << 16) | ((uint)info.G << 8) | info.B;
			MCEDevice.SetChromaKey(camera, info.Apply, key, info.ColorTolerance, info.IsInvertKey, backBuffer);
		}

		/// <summary>
		/// The stand-in engine measures the latency it was set to; the result arrives through
		/// OcrFinishedEvent after a second. A call with getOcrOnlyOne false cancels the running
		/// detection, which then reports Canceled.
		/// </summary>
		internal unsafe void _DoOcrDetect(string deviceID, [MarshalAs(UnmanagedType.U1)] bool getOcrOnlyOne)
		{
			if (!getOcrOnlyOne)
			{
				MCEDevice.CancelLatencyDetection();
				return;
			}
			MCEDevice.DetectLatency(_GetCamera(deviceID), (tick, latency) =>
			{
				OcrInfo info = new OcrInfo();
				if (latency >= 0)
				{
					info = new OcrInfo(tick, latency);
					info.eStatus = OCRStatus.OCR_STATUS_NEW_DATA;
				}
				OnOcrFinished(info);
			});
		}

		#endregion

		#region Properties

		/// <summary>
		/// Each property goes to its engine slot through _PropertyMap (alias names share a slot);
		/// a property with no slot is not forwarded. Volume on a microphone is its input volume.
		/// A camera that is not created yet gets the value when it is.
		/// </summary>
		internal unsafe void _SetProperty(string deviceID, PropertyID key, object value, [MarshalAs(UnmanagedType.U1)] bool bAuto)
		{
			if (!_PropertyMap.ContainsKey(key))
				return;
			Microphone* microphone = _GetMicrophone(deviceID);
			if (key == PropertyID.Volume && microphone != null)
			{
				microphone->Volume = Convert.ToInt32(value);
				return;
			}
			Camera* camera = _GetCamera(deviceID);
			if (camera != null)
				MCEDevice.SetProperty(camera, _PropertyMap[key], value is Enum ? Convert.ToInt32(value) : Convert.ToDouble(value), bAuto);
			else
				_Preset(deviceID, () => _SetProperty(deviceID, key, value, bAuto));
		}

		/// <summary>
		/// Boxes what the program unboxes: the frame rate as double, the codec as CodecType, the
		/// other plain properties as int, and the video and camera controls as ControlInfo. An
		/// unknown device or a property with no slot leaves the value as it was.
		/// </summary>
		internal unsafe void _GetProperty(string deviceID, PropertyID key, ref object value)
		{
			if (!_PropertyMap.ContainsKey(key))
				return;
			int id = _PropertyMap[key];
			Microphone* microphone = _GetMicrophone(deviceID);
			if (key == PropertyID.Volume && microphone != null)
			{
				value = microphone->Volume;
				return;
			}
			Camera* camera = _GetCamera(deviceID);
			if (camera == null)
				return;
			bool auto;
			double current = MCEDevice.GetProperty(camera, id, out auto);
			if (key == PropertyID.FrameRate)
				value = current;
			else if (key == PropertyID.Codec)
				value = (CodecType)(int)current;
			else if (id >= _PropertyMap[PropertyID.Volume])
				value = (int)current;
			else
			{
				ControlInfo info = new ControlInfo();
				MCEDevice.GetRange(id, out info.MinVal, out info.MaxVal, out info.DefaultVal);
				info.CurVal = (int)current;
				info.Valid = true;
				info.AutoEnabled = true;
				info.ManualEnabled = true;
				info.CurIsAutoState = auto;
				value = info;
			}
		}

		internal int _GetVolume(string deviceID)
		{
			object volume = 0;
			_GetProperty(deviceID, PropertyID.Volume, ref volume);
			return (int)volume;
		}

		/// <summary>The stand-in microphone is silent, so both channels stay at the floor.</summary>
		internal AudioLevel _GetAudioLevel(string audioID, uint time)
		{
			AudioLevel level = new AudioLevel();
			level.time = time;
			return level;
		}

		internal void _SetLatency(string deviceID, int videoLatency, int audioLatency)
		{
			_SetProperty(deviceID, PropertyID.Latency, videoLatency, false);
		}

		#endregion

		#region Recorders

		/// <summary>A camera records to mp4, or to avi when it delivers MJPEG (no dot).</summary>
		internal unsafe string _GetFileExtentsion(string deviceID)
		{
			Camera* camera = _GetCamera(deviceID);
			return camera != null && camera->Value[_PropertyMap[PropertyID.Codec]] == (int)CodecType.MJPEG ? "avi" : "mp4";
		}

		/// <summary>
		/// fileName has no folder or extension: a camera records to the video folder with its
		/// extension (with the audio device, when one is connected), a microphone alone to the audio
		/// folder as .wav. With neither device there is nothing to record.
		/// </summary>
		internal unsafe void _StartRecord(string videoID, string audioID, UInt64 dTime, string fileName, int encoderType)
		{
			Camera* camera = _GetCamera(videoID);
			Microphone* microphone = String.IsNullOrEmpty(audioID) ? null : _GetMicrophone(audioID);
			if (camera != null)
				_AddRecorder(videoID, _videoStoreFolder + fileName + "." + _GetFileExtentsion(videoID), camera, microphone, dTime);
			else if (microphone != null)
				_AddRecorder(audioID, _audioStoreFolder + fileName + ".wav", null, microphone, dTime);
		}

		/// <summary>A DV camcorder records its own stream, sound included.</summary>
		internal unsafe void _StartDVCamcorderRecord(string videoID, UInt64 dTime, string fileName, int encoderType)
		{
			Camera* camera = _GetCamera(videoID);
			if (camera != null)
				_AddRecorder(videoID, _videoStoreFolder + fileName + "." + _GetFileExtentsion(videoID), camera, null, dTime);
		}

		unsafe void _AddRecorder(string deviceID, string path, Camera* camera, Microphone* microphone, UInt64 dTime)
		{
			_recorders[deviceID] = new IntPtr(Recorder.RecordManager.Create(path, camera, microphone, dTime));
			_filePaths[deviceID] = path;
		}

		/// <summary>Stops every recorder at dTime, releases them and returns the files written.</summary>
		internal unsafe IEnumerable<String> _StopAllRecord(UInt64 dTime)
		{
			List<String> files = new List<String>();
			foreach (IntPtr recorder in _recorders.Values)
			{
				Recorder.RecordManager.Stop((RecordManager*)recorder.ToPointer(), dTime);
				files.Add(Recorder.RecordManager.GetPath((RecordManager*)recorder.ToPointer()));
			}
			_Wait();
			return files;
		}

		internal string _GetFilePath(string deviceID)
		{
			return _filePaths.ContainsKey(deviceID) ? _filePaths[deviceID] : null;
		}

		#endregion

		#region Player, documents and export

		/// <summary>
		/// The player fetches the video document itself through RefreshMCEDocument; tracks is the
		/// audio document (null plays no sound) and enableClips the clips that are heard.
		/// </summary>
		internal unsafe void _StartPlay(List<MccTrack> tracks, List<UInt64> enableClips, double dStartPos, double dStopPos, [MarshalAs(UnmanagedType.U1)] bool bIsPreview)
		{
			void* player = bIsPreview ? m_pPreviewPlayer : m_pPlayerInstance;
			IMCEDocument* pAudioDoc = null;
			if (tracks != null)
			{
				_UpdateMCEAudioDocument(tracks, m_pAudioDoc, false);
				_UpdateAudioClips(enableClips);
				pAudioDoc = m_pAudioDoc;
			}
			MCEplayer.MCEPlayerSetVolume(player, m_nVolume);
			MCEplayer.MCEPlayerStart(player, bIsPreview ? m_pMCEPrevDoc : m_pMCEDoc, pAudioDoc, (UInt64)(dStartPos * 10000000), (UInt64)(dStopPos * 10000000), m_Proj.frameRate);
		}

		internal unsafe void _SeekBegin([MarshalAs(UnmanagedType.U1)] bool bIsPreview, [MarshalAs(UnmanagedType.U1)] bool bSeekOnce, List<MccTrack> tracks)
		{
			IMCEDocument* pAudioDoc = null;
			if (tracks != null)
			{
				_UpdateMCEAudioDocument(tracks, m_pAudioDoc, false);
				pAudioDoc = m_pAudioDoc;
			}
			MCEplayer.MCEPlayerSeekBegin(bIsPreview ? m_pPreviewPlayer : m_pPlayerInstance, bIsPreview ? m_pMCEPrevDoc : m_pMCEDoc, pAudioDoc, bSeekOnce);
		}

		internal unsafe void _UpdateAudioClips(List<ulong> clipIds)
		{
			MCEDocument.SetEnabledClips(m_pAudioDoc, clipIds);
		}

		/// <summary>
		/// Turns the tracks into the engine document at the project's size. A refresh (bRefresh)
		/// keeps the decoders the document holds open; otherwise they are closed first. enableClips,
		/// when given, are the clips that are heard.
		/// </summary>
		internal unsafe void _UpdateMCEDocument(List<MccTrack> tracks, IMCEDocument* pDoc, [MarshalAs(UnmanagedType.U1)] bool bRefresh, List<ulong> enableClips)
		{
			if (!bRefresh)
				MCEDocument.ReleaseDecoders(pDoc);
			List<MCETrack> docTracks = new List<MCETrack>();
			foreach (MccTrack track in tracks)
			{
				MCETrack docTrack = new MCETrack();
				docTrack.Id = track.UID;
				docTrack.Left = track.Left;
				docTrack.Top = track.Top;
				docTrack.Width = track.Width;
				docTrack.Height = track.Height;
				foreach (MccClip clip in track.Clips ?? new List<MccClip>())
				{
					MCEClip docClip = new MCEClip();
					docClip.Id = clip.uID;
					docClip.Kind = (MCEClipKind)(int)clip.Type;
					docClip.File = clip.StrFileName;
					docClip.TimelineStart = clip.UTLStartPos;
					docClip.SourceStart = clip.UStartPos;
					docClip.Duration = clip.UDuration;
					docTrack.Clips.Add(docClip);
				}
				docTracks.Add(docTrack);
			}
			MCEDocument.SetTracks(pDoc, m_Proj.width, m_Proj.height, docTracks);
			if (enableClips != null)
				MCEDocument.SetEnabledClips(pDoc, enableClips);
		}

		internal unsafe void _UpdateMCEAudioDocument(List<MccTrack> tracks, IMCEDocument* pDoc, [MarshalAs(UnmanagedType.U1)] bool bRefresh)
		{
			_UpdateMCEDocument(tracks, pDoc, bRefresh, null);
		}

		/// <summary>Engine frames to FrameData; frames a refused delivery leaves are released.</summary>
		static unsafe bool _DeliverSamples(Dictionary<ulong, IntPtr> frames, bool bIsEndOfStream, bool bIsPreview, bool bIsSeek)
		{
			Dictionary<ulong, FrameData> bitmaps = new Dictionary<ulong, FrameData>();
			foreach (KeyValuePair<ulong, IntPtr> frame in frames)
				bitmaps[frame.Key] = new FrameData((ISampleBuffer*)frame.Value);
			bool delivered = Deliver(bitmaps, bIsEndOfStream, bIsPreview, bIsSeek);
			if (!delivered)
			{
				foreach (FrameData bitmap in bitmaps.Values)
					bitmap.Release();
			}
			return delivered;
		}

		/// <summary>The keystroke export (video only, m_pExporterForKeystroke).</summary>
		internal unsafe int _StartExport(List<MccTrack> videoDoc, ExportInfo exportInfo)
		{
			lock (m_pExporterLockForKeystroke)
			{
				_ReleaseExporter(ref m_pExporterForKeystroke);
				m_pExporterForKeystroke = _CreateExporter(videoDoc, null, exportInfo);
			}
			return 0;
		}

		/// <summary>The main export (m_pExporter).</summary>
		internal unsafe int _StartExport(List<MccTrack> videoDoc, List<MccTrack> audioDoc, ExportInfo exportInfo)
		{
			lock (m_pExporterLock)
			{
				_ReleaseExporter(ref m_pExporter);
				m_pExporter = _CreateExporter(videoDoc, audioDoc, exportInfo);
			}
			return 0;
		}

		/// <summary>
		/// The exporter gets documents of its own, released when it finishes; progress (0 to 1) and
		/// finish (0 on success) go on to the ExportInfo callbacks.
		/// </summary>
		unsafe CMCEExporter* _CreateExporter(List<MccTrack> videoDoc, List<MccTrack> audioDoc, ExportInfo exportInfo)
		{
			IMCEDocument* pDoc = MCEDocument.Create();
			_UpdateMCEDocument(videoDoc, pDoc, false, null);
			IMCEDocument* pAudioDoc = null;
			if (audioDoc != null)
			{
				pAudioDoc = MCEDocument.Create();
				_UpdateMCEAudioDocument(audioDoc, pAudioDoc, false);
			}
			IntPtr doc = new IntPtr(pDoc), audio = new IntPtr(pAudioDoc);
			ExportProgressCallback progress = exportInfo.exportProgressCallback;
			ExportFinishCallback finish = exportInfo.exportFinishCallback;
			return MCEExporter.StartExport(pDoc, pAudioDoc, exportInfo.filePath, exportInfo.width, exportInfo.height, exportInfo.frameRate,
				delegate (double value)
				{
					progress(value);
				},
				delegate (int result)
				{
					MCEDocument.Release((IMCEDocument*)doc.ToPointer());
					if (audio != IntPtr.Zero)
						MCEDocument.Release((IMCEDocument*)audio.ToPointer());
					finish(result);
				});
		}

		/// <summary>Waits for a previous export to end (cancelling it) and frees it.</summary>
		unsafe void _ReleaseExporter(ref CMCEExporter* exporter)
		{
			if (exporter != null)
			{
				MCEExporter.StopExport(exporter);
				MCEExporter.Release(exporter);
				exporter = null;
			}
		}

		#endregion

		#region Media files

		/// <summary>
		/// Size, frame rate and duration of a file the engine can read, or null. Except for
		/// FileContainsAudio, which returns null for a file with no audio, the thumbnail is the first
		/// frame, or the audio thumbnail image for a sound file.
		/// </summary>
		public static MediaFileInfo GetMediaFileInfo(string path, MediaInfoFlag flag)
		{
			MCEMediaInfo media = MCEDecoder.Open(path);
			if (media == null || (flag == MediaInfoFlag.FileContainsAudio && !media.HasAudio))
				return null;
			MediaFileInfo info = new MediaFileInfo();
			info.width = (uint)media.Width;
			info.height = (uint)media.Height;
			info.framerate = media.FrameRate;
			info.duration = media.Duration;
			info.pixelAspectW = media.HasVideo ? 1u : 0u;
			info.pixelAspectH = info.pixelAspectW;
			if (flag != MediaInfoFlag.FileContainsAudio)
				info.thumbnail = media.HasVideo ? _Thumbnail(media, 0) : GetImageThumbnail(_instance._audioThumbnailImagePath);
			return info;
		}

		public static FrameData GetImageThumbnail(string path)
		{
			return _Thumbnail(MCEDecoder.Open(path), 0);
		}

		public static FrameData GetVideoThumbnail(string path, double pos)
		{
			return _Thumbnail(MCEDecoder.Open(path), pos);
		}

		/// <summary>A frame of the file, 160 pixels wide.</summary>
		static FrameData _Thumbnail(MCEMediaInfo media, double pos)
		{
			if (media == null || !media.HasVideo)
				return null;
			return _ReadFrame(media, pos, 160);
		}

		static unsafe FrameData _ReadFrame(MCEMediaInfo media, double pos, int width)
		{
			ISampleBuffer* frame = MCEDecoder.ReadFrame(media, pos);
			if (frame == null || width <= 0)
				return frame == null ? null : new FrameData(frame);
			ISampleBuffer* scaled = MCESample.Scale(frame, width, Math.Max(1, frame->Height * width / frame->Width));
			MCESample.Release(frame);
			return new FrameData(scaled);
		}

		static FrameData _ReadFrame(string path, double pos, int width)
		{
			return _ReadFrame(MCEDecoder.Open(path), pos, width);
		}

		/// <summary>Peak samples of the clip's sound between two timeline positions, 20 a second.</summary>
		public static void GetClipWaveInfo(MccClip clip, double from, double to, List<short> wave)
		{
			double offset = clip.UStartPos - clip.UTLStartPos;
			int count = Math.Max(1, (int)((to - from) * 20));
			wave.AddRange(MCEDecoder.ReadWave(MCEDecoder.Open(clip.StrFileName), from + offset, to + offset, count));
		}

		public static void ReleaseDecoder(string file, UInt64 trackId)
		{
			MCEDecoder.Release(file, trackId);
		}

		/// <summary>Closes the decoders that the play and audio documents hold.</summary>
		public static unsafe void DocReleaseAllDecoders()
		{
			MCEDocument.ReleaseDecoders(_instance.m_pMCEDoc);
			MCEDocument.ReleaseDecoders(_instance.m_pMCEPrevDoc);
			MCEDocument.ReleaseDecoders(_instance.m_pAudioDoc);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool CreateVSProject(string xml, string path, List<MccTrack> tracks)
		{
			return MCEProject.WriteVSProject(path, xml);
		}

		#endregion

		#region Frames

		/// <summary>
		/// The frames, in the order given, composed at the project's size. The merged frame stays
		/// Capture's: it is released when the next one is made.
		/// </summary>
		public static unsafe FrameData MergeFrames(List<FrameInfo> frames)
		{
			ISampleBuffer*[] layers = new ISampleBuffer*[frames.Count];
			double[] left = new double[frames.Count], top = new double[frames.Count], width = new double[frames.Count], height = new double[frames.Count];
			for (int index = 0; index < frames.Count; index++)
			{
				layers[index] = frames[index].buffer;
				left[index] = frames[index].left;
				top[index] = frames[index].top;
				width[index] = frames[index].scale_width;
				height[index] = frames[index].scale_height;
			}
			MCESample.Release(_instance.m_pMergedSample);
			_instance.m_pMergedSample = MCESample.Merge(_instance.m_Proj.width, _instance.m_Proj.height, layers, left, top, width, height);
			return new FrameData(_instance.m_pMergedSample);
		}

		/// <summary>
		/// The foreground (which may be empty) over the back frame, both full size; released when
		/// the next one is made, as in MergeFrames.
		/// </summary>
		public static unsafe FrameData MergeSeekFrames(FrameData back, FrameData fore)
		{
			ISampleBuffer*[] layers = new ISampleBuffer*[] { back.buffer, fore.buffer };
			double[] origin = new double[] { 0, 0 }, full = new double[] { 1, 1 };
			MCESample.Release(_instance.m_pSeekSample);
			_instance.m_pSeekSample = MCESample.Merge(back.width, back.height, layers, origin, origin, full, full);
			return new FrameData(_instance.m_pSeekSample);
		}

		static unsafe ISampleBuffer* _CreateBlackBitmap(uint width, uint height)
		{
			return MCESample.Create((int)width, (int)height, 0xFF000000);
		}

		#endregion

		#region System

		/// <summary>Free and total space of the drive that holds path, or false when it can't be read.</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool GetDiskSpace(string path, ref DiskSpace space)
		{
			try
			{
				DriveInfo drive = new DriveInfo(path);
				space.freeSpaceInMB = (uint)(drive.AvailableFreeSpace >> 20);
				space.totalSpaceInMB = (uint)(drive.TotalSize >> 20);
				return true;
			}
			catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>The applications' main windows that have a title.</summary>
		public static void EnumerateAppWindow(ref List<AppWndInfo> windows)
		{
			foreach (Process process in Process.GetProcesses())
			{
				if (process.MainWindowHandle != IntPtr.Zero && !String.IsNullOrEmpty(process.MainWindowTitle))
				{
					AppWndInfo window = new AppWndInfo();
					window.Title = process.MainWindowTitle;
					window.hWindow = process.MainWindowHandle;
					windows.Add(window);
				}
			}
		}

		public static void SetChromaKey(ChromaKeyInfo info, string deviceID)
		{
			_instance._SetChromaKey(info, deviceID);
		}

		#endregion
	}
}
