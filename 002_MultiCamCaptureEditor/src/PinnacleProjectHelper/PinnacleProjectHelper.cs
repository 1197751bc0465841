/*
 * Exports an editor document to a project file in two stages. The document is first saved into an
 * SDK XML document, which Init then embeds in a project Document before that Document is written
 * to the given path.
 */
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class PinnacleProjectHelper
    {
        private List<string> _fileList;

        private string _path;

        /// <summary>
        /// Returns false when either save reports failure; exceptions thrown by Init are not caught
        /// here.
        /// </summary>
        public static bool CreatePinnacleProject(MultiCamCaptureEditor.Document document, string path)
        {
            MultiCamSDKDocument multiCamSDKDoc = new MultiCamSDKDocument(document);
            XmlDocument multiCamSDKXmlDoc = new XmlDocument();
            if (!multiCamSDKDoc.Save(ref multiCamSDKXmlDoc))
                return false;
            Document doc = new Document(path);
            doc.Init(multiCamSDKXmlDoc, document);
            if (!doc.Save())
                return false;
            return true;
        }

        /// <summary>
        /// Being private, the constructor leaves the static method as the only way in.
        /// </summary>
        private PinnacleProjectHelper(List<string> fileList, string path)
        {
            _fileList = fileList;
            _path = path;
        }
    }
}
