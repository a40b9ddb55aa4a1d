/*
 * Builds a new XML document for writing. Init creates the UTF-8 declaration and a root element,
 * returned through an out parameter, and switches the thread to the invariant culture. Callers
 * then append content under that root, and Close saves the document to the stored file name and
 * releases it. Nothing is written to disk before Close.
 */
using ValneVio.SystemUtils;
using System;
using System.Xml;

namespace ValneVio.Xml
{
    public class XmlSaveFile : XmlFile
    {
        private XmlDocument _doc;
        private XmlSavingContext _context;

        public XmlSaveFile() { }
        public XmlSaveFile(XmlDocument doc, string xmlFileName)
        {
            _doc = doc;
            Init(xmlFileName);
        }

        /// <summary>
        /// Lets the save file be passed where an XmlDocument is expected; after Close this yields
        /// null.
        /// </summary>
        public static implicit operator XmlDocument(XmlSaveFile xsf)
        {
            return xsf.XmlDoc;
        }

        public XmlDocument XmlDoc
        {
            get
            {
                return _doc;
            }
        }

        public XmlSavingContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Make xml file and prepare data writing.
        /// </summary>
        /// <param name="fileName">file name to make</param>
        /// <param name="rootName">root node name to write data</param>
        /// <returns>Returns 'true' when make and prepared successfully.</returns>
        public bool Init(string rootElemName, out XmlElement rootElem, string fileName, XmlSavingContext context)
        {
            _context = context;

            // Calls the base Init(string), which records the path and switches the culture before
            // the document is built.
            Init(fileName);

            try
            {
                _doc = new XmlDocument();

                XmlDeclaration xmldecl = _doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                _doc.AppendChild(xmldecl);            // write xml declaration

                rootElem = _doc.CreateElement(rootElemName);

                _doc.AppendChild(rootElem);
            }
            catch (Exception e)
            {
                EZLogger.Error("Can't make xml file");
                EZLogger.Error(e.ToString());

                rootElem = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close xml file.
        /// </summary>
        /// <returns>Returns 'true' when saved successfully.</returns>
        public bool Close()
        {
            // Returns false when there is no document, which covers a file that was never
            // initialised and a second Close.
            if (_doc == null)
            {
                return false;
            }

            try
            {
                _doc.Save(fileName);
            }
            catch (Exception e)
            {
                EZLogger.Error("Can't make xml file");
                EZLogger.Error(e.ToString());

                _doc = null;
                return false;
            }

            // The previous culture comes back here, after the save succeeds, and the document is
            // released so later Close calls return false.
            System.Threading.Thread.CurrentThread.CurrentCulture = originalCulture;
            _doc = null;
            return true;
        }
    }
}
