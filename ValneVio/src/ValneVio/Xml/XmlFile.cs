/*
 * Shared state for XML load and save files: Init stores the file name, remembers the thread's
 * culture and switches the thread to the invariant culture, which Close in the subclasses
 * restores.
 */
using System.Globalization;
using System.Threading;

namespace ValneVio.Xml
{
    public class XmlFile
    {
        protected string fileName;
        protected CultureInfo originalCulture;

        public XmlFile() { }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        protected void Init(string fileName)
        {
            this.fileName = fileName;
            originalCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }
}
