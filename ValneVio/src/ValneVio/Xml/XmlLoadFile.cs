/*
 * Opens an XML document for reading, from a path or an XmlReader, and checks that its document
 * element has the expected name before exposing it as RootNode. Open goes through Init, so the
 * thread stays in the invariant culture while loading, and Close restores the previous culture and
 * closes the reader from a successful reader-based Open. On any load or validation failure Open
 * logs the exception, clears the document and root, and returns false instead of throwing.
 */
using ValneVio.SystemUtils;
using System;
using System.Threading;
using System.Xml;

namespace ValneVio.Xml
{
    public class XmlLoadFile : XmlFile
    {
        private XmlDocument _doc;
        private XmlNode _rootNode;
        private XmlLoadingContext _context;
        /// <summary>
        /// Set only after a successful reader-based Open, so that Close can close it.
        /// </summary>
        private XmlReader _reader;

        public XmlLoadFile() { }
        /// <summary>
        /// Wraps an already parsed document; its document element becomes the root without any name
        /// check.
        /// </summary>
        public XmlLoadFile(XmlDocument doc, string filename)
        {
            Init(filename);
            _doc = doc;
            _rootNode = _doc.DocumentElement;
        }

        public XmlNode RootNode
        {
            get
            {
                return _rootNode;
            }
        }

        public XmlLoadingContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Open xml file and prepare data to read
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="rootName">name of root node(start node of xml data to read)</param>
        /// <returns>Returns 'true' when load successfully</returns>
        public bool Open(string fileName, string rootName, XmlLoadingContext context)
        {
            _context = context;

            Init(fileName);

            try
            {
                _doc = new XmlDocument();
                // The document element is taken as the root.
                _doc.Load(fileName);          // load root node

                if (_doc.FirstChild == null)
                {
                    throw new Exception("XML doc. does not exist first child");
                }

                // The document element is used whether or not a declaration or comments precede it.
                _rootNode = _doc.DocumentElement;   // load root element

                if (_rootNode == null)
                {
                    throw new Exception("XML doc. does not exist root node");
                }
                // Exact, case-sensitive match on the element name, so a document whose root is
                // <Settings> is rejected when <Config> is expected.
                if (_rootNode.Name != rootName)
                {
                    throw new Exception("XML doc. is not suitable");
                }
            }

            catch (Exception e)
            {
                _rootNode = null;
                _doc = null;

                EZLogger.Error(e.ToString());

                return false;
            }

            return true;
        }

        public bool Open(XmlReader reader, string rootName, XmlLoadingContext context)
        {
            _context = context;

            Init(fileName);

            try
            {
                _doc = new XmlDocument();
                _doc.Load(reader);
                SetRootNode(rootName);
                _reader = reader;
            }
            catch (Exception e)
            {
                _rootNode = null;
                _doc = null;

                EZLogger.Error(e.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Close xml file if opened
        /// </summary>
        public void Close()
        {
            // Restores the culture saved by Init; until this runs, the thread keeps the invariant
            // culture.
            Thread.CurrentThread.CurrentCulture = originalCulture;
            if(_reader != null) _reader.Close();
        }

        /// <summary>
        /// Same checks as the path-based Open; the exceptions thrown here are caught and logged by
        /// the caller.
        /// </summary>
        private void SetRootNode(string rootName)
        {
            if (_doc.FirstChild == null)
            {
                throw new Exception("XML doc. does not exist first child");
            }

            _rootNode = _doc.DocumentElement;   // load root element

            if (_rootNode == null)
            {
                throw new Exception("XML doc. does not exist root node");
            }
            if (_rootNode.Name != rootName)
            {
                throw new Exception("XML doc. is not suitable");
            }
        }
    }
}
