/*
 * Base class for the timeline's XML document objects. The static Load picks a concrete type from
 * the element name and lets that type's Load override fill it. The base Load and Store return
 * false, so a type without an override reports failure. The helpers format and parse doubles in
 * en-US culture so saved files read the same on any locale.
 */
using System.Globalization;
using System.Xml;

namespace MultiCamCaptureEditor
{
    public abstract class DocObject
    { 
       
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }


        /// <summary>
        /// Returns true only when the element is non-null, its name is "Sequence", "Track" or
        /// "Clip", and that object's Load succeeds. In every other case obj is null.
        /// </summary>
        static public bool Load(XmlElement element , out DocObject obj)
        {
            obj = null;
            if (element != null)
            {
                DocObject TimelineObj = null;
                if (element.Name == "Sequence") TimelineObj = new Sequence();
                else if (element.Name == "Track") TimelineObj = new Track();
                else if (element.Name == "Clip") TimelineObj = new Clip();

                if (TimelineObj != null && TimelineObj.Load(element))
                {
                    obj= TimelineObj;
                    return true;
                }
            }
            return false;
        }

        public virtual bool Load(XmlElement parent)
        {
            return false;
        }

        public virtual bool Store(XmlDocument doc, XmlElement parent)
        {
            return false;
        }

        protected string double2GlobleString(double value)
        {
            return value.ToString(new CultureInfo("en-US"));
        }

        /// <summary>
        /// NumberStyles.Float accepts a sign, a decimal point and an exponent but not thousands
        /// separators. Any parse failure returns defaultValue.
        /// </summary>
        protected double GlobleString2Double(string value, double defaultValue)
        {
            double result;
            if (double.TryParse(value, NumberStyles.Float, new CultureInfo("en-US"), out result))
                return result;
            else
                return defaultValue;
        }

        protected string _name = "DocObject";
    }
}
