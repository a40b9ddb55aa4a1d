/*
 * Loading context holding one string-to-string map, ChangedResources, created empty and returned
 * by reference so callers share and modify it.
 */
using System.Collections.Generic;

namespace ValneVio.Xml
{
    public class XmlLoadingContext
    {
        private Dictionary<string, string> resMap = new Dictionary<string, string>();

        public XmlLoadingContext() { }

        public Dictionary<string, string> ChangedResources
        {
            get
            {
                return resMap;
            }
        }
    }
}
