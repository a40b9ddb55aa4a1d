/*
 * Holds a string-to-string dictionary created empty with each instance; the getter hands out that
 * same dictionary, so callers fill and read it directly.
 */
using ValneVio.SystemUtils;
using System.Collections.Generic;


namespace ValneVio.Xml
{
    public class XmlSavingContext
    {
        private Dictionary<string, string> _changedResources = new Dictionary<string, string>();

        public XmlSavingContext()
        {
        }

        public Dictionary<string, string> ChangedResources
        {
            get { return _changedResources; }
        }
    }
}
