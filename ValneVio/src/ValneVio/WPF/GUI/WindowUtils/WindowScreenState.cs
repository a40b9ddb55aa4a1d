using ValneVio.Xml;
using System.Windows;
using System.Xml;

namespace ValneVio.WPF.GUI.WindowUtils
{
    /// <summary>
    /// This class stores the state of a window in respect to what monitor
    /// it is on, its location and its window state information. We can store
    /// this state information in an XML file and restore it back from the
    /// same XML file.
    /// </summary>
    public class WindowScreenState
    {
        /// <summary>
        /// Rect and State are the only values written by Save and read back by Load.
        /// </summary>
        private WindowState windowState;
        private Rect rect = new Rect(0, 0, 0, 0);

        public WindowScreenState()
        {
        }

        public WindowScreenState(Rect rect, WindowState state)
        {
            this.rect = rect;
            this.windowState = state;
        }

        public Rect Rect { get => rect; set => rect = value; }
        public WindowState State { get => windowState; set => windowState = value; }

        #region Save and load

        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            XmlUtils.SaveWPFRect(saveFile.XmlDoc, parent, "WindowScreenState_Rect", this.rect);
            // The state is written as its integer value, which is the form the enum-as-int reading
            // in Load expects.
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "WindowState", ((int)this.windowState).ToString());
        }

        /// <summary>
        /// Loads the values from the file into this WindowScreenState object, if possible.
        /// </summary>
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            int loaded = 0;
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadWPFRect(child, "WindowScreenState_Rect", ref this.rect))
                    loaded++;
                if (XmlUtils.TryToLoadEnumAsInt(child, "WindowState", typeof(WindowState), out int val))
                {
                    this.windowState = (WindowState)val;
                    loaded++;
                }
            }
            // Load reports success only after at least two matches, such as the rectangle and the
            // state. A parent holding only one of them returns false, but the value that was found
            // has already been written into this object.
            return loaded >= 2;
        }

        #endregion Save and load
    }
}
