/*
 * Keeps the editor's one Sequence and moves it to and from an XML file whose root element is
 * MCCDocument. Load replaces the sequence and remembers the path only when a child element loads
 * as a Sequence. Store asks the sequence to write itself under a new root, then saves that root to
 * the file. Listeners hear about edits through DocumentChanged, which callers raise with
 * NotifyDocumentChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MultiCamCaptureEditor
{
    public class Document
    {
        public Document()
        {
            // Starts with an empty sequence so Store and the Sequence property work before any
            // Load.
            _seq = new Sequence();
            _undoList = new List<uint>();
            _redoList = new List<uint>();
        }
        
        public bool Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);

                // The document's first node must be an element named MCCDocument with at least one
                // child, or Load returns false.
                XmlElement docElement = doc.FirstChild as XmlElement;
                if (null != docElement && docElement.Name == "MCCDocument" && docElement.ChildNodes.Count != 0)
                {
                    foreach (var n in docElement.ChildNodes)
                    {
                        XmlElement node = n as XmlElement;
                        DocObject obj = null;
                        // Children that load as something other than a Sequence are skipped, and
                        // the first Sequence found ends the loop.
                        if (DocObject.Load(node, out obj))
                        {
                            if (obj is Sequence)
                            {
                                _seq = obj as Sequence;
                                _path = path;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A read or parse failure leaves the current sequence and path unchanged.
                return false;
            }
            return false;
        }

        public bool Store(string path)
        {
            XmlDocument doc = new XmlDocument();
            var xe = doc.CreateElement("MCCDocument");
            // If the sequence cannot write itself, no file is touched.
            if (_seq.Store(doc, xe))
            {
                try
                {
                    // FileMode.Create overwrites any existing file at path.
                    using (FileStream file = new FileStream(path, FileMode.Create))
                    {
                        doc.AppendChild(xe);
                        doc.Save(file);
                    }
                    return true;
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
                catch (System.Security.SecurityException)
                {
                }
                catch (FileNotFoundException)
                {
                }
                catch (IOException)
                {
                }
            }
            // Store never updates Path, even when saving to a new location.
            return false;
        }

        public void Close()
        {
        }

        public string Path
        {
            get { return _path; }
        }

        public void NotifyDocumentChanged(DocumentChangedEventArgs.ChangeType type)
        {
            if (null != DocumentChanged)
                DocumentChanged(this, new DocumentChangedEventArgs(type));
        }

        public Sequence Sequence
        {
            get { return _seq; }
            set { _seq = value; }
        }

        List<uint> _undoList;
        List<uint> _redoList;
        
        public event DocumentChangedEventHandle DocumentChanged;

        string _path;

        Sequence _seq;
    }
}
