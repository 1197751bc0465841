/*
 * Writes one filter into a project XML tree as two sibling elements: a CNGObject holding the
 * property name, then a CNGFilter whose FilterProperty/Property child carries fixed type and CRC
 * values plus this instance's PropertyID and MemoryID. The public MCLObject.Store wraps both in an
 * Object element whose ClassName is CNGFilter.
 */
using System;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    internal class Filter : MCLObject
    {
        public Filter()
        {
        }

        protected override string ClassName { get { return "CNGFilter"; } }

        protected override bool Store(XmlDocument doc, ref XmlElement parent)
        {
            // If any of the three strings is empty, nothing is written, and returning false makes
            // the public Store skip appending its wrapper.
            if (string.IsNullOrEmpty(this.MemoryID) || string.IsNullOrEmpty(this.PropertyID) || string.IsNullOrEmpty(this.PropertyName))
                return false;

            //CNGObject
            System.Xml.XmlElement objElement = doc.CreateElement("CNGObject");
            System.Xml.XmlElement objName = doc.CreateElement("Name");
            objName.InnerText = PropertyName;
            objElement.AppendChild(objName);
            // Appended before the filter element, so the name comes first inside the wrapper.
            parent.AppendChild(objElement);

            //CNGFilter
            System.Xml.XmlElement cngFilterElement = doc.CreateElement("CNGFilter");
            cngFilterElement.SetAttribute("Priority", "0");

            //FilterProperty
            System.Xml.XmlElement filterPropElem = doc.CreateElement("FilterProperty");
            filterPropElem.SetAttribute("ID", "0");

            System.Xml.XmlElement propElem = doc.CreateElement("Property");
            propElem.SetAttribute("PropertyType", "10002");
            propElem.SetAttribute("PropertyCRC", "47b85c12"); //uint32
            propElem.SetAttribute("PropertyID", PropertyID); //Guid (PE GUID)
            propElem.SetAttribute("MemoryID", MemoryID); //Guid (PE GUID)

            filterPropElem.AppendChild(propElem);
            cngFilterElement.AppendChild(filterPropElem);
            parent.AppendChild(cngFilterElement);

            return true;
        }

        readonly public static string PropertyEffectID = "071FABDD-3A1C-49A3-9D6C-B9D41B339277";

        public string MemoryID = string.Empty;
        public string PropertyID = string.Empty;
        public string PropertyName = string.Empty;
    }
}
