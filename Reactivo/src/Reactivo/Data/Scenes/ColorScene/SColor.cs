/*
 * A scene that paints every point of every device frame in one color, white by default, and edits
 * that color through ColorWindow.
 */
using Reactivo.Data.Frames;

using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.Xml;


namespace Reactivo.Data.Scenes.ColorScene
{
    public class SColor : Scene
    {
        [XmlStclSerialized(SaveName = "Color")]
        private ColorRGBW color = new ColorRGBW(255, 255, 255);

        public SColor() : base()
        {
        }

        public override Scene Clone()
        {
            SColor s = new SColor();
            s.CopyBaseClassMembers(this);
            s.color = color;
            return s;
        }

        public ColorRGBW Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Shows ColorWindow modally with Changed wired to the context's SceneChanged, so each pick
        /// is reported while the dialog is open. The window writes colors into this scene at once,
        /// so closing without OK (ShowDialog returning false or null) sets RevertToPreviousScene.
        /// </summary>
        public override void DisplaySettings(DisplaySettingsContext dsc)
        {
            ColorWindow win = new ColorWindow();
            win.SC = this;
            win.Owner = dsc.ParentWindow;
            win.Changed = dsc.SceneChanged;

            bool b = true;
            if (win.ShowDialog() != b)
            {
                dsc.RevertToPreviousScene = true;
            }
        }

        /// <summary>
        /// Walks frames, curves, segments and points and overwrites each point's Color; nothing
        /// else in the frame changes.
        /// </summary>
        public override void Render(IFrameSource rsc)
        {
            foreach (var device in rsc.GetFrame().Frames)
            {
                device.Curves.ForEach(c =>
                {
                    c.Segments.ForEach(s =>
                    {
                        s.Points.ForEach(pt => {
                            pt.Color = Color;
                        });
                    });
                });
            }
        }

        public override string ToString()
        {
            return color.ToString();
        }
    }
}
