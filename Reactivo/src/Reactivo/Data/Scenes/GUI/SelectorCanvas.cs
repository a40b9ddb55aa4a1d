/*
 * Canvas that draws the selectable segments through a SelectorEditor into a single DrawingVisual,
 * and turns left clicks into segment selection. Setting SC or clicking triggers Redraw. OnRedraw
 * refreshes the editor's PixelSize before drawing, so pen widths and hit distance follow the
 * current scale.
 */
using ValneVio;
using ValneVio.Mathematics;
using ValneVio.WPF;
using ValneVio.WPF.GUI;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Reactivo.Data.Scenes.GUI
{
    public class SelectorCanvas : Canvas1x1
    {
        VisualCollection vc;

        SelectorEditor se = new SelectorEditor();

        public SelectorCanvas() : base()
        {
            vc = new VisualCollection(this);
            // A nearly transparent brush is used rather than none, so WPF hit-testing reports
            // clicks on empty parts of the canvas too.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            MouseDown += new MouseButtonEventHandler(OnMouseDown);
        }

        public SelectorContext SC
        {
            get
            {
                return se.SC;
            }
            set
            {
                se.SC = value;
                Redraw();
            }
        }

        protected override void OnRedraw()
        {
            if (se == null)
            {
                return;
            }

            // drawing visual
            if (vc.Count == 0)
            {
                // Created on the first redraw and reused after that; VisualChildrenCount and
                // GetVisualChild expose it to WPF.
                vc.Add(new DrawingVisual());
            }

            // pixel size
            se.PixelSize = RC.PixelSize;

            // rendering context
            using (DrawingContext dc = (vc[0] as DrawingVisual).RenderOpen())
            {
                se.Draw(dc);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            PointerState mc = GetMouseContext(e);

            if (mc.GetPressed())
            {
                if (se.LeftMouseDown(mc))
                {
                    CaptureMouse();
                    e.Handled = true;
                }
            }

            // Redraws after every click, so the highlight follows the new selection.
            Redraw();
        }

        protected override int VisualChildrenCount
        {
            get { return vc.Count; }
        }


        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 exists once the canvas has drawn; any other index throws.
            if (index < 0 || index >= vc.Count)
                throw new ArgumentOutOfRangeException();
            return vc[index];
        }

        private PointerState GetMouseContext(MouseEventArgs e)
        {
            PointerState mc = new PointerState();

            mc.SetPosition(e.GetPosition(this));

            mc.SetPressed(e.LeftButton == MouseButtonState.Pressed);

            // These checks use equality, so each flag means exactly that one modifier: with
            // Control and Shift held together, all three flags stay false.
            mc.SetControlPressed(Keyboard.Modifiers == ModifierKeys.Control);

            mc.SetAltPressed(Keyboard.Modifiers == ModifierKeys.Alt);

            mc.SetShiftPressed(Keyboard.Modifiers == ModifierKeys.Shift);

            return mc;
        }

    }
}
