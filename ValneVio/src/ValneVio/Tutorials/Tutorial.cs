/*
 * Builds one tutorial entry from an XML element. Load walks the element's children once, fills
 * name, duration, category and description from matching children, and collects each link child as
 * a TutorialLink. The entry counts as valid only when both a name and at least one link were
 * found.
 */
using System.Collections.Generic;
using System.Xml;
using System.Net;
using ValneVio.Xml;


namespace ValneVio.Tutorials
{
    public class Tutorial
    {
        private string name = string.Empty;
        private List<TutorialLink> links = new List<TutorialLink>();
        private string duration = string.Empty;
        private string category = string.Empty;
        private string description = string.Empty;


        public Tutorial()
        {
        }

        public string Name
        {
            get { return name; }
        }

        public string Category
        {
            get { return category; }
        }

        public string Duration
        {
            get { return duration; }
        }

        public string Description
        {
            get { return description; }
        }

        public List<TutorialLink> Links
        {
            get { return links; }
        }

        /// <summary>
        /// Every child is tested against every field, so the children may appear in any order.
        /// Links are appended to the existing list, so calling Load twice on one instance
        /// accumulates links.
        /// </summary>
        public bool Load(XmlNode parent)
        {
            bool loadedName = false, loadedLinks = false;
            foreach (XmlNode nd in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadString(nd, MT.Soltetix_TutorialLibrary_Name, ref this.name) == true)
                {
                    loadedName = true;
                }

                if (nd.Name == MT.Soltetix_TutorialLibrary_Link)
                {
                    TutorialLink tl = new TutorialLink();
                    // Link text is HTML-decoded, e.g. "a&amp;b" becomes "a&b"; the name attribute
                    // is optional, and Name stays null without it.
                    tl.Link = WebUtility.HtmlDecode(nd.InnerText);
                    string linkText = string.Empty;
                    if (XmlUtils.GetNodeAttribute(nd, MT.Soltetix_TutorialLibrary_Name, out linkText) == true)
                    {
                        tl.Name = linkText;
                    }

                    this.links.Add(tl);
                    loadedLinks = true;
                }

                XmlUtils.TryToLoadString(nd, MT.Soltetix_TutorialLibrary_Duration, ref this.duration);
                XmlUtils.TryToLoadString(nd, MT.Soltetix_TutorialLibrary_Category, ref this.category);
                XmlUtils.TryToLoadString(nd, MT.Soltetix_TutorialLibrary_Description, ref this.description);
            }

            // Both flags must be set; a tutorial with a name but no link yields false.
            return (loadedName & loadedLinks);
        }
    }
}
