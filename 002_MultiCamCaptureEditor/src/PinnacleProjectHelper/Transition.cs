/*
 * Describes one video transition for a project XML file and writes it into an XmlDocument. Seven
 * groups of static string constants give the ID, display name, property ID, memory ID and content
 * for each transition kind. Store reads MemoryID, PropertyID and PropertyName, which are inherited
 * from Filter, so those must be set before Store is called. The constants are not read anywhere in
 * this class.
 */
namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class Transition : Filter
    {
        /// <summary>
        /// Matches the element name that Store writes for the transition body.
        /// </summary>
        protected override string ClassName => "CNGTransition";

        /// <summary>
        /// Written as is into the CreatorID attribute of the CNGObject element. Store does not
        /// check it, so the attribute is written whether or not a value was ever assigned.
        /// </summary>
        public string CreateId = string.Empty;

        /// <summary>
        /// Each transition has five constants in the same order: ID, Name, PropertyID, MemoryID,
        /// Content. All seven groups share one PropertyID value and differ in ID, name and
        /// MemoryID.
        /// </summary>
        public static readonly string TransitionSlideRightID = "A4D94E67-4324-4B32-9222-2FA06F73E4E1";
        public static readonly string TransitionSlideRightName = "Slide Right";
        public static readonly string TransitionSlideRightPropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionSlideRightMemoryID = "c32s:dbba1e38-97c";
        public static readonly string TransitionSlideRightContent = "";

        public static readonly string TransitionSlideDownID = "7CEAB850-6C47-43F0-A8B0-C45E32DB3B90";
        public static readonly string TransitionSlideDownName = "Slide Down";
        public static readonly string TransitionSlideDownPropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionSlideDownMemoryID = "c32s:a50970ca-290";
        public static readonly string TransitionSlideDownContent = "";

        public static readonly string TransitionSlideLeftID = "3A9EEFFC-9AB7-47A6-B78E-3A7569AE0720";
        public static readonly string TransitionSlideLeftName = "Slide Left";
        public static readonly string TransitionSlideLeftPropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionSlideLeftMemoryID = "c32s:9d6529c7-290";
        public static readonly string TransitionSlideLeftContent = "";

        public static readonly string TransitionSlideUpID = "6F60635E-7715-4230-9DC8-AE0570666FEB";
        public static readonly string TransitionSlideUpName = "Slide Up";
        public static readonly string TransitionSlideUpPropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionSlideUpMemoryID = "c32s:2ffa5687-980";
        public static readonly string TransitionSlideUpContent = "";

        public static readonly string TransitionClockWipeID = "E1A283E8-AE71-4093-88BC-6DAB57A6AFBC";
        public static readonly string TransitionClockWipeName = "Clock wipe";
        public static readonly string TransitionClockWipePropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionClockWipeMemoryID = "c32s:eb2993ec-290";
        public static readonly string TransitionClockWipeContent = "";

        public static readonly string TransitionCrossFadeID = "FE174F70-06AB-4A88-A111-395AFFFBEADC";
        public static readonly string TransitionCrossFadeName = "Cross Dissolve";
        public static readonly string TransitionCrossFadePropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionCrossFadeMemoryID = "c32s:66feccc3-2fc";
        public static readonly string TransitionCrossFadeContent = "";

        public static readonly string TransitionFadeInOutID = "183FD1F6-230A-453C-96C2-081E75698310";
        public static readonly string TransitionFadeInOutName = "Fade in or out";
        public static readonly string TransitionFadeInOutPropertyID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";
        public static readonly string TransitionFadeInOutMemoryID = "c32s:6449bd33-19c";
        public static readonly string TransitionFadeInOutContent = "";

        /// <summary>
        /// Returns false without touching parent when any of the three inherited values is null or
        /// empty, so callers can tell that an incomplete transition was skipped. On success it
        /// appends two sibling elements to parent, CNGObject first and then CNGTransition, and
        /// returns true.
        /// </summary>
        protected override bool Store(System.Xml.XmlDocument doc, ref System.Xml.XmlElement parent)
        {
            if(string.IsNullOrEmpty(MemoryID) || string.IsNullOrEmpty(PropertyID) || string.IsNullOrEmpty(PropertyName))
                return false;

            System.Xml.XmlElement objEl = doc.CreateElement("CNGObject");
            objEl.SetAttribute("CreatorID", this.CreateId);

            System.Xml.XmlElement nameEl = doc.CreateElement("Name");
            nameEl.InnerText = PropertyName;
            objEl.AppendChild(nameEl);
            // The object element is attached before the transition element is built, so both
            // become direct children of parent rather than one nesting the other.
            parent.AppendChild(objEl);

            System.Xml.XmlElement el1 = doc.CreateElement("CNGTransition");
            System.Xml.XmlElement el2 = doc.CreateElement("TransitionProperty");
            el2.SetAttribute("ID", "0");
            System.Xml.XmlElement el3 = doc.CreateElement("Property");
            // Type and CRC are the same for every transition; only PropertyID and MemoryID come
            // from the instance.
            el3.SetAttribute("PropertyType", "1000a");
            el3.SetAttribute("PropertyCRC", "70d094a8");
            el3.SetAttribute("PropertyID", this.PropertyID);
            el3.SetAttribute("MemoryID", this.MemoryID);
            el2.AppendChild(el3);

            el1.AppendChild(el2);
            parent.AppendChild(el1);

            return true;
        }


    }
}
