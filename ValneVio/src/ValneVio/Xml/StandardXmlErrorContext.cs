/*
 * A saving context that also gathers error messages in the order they are added; Errors hands out
 * the list itself, so callers see later additions and may edit it.
 */
using System.Collections.Generic;

namespace ValneVio.Xml
{
    public class StandardXmlErrorContext : XmlSavingContext
    {
        List<string> _errorsList = new List<string>();

        public StandardXmlErrorContext()
        {
        }

        public void AddError(string errStr)
        {
            _errorsList.Add(errStr);
        }

        public List<string> Errors
        {
            get
            {
                return _errorsList;
            }
        }
    }
}
