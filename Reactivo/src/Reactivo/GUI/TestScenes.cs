/*
 * Sample scene data: four SceneGrabber entries with fixed names in an observable collection.
 * SelectedScene always returns the third entry.
 */
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.Grabber;
using System.Collections.ObjectModel;

namespace Reactivo.GUI
{
    public class TestScenes
    {
        private ObservableCollection<Scene> scenes;

        public TestScenes()
        {
            scenes = new ObservableCollection<Scene>();
            scenes.Add(new SceneGrabber() { Name = "ASUS Dual"});
            scenes.Add(new SceneGrabber() { Name = "BenQ FullScreen"});
            scenes.Add(new SceneGrabber() { Name = "Casa TV"});
            scenes.Add(new SceneGrabber() { Name = "Laptop"});
        }

        public ObservableCollection<Scene> Scenes => scenes;

        /// <summary>
        /// The setter discards the value, so a binding that writes SelectedScene still reads back
        /// scenes[2].
        /// </summary>
        public Scene SelectedScene { get => scenes[2]; set => _ = value; }
    }
}
