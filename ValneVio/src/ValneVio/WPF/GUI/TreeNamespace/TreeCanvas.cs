/*
 * Displays a TreeEditor and forwards mouse and key input to it. The canvas owns one DrawingVisual,
 * and Redraw fills it by letting the attached editor draw into it. The editor is set through
 * OnAttach, and each data, selection or tool change, as well as most mouse events, triggers a
 * redraw. VisualChildrenCount and GetVisualChild expose that visual to WPF so that it is rendered.
 */
using ValneVio.Editor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeCanvas : Canvas, FocusedUC, IObserver<TreeContext, TreeEditor, TreeSelection, TreeTool, TreeSubTool>
    {

        VisualCollection visuals;

        TreeEditor editor;

        public TreeEditor Editor
        {
            get { return editor; }
        }



        public TreeCanvas()
        {
            // The collection is parented to this canvas, which makes the visuals added to it
            // children of the canvas.
            visuals = new VisualCollection(this);

            MouseDown += TreeCanvas_MouseDown;
            MouseMove += TreeCanvas_MouseMove;
            MouseUp += TreeCanvas_MouseUp;

            // A non-null background lets the empty parts of the canvas receive mouse hits.
            Background = new SolidColorBrush(Colors.White);
        }

        public void Redraw()
        {
            // The single visual is created on the first redraw and reused after that; RenderOpen
            // replaces its previous content.
            if (visuals.Count == 0)
            {
                visuals.Add(new DrawingVisual());
            }

            using (DrawingContext drawContext = (visuals[0] as DrawingVisual).RenderOpen())
            {
                if (editor != null)
                    editor.Draw(drawContext);

                drawContext.Close();
            }

        }

        public void OnAttach(TreeEditor editor)
        {
            this.editor = editor;
            Redraw();
        }

        public void OnDetach(TreeEditor editor)
        {

        }

        public void DataChanged(object changedObject)
        {
            Redraw();
        }
        public void SelectionChanged(object changedObject)
        {
            Redraw();
        }
        public void SelectedToolChanged()
        {
            Redraw();
        }

        private void TreeCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Each modifier flag compares the whole modifier state, so it is true only when
                // that key is held alone; Ctrl+Shift passes all three as false. The mouse is
                // captured only when the editor returns true, so a drag keeps reaching this canvas
                // outside its bounds.
                if (editor.LeftMouseDown(e.GetPosition(this), Keyboard.Modifiers == ModifierKeys.Control, Keyboard.Modifiers == ModifierKeys.Alt, Keyboard.Modifiers == ModifierKeys.Shift))
                {
                    CaptureMouse();
                }
                Redraw();
            }
        }

        private void TreeCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            editor.MouseMove(e.GetPosition(this), e.LeftButton == MouseButtonState.Pressed, Keyboard.Modifiers == ModifierKeys.Control, Keyboard.Modifiers == ModifierKeys.Alt, Keyboard.Modifiers == ModifierKeys.Shift);
            // Moves without the left button are still sent to the editor but cause no redraw.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Redraw();
            }
        }

        private void TreeCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            editor.LeftMouseUp(e.GetPosition(this), Keyboard.Modifiers == ModifierKeys.Control, Keyboard.Modifiers == ModifierKeys.Alt, Keyboard.Modifiers == ModifierKeys.Shift);
            // Capture is released on the release of any button.
            ReleaseMouseCapture();
            Redraw();
        }

        public bool FocusedKeyDown(KeyEventArgs e)
        {
            return editor.KeyDown(e.Key);
        }
        public bool FocusedKeyUp(KeyEventArgs e)
        {
            // Key releases always return true, while key presses return whatever the editor's
            // KeyDown gives.
            return true;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visuals.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return visuals[index];
        }

    }
}
