/*
 * Holds one WPF Color behind a read-write property, first set by the constructor.
 */
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    class ColorInList
    {
        private Color color;

        public ColorInList(Color color)
        {
            this.Color = color;
        }

        public Color Color { get => color; set => color = value; }
    }
}
