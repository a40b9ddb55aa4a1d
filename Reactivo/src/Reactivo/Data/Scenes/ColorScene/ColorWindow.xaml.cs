/*
 * Modal editor for an SColor scene: it shows the scene's color and name, and pushes every color
 * pick straight into the scene and reports it through Changed. The typed name is stored only when
 * OK is pressed.
 */
using Reactivo.Data;

using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.WPF;
using ValneVio.WPF.GUI;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Reactivo.Data.Scenes.ColorScene
{
    /// <summary>
    /// Interaction logic for ColorWindow.xaml
    /// </summary>
    public partial class ColorWindow : Reactivo.GUI.ReactivoMetroWindow
    {

        public Action Changed;

        public ColorWindow()
        {
            InitializeComponent();
        }

        public SColor SC { get; set; }

        /// <summary>
        /// SC must be assigned before the window loads, because its color and name are read here.
        /// </summary>
        private void ReactivoMetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // initialize color picker
            bColor.Color = SC.Color;

            // set scene name
            tbName.Text = SC.Name;

            // register event handlers for color changes
            bColor.ColorChanged = new ColorPicker.DColorChanged(OnColorChanged);
            // Preview changes go to the same handler, so the scene follows the picker live rather
            // than only on a final pick.
            bColor.PreviewColorChanged = new ColorPicker.DColorChanged(OnColorChanged);
        }

        private void OnColorChanged(ColorRGBW color)
        {
            SC.Color = color;
            Changed?.Invoke();
        }

        private void BOK_Click(object sender, RoutedEventArgs e)
        {
            SC.Name = tbName.Text;
            DialogResult = true;
            Close();
        }
    }
}
