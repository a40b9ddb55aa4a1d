using Reactivo.Data.Devices;

using ValneVio.Xml;

using System.Collections.Generic;
using System.Linq;
using ValneVio.SystemUtils.Log;
using Reactivo.Data.Scenes.ColorScene;

namespace Reactivo.Data.Scenes
{
    /// <summary>
    /// Scene bank
    /// </summary>
    public class Bank
    {
        /// <summary>
        /// Saved as a "Scenes" element with one "Scene" child per entry.
        /// </summary>
        [XmlStclSerialized(SaveName = "Scenes", ChildName = "Scene")]
        private List<Scene> scenes = new List<Scene>();

        /// <summary>
        /// Scenes in the bank.
        /// </summary>
        public List<Scene> Scenes
        {
            get
            {
                return scenes;
            }
        }


        /// <summary>
        /// Clear the list.
        /// </summary>
        public void Clear()
        {
            // Each scene is cleared before the list is emptied, so a scene still referenced
            // elsewhere is emptied too.
            scenes.ForEach(s => s.Clear());
            scenes.Clear();
        }


        /// <summary>
        /// Access a scene from the list using indexing.
        /// </summary>
        public Scene this[int i]
        {
            get
            {
                return scenes[i];
            }

            set
            {
                // Replaces in place; i must be in range or List throws
                // ArgumentOutOfRangeException.
                scenes[i] = value;
            }
        }

    }
}
