/*
 * Represents one recent project: its file path, a display name cut from that path and a thumbnail.
 * The thumbnail comes from the project's XML: the main track is found by its TrackName, and the
 * first video or picture clip whose file still exists supplies the image. Only ProjectThumb raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml;
using System.Windows.Interop;
using Capture;

namespace MultiCamCaptureEditor
{
    public class RecentProjectModel : INotifyPropertyChanged
    {
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        private string _projectName;
        private string _filepath;
        private BitmapSource _projectThumb;

        /// <summary>
        /// Leaves every field null. FilePath, ProjectName and ProjectThumb can be set afterwards.
        /// </summary>
        public RecentProjectModel()
        {

        }

        /// <summary>
        /// The name is the text between the last backslash and the last dot, so C:\work\demo.xml
        /// gives demo. With no backslash the name starts at index 0. The path needs a dot after the
        /// last backslash for Substring to succeed. The thumbnail is loaded right away.
        /// </summary>
        public RecentProjectModel(string filepath)
        {
            this._filepath = filepath;
            int index_left = filepath.LastIndexOf('\\');
            int index_right = filepath.LastIndexOf('.');
            this._projectName = filepath.Substring(index_left + 1, index_right - index_left - 1);
            LoadProjectThumb();
        }

        /// <summary>
        /// The ProjectName and FilePath setters raise no PropertyChanged.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set { this._projectName = value; }
        }

        public string FilePath
        {
            get
            {
                return _filepath;
            }
            set { this._filepath = value; }
        }

        public BitmapSource ProjectThumb
        {
            get
            {
                return _projectThumb;
            }
            set
            {
                this._projectThumb = value;
                OnPropertyChanged("ProjectThumb");
            }
        }

        /// <summary>
        /// Parses the project file as XML. If loading throws for any reason, the thumbnail is left
        /// as it was.
        /// </summary>
        public void LoadProjectThumb()
        {
            // Open the project file and get the main track
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(_filepath);
            }
            catch (Exception)
            {
                return;
            }
            GetMainTrackFile(xmlDoc);
        }

        // Find the main track from the Project document
        private void GetMainTrackFile(XmlDocument xml)
        {
            XmlElement projectXML = null;

            foreach (XmlNode xmlNode in xml.ChildNodes)
            {
                XmlElement xmlElement = xmlNode as XmlElement;
                if (xmlElement != null)
                {
                    if (xmlElement.Name == "MultiCamCaptureAndEditing")
                    {
                        foreach (XmlNode childNode in xmlElement.ChildNodes)
                        {
                            XmlElement childElement = childNode as XmlElement;
                            if (childElement != null && childElement.Name == "TimelineStreams")
                            {
                                foreach (XmlNode childNode2 in childElement.ChildNodes)
                                {
                                    XmlElement childElement2 = childNode2 as XmlElement;
                                    {
                                        if (childElement2 != null && childElement2.GetAttribute("TrackName") == "MultiCam_Track")
                                        {
                                            projectXML = childElement2;
                                            break;                                          
                                        }
                                    }
                                 }
                            }
                        }
                    }
                }
            }
            // Without a main track the thumbnail field is cleared directly, with no change
            // notification.
            if (projectXML == null)
            {
                this._projectThumb = null;
                return;
            }
            // Takes the first Clip, in document order, whose Type is Video or Picture and whose
            // SourcePath exists on disk. Other clips and missing files are skipped.
            foreach (XmlNode clipNode in projectXML.ChildNodes)
            {
                XmlElement child = clipNode as XmlElement;
                if (child != null && child.Name == "Clip")
                {
                    if (child.GetAttribute("Type") == "Video")
                    {
                        string path = child.GetAttribute("SourcePath");
                        if (File.Exists(path))
                        {
                            // Fixed value passed to CaptureManager.GetVideoThumbnail for every
                            // video thumbnail.
                            double x = 0.5646551724137931;
                            FrameData frameData = CaptureManager.GetVideoThumbnail(path, x);
                            updateImage(frameData);
                            break;
                        }
                    }
                    else if (child.GetAttribute("Type") == "Picture")
                    {
                        string pic_path = child.GetAttribute("SourcePath");
                        if (File.Exists(pic_path))
                        {
                            FrameData frameData = CaptureManager.GetImageThumbnail(child.GetAttribute("SourcePath"));
                            updateImage(frameData);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through the ProjectThumb setter so bound views are notified.
        /// </summary>
        private void updateImage(FrameData frame)
        {
            ProjectThumb = DBImporter.CreateBitmapSource(frame);
        }

    }
}
