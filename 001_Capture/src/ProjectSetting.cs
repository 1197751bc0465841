/*
 * Stores project-wide settings in private fields exposed through plain get/set properties, with no
 * validation and no change notification. These cover video and audio encoding, how long images and
 * transitions last, the paths and the project name. The constructor sets a default for every field
 * except m_AutoPlay, which keeps the double default of 0. Several defaults, such as size, frame
 * rate and codecs, equal those in ExportInfo, but nothing in this class copies values between the
 * two.
 */
using System;



namespace Capture
{
	public class ProjectSetting
	{
		private int		m_FormatIndex;
		private int		m_ResolutionIndex;

		private SettingVideoCodec	m_VideoCodec;
		private int		m_Width;
		private int		m_Height;
		private int		m_Bitrate;
		private double	m_FrameRate;
		private int		m_FrameAspectW;
		private int		m_FrameAspectH;

		private SettingAudioCodec		m_AudioCodec;
		private SettingAudioChannels	m_AudioChannels;
		private SettingAudioFormat		m_AudioFormat;

		private SettingInterlaceType	m_InterlaceType;
		private SettingContainerType	m_ContainerType;

		private double	m_AutoPlay;
		private double	m_ImageDuration;
		private double	m_TransitionDuration;

		private string m_ProjectName;
		private	string m_ProjectPath;
		private	string m_ExportPath;
		private	string m_StartProject;

		private bool m_EnableAudioScrubbing;

		public ProjectSetting()
		{
			//	set default value...
			m_FormatIndex = 0;
			// Both indices are stored exactly as given, with no range check against any list.
			m_ResolutionIndex = 1;

			m_VideoCodec = SettingVideoCodec.AVC;
			m_Bitrate = 100000;
			m_FrameRate = 29.97;
			m_FrameAspectW = 16;
			m_FrameAspectH = 9;

			m_AudioCodec = SettingAudioCodec.AAC;
			m_AudioChannels = SettingAudioChannels.Stereo;
			// Codec and format are kept as separate values, so AAC as the codec and PCM as the
			// format sit side by side with no check between them.
			m_AudioFormat = SettingAudioFormat.PCM;

			m_InterlaceType = SettingInterlaceType.PROGRESSIVE;
			m_ContainerType = SettingContainerType.MP4;

			// 1920x1080 reduces to 16:9 when both are divided by 120, which matches m_FrameAspectW
			// and m_FrameAspectH. Nothing recomputes the aspect, so changing one pair without the
			// other lets them disagree.
			m_Width = 1920;
			m_Height = 1080;
			// Both durations are doubles, so fractional values are kept. The default transition is
			// a quarter of the default image duration.
			m_ImageDuration = 8;
			m_TransitionDuration = 2;

			m_ProjectName = "Untitled";
			m_ProjectPath = "";
			// GetFolderPath returns an empty string when the Videos folder does not exist, so
			// exportPath may start out empty.
			m_ExportPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
			m_StartProject = "";

			m_EnableAudioScrubbing = false;
		}


		public int formatIndex
		{
			get { return m_FormatIndex; }
			set { m_FormatIndex = value; }
		}

		public int resolutionIndex
		{
			get { return m_ResolutionIndex; }
			set { m_ResolutionIndex = value; }
		}

		public SettingVideoCodec videoCodec
		{
			get { return m_VideoCodec; }
			set { m_VideoCodec = value; }
		}

		public int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public int bitrate
		{
			get { return m_Bitrate; }
			set { m_Bitrate = value; }
		}

		public double frameRate
		{
			get { return m_FrameRate; }
			set { m_FrameRate = value; }
		}

		public int frameAspectW
		{
			get { return m_FrameAspectW; }
			set { m_FrameAspectW = value; }
		}

		public int frameAspectH
		{
			get { return m_FrameAspectH; }
			set { m_FrameAspectH = value; }
		}

		public SettingAudioCodec audioCodec
		{
			get { return m_AudioCodec; }
			set { m_AudioCodec = value; }
		}

		public SettingAudioChannels audioChannels
		{
			get { return m_AudioChannels; }
			set { m_AudioChannels = value; }
		}

		public SettingAudioFormat audioFormat
		{
			get { return m_AudioFormat; }
			set { m_AudioFormat = value; }
		}

		public SettingInterlaceType interlaceType
		{
			get { return m_InterlaceType; }
			set { m_InterlaceType = value; }
		}

		public SettingContainerType containerType
		{
			get { return m_ContainerType; }
			set { m_ContainerType = value; }
		}

		public double autoPlay
		{
			get { return m_AutoPlay; }
			set { m_AutoPlay = value; }
		}

		public double imageDuration
		{
			get { return m_ImageDuration; }
			set { m_ImageDuration = value; }
		}

		public double transitionDuration
		{
			get { return m_TransitionDuration; }
			set { m_TransitionDuration = value; }
		}

		public string projectName
		{
			get { return m_ProjectName; }
			set { m_ProjectName = value; }
		}

		public string projectPath
		{
			get { return m_ProjectPath; }
			set { m_ProjectPath = value; }
		}

		/// <summary>
		/// Assigning this replaces the Videos-folder default, and any string, including null, is
		/// stored unchanged.
		/// </summary>
		public string exportPath
		{
			get { return m_ExportPath; }
			set { m_ExportPath = value; }
		}

		public string startProject
		{
			get { return m_StartProject; }
			set { m_StartProject = value; }
		}

		public bool enableAudioScrubbing
		{
			get { return m_EnableAudioScrubbing; }
			set { m_EnableAudioScrubbing = value; }
		}
	};

};
