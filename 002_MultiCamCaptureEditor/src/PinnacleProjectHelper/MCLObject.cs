/*
 * Base for objects written into project XML: subclasses override ClassName and the protected
 * Store. The public Store creates an Object element tagged with the class name, lets the object
 * fill it, and appends it to the parent only when that succeeds.
 */
using System;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    internal class MCLObject
    {

        virtual protected string ClassName { get { return "MCLObject"; } }

        virtual protected bool Store(System.Xml.XmlDocument doc, ref System.Xml.XmlElement parent)
        {
            return false;
        }

        public bool Store(MCLObject obj, System.Xml.XmlDocument doc, ref System.Xml.XmlElement parent)
        {
            System.Xml.XmlElement objElement = doc.CreateElement("Object");
            objElement.SetAttribute("ClassName", obj.ClassName);

            if (!obj.Store(doc, ref objElement))
                return false;

            parent.AppendChild(objElement);
            return true;
        }

        unsafe protected void AddAttribute(System.Xml.XmlElement element, string name, double value)
        {
            // Writes the raw IEEE 754 bits in hex, then the value to four significant digits, e.g.
            // 1.0 gives 3ff0000000000000(1).
            string sv = string.Format("{0:x}({1:g4})", *(UInt64*)&value, value);
            element.SetAttribute(name, sv);
        }

    }
}
