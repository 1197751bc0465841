/*
 * Holds a small value/id pair type and one SettingData instance that is created on first request
 * and then shared through a static accessor.
 */
namespace MultiCamCaptureEditor.Model
{
    public class itemStruct
    {
        public double value = 0;
        public int id = 0;
    }
    public class SettingManager
    {
        static SettingData _settingData = null;
        public static SettingData GetData()
        {
            if (_settingData == null)
            {
                _settingData = new SettingData();
            }
            return _settingData;
        }
    }
}
