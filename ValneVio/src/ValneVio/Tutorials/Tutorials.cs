/*
 * Loads a tutorial library settings file. It opens the XML file with RequiredXmlName as the
 * expected root name, reads the online link, and turns each tutorial child into a Tutorial. Only
 * tutorials whose Load succeeds are kept, and AvailableTutorials and OnlineLink expose the result.
 */
using System.Collections.Generic;
using System.Xml;
using ValneVio.Xml;
using System.Windows.Forms;

namespace ValneVio.Tutorials
{
    public class Tutorials
    {
        private string requiredXmlName = MT.Soltetix_TutorialLibrary;
        private string onlineLink = string.Empty;
        private List<Tutorial> availableTutorials = new List<Tutorial>();

        public Tutorials()
        {
        }

        public string RequiredXmlName
        {
            get { return requiredXmlName; }
            set { requiredXmlName = value; }
        }

        public List<Tutorial> AvailableTutorials
        {
            get { return availableTutorials; }
        }

        public string OnlineLink
        {
            get { return onlineLink; }
        }

        public bool LoadTutorialSettFile(string filename)
        {
            // The list is replaced before opening, so a failed open leaves AvailableTutorials
            // empty rather than holding the previous file's entries.
            this.availableTutorials = new List<Tutorial>();

            XmlLoadFile xmlloadFile = new XmlLoadFile();
            if (xmlloadFile.Open(filename, requiredXmlName, null) == false)
            {
                return false;
            }

            foreach (XmlNode nd in xmlloadFile.RootNode.ChildNodes)
            {
                XmlUtils.TryToLoadString(nd, MT.Soltetix_TutorialLibrary_OnlineLink, ref this.onlineLink);

                if (nd.Name == MT.Soltetix_TutorialLibrary_Tutorial)
                {
                    Tutorial tutorial = new Tutorial();
                    if (tutorial.Load(nd) == true)
                    {
                        this.availableTutorials.Add(tutorial);
                    }
                }
            }

            xmlloadFile.Close();
            // True whenever the file opened, even if no tutorial passed Load and the list is
            // empty.
            return true;
        }
    }
}
