/*
 * Holds one camera configuration: the chosen video and audio devices, resolution, encoding, frame
 * rate, latency and anti level. It can report whether another configuration's capture parameters
 * differ.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    public class CameraSetting
    {
        public class DeviceInfo
        {
            public DeviceInfo(string id, string name, string serial)
            {
                Id = id;
                Name = name;
                Serial = serial;
            }

            public string Id { get; set; }
            public string Name { get; set; }
            public string Serial { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        public DeviceInfo VideoDeviceInfo { get; set; }
        public DeviceInfo AudioDeviceInfo { get; set; }
        public string Resolution { get; set; }
        public string Encode { get; set; }
        public int FrameRate { get; set; }
        public int Anti { get; set; }
        public int Latency { get; set; }

        public bool AntiEnabled { get; set; }

        /// <summary>
        /// Returns true when any capture parameter differs; the device infos are not compared. Anti
        /// counts only while this instance's AntiEnabled is false. For example, with Anti 0 against
        /// 2, AntiEnabled true and everything else equal, the result is false.
        /// </summary>
        public bool Diff(CameraSetting source)
        {
            return !(source.Resolution == this.Resolution && source.Encode == this.Encode && source.FrameRate == this.FrameRate
                && source.Latency == this.Latency && (source.Anti == this.Anti || AntiEnabled));
        }
    }
}
