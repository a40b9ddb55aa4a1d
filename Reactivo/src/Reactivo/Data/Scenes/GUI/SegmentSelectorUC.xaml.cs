/*
 * User control that forwards its SelectorContext to the SelectorCanvas inside scrollCanvas.
 */
using mL = System.Windows.Media.Media3D.Matrix3D;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Reactivo.Data.Scenes.GUI
{
    /// <summary>
    /// Interaction logic for SegmentSelectorUC.xaml
    /// </summary>
    public partial class SegmentSelectorUC : System.Windows.Controls.UserControl
    {
        public SegmentSelectorUC()
        {
            InitializeComponent();
        }

        public SelectorContext SC
        {
            get
            {
                // Both accessors assume the child is a SelectorCanvas, and the cast throws
                // InvalidCastException otherwise; setting the context also redraws that canvas.
                return ((SelectorCanvas)scrollCanvas.ChildCanvas).SC;
            }
            set
            {
                ((SelectorCanvas)scrollCanvas.ChildCanvas).SC = value;
            }
        }
    }
}
