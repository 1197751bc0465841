/*
 * Holds the settings for one export as public fields that callers set directly. The constructor
 * fills in defaults: an MP4 file with AVC video and AAC audio, 1920x1080 at 29.97 frames per
 * second with a 16:9 aspect, and 48000 Hz, 2-channel, 16-bit audio.
 */
namespace Capture
{
	public class ExportInfo
	{
		public SettingContainerType containerType;

		public SettingVideoCodec videoCodec;
		public SettingAudioCodec audioCodec;
		public SettingInterlaceType interlaceType	;

		public string filePath;

		public ExportProgressCallback exportProgressCallback;
		public ExportFinishCallback exportFinishCallback;

		public int width;
		public int height;
		public double frameRate;
		public int frameAspectW;
		public int frameAspectH;
		public int bitrate;

		public int sampleRate;
		public int channels;
		public int bitsPerSample;
		public int volume;

		public ExportInfo()
		{
			containerType	= SettingContainerType.MP4;

			videoCodec		= SettingVideoCodec.AVC;
			audioCodec		= SettingAudioCodec.AAC;
			interlaceType	= SettingInterlaceType.PROGRESSIVE;

			filePath		= "";

			// Both callbacks start null, and filePath starts empty, until a caller assigns them.
			exportProgressCallback = null;
			exportFinishCallback = null;

			width				= 1920;
			height				= 1080;
			frameRate			= 29.97;
			frameAspectW		= 16;
			frameAspectH		= 9;
			bitrate				= 100000;

			sampleRate			= 48000;
			channels			= 2;
			bitsPerSample		= 16;

			volume				= 0;
		}
	}
}
