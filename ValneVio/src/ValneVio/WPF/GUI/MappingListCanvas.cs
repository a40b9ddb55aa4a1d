using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Editor;
using DrawingContext = System.Windows.Media.DrawingContext;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Класс холста для отображения списка переменных.
    /// </summary>
    public class MappingListCanvas
        : System.Windows.Controls.Canvas
        , ValneVio.WPF.GUI.FocusedUC
        , ValneVio.Editor.IObserver<
        ValneVio.WPF.GUI.MappingContext,
        ValneVio.WPF.GUI.MappingEditor,
        ValneVio.WPF.GUI.MappingSelection,
        ValneVio.WPF.GUI.MappingTool,
        ValneVio.WPF.GUI.MappingSubTool>
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        public MappingListCanvas()
        {
            vc = new VisualCollection(this);
            this.MouseDown += new MouseButtonEventHandler(MappingListCanvas_MouseDown);
            this.MouseMove += new MouseEventHandler(MappingListCanvas_MouseMove);
            this.MouseUp += new MouseButtonEventHandler(MappingListCanvas_MouseUp);
            // A nearly transparent background makes WPF hit-test the whole canvas. With no
            // background, mouse events would reach only drawn content.
            this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        }

        /// <summary>
        /// Свойство, позволяющее получать текущий редактор.
        /// </summary>
        public MappingEditor Editor {
            get{
                return editor;
            }
        }

        /// <summary>
        /// Метод, перерисовывающий холст.
        /// </summary>
        public void Redraw()
        {
            // A single DrawingVisual is created on first use and redrawn in place afterwards.
            if (vc.Count == 0)
            {
                vc.Add(new DrawingVisual());
            }

            using (DrawingContext context = (vc[0] as DrawingVisual).RenderOpen())
            {
                // Before OnAttach the visual is rendered empty.
                if (editor != null)
                {
                editor.Draw(context);
                }
                context.Close();
            }
        }

        /// <summary>
        /// Наблюдатель присоединился.
        /// </summary>
        /// <param name="editor">Редактор, к которому присоединился наблюдатель.</param>
        public void OnAttach(MappingEditor editor)
        {
            // Редактор.
            this.editor = editor;

            // Холст.
            Redraw();
        }

        /// <summary>
        /// Наблюдатель отсоединился.
        /// </summary>
        /// <param name="editor">Редактор, от которого отсоединился наблюдатель.</param>
        public void OnDetach(MappingEditor editor)
        {
        }

        /// <summary>
        /// Изменились данные в контексте.
        /// </summary>
        /// <param name="changedObject">Изменившийся объект.</param>
        public void DataChanged(object changedObject)
        {
            Redraw();
        }

        /// <summary>
        /// Изменилось выделение.
        /// </summary>
        /// <param name="changedObject">Изменившийся объект.</param>
        public void SelectionChanged(object changedObject)
        {
            Redraw();
        }

        /// <summary>
        /// Выбран другой инструмент.
        /// </summary>
        public void SelectedToolChanged()
        {
            Redraw();
        }

        /// <summary>
        /// Мышь зашла на холст.
        /// </summary>
        /// <param name="e">Аргументы события.</param>
        protected override void OnMouseEnter(MouseEventArgs e) {
            // Mouse handlers assume an editor is attached. They do not check for null.
            editor.MouseEnter();
        }

        /// <summary>
        /// Мышь покинула холст.
        /// </summary>
        /// <param name="e">Аргументы события.</param>
        protected override void OnMouseLeave(MouseEventArgs e) {
            editor.MouseLeave();
        }

        /// <summary>
        /// Происходит при нажатии кнопки мыши в холсте.
        /// </summary>
        /// <param name="sender">Объект генерировавший событие.</param>
        /// <param name="e">Параметры события.</param>
        void MappingListCanvas_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.ClickCount == 1)
                {
                    // The mouse is captured only when the editor accepts the press, so the drag
                    // keeps getting moves and the release outside the canvas.
                    if (editor.LeftMouseDown(
                        e.GetPosition(this),
                        Keyboard.Modifiers == ModifierKeys.Control,
                        Keyboard.Modifiers == ModifierKeys.Alt,
                        Keyboard.Modifiers == ModifierKeys.Shift
                    ))
                    {
                        CaptureMouse();
                    }
                }
                else if (e.ClickCount == 2)
                {
                    editor.DoubleClick(
                        e.GetPosition(this),
                        Keyboard.Modifiers == ModifierKeys.Control,
                        Keyboard.Modifiers == ModifierKeys.Alt,
                        Keyboard.Modifiers == ModifierKeys.Shift
                    );
                }
                Redraw();
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                if (editor.RightMouseDown(
                    e.GetPosition(this),
                    Keyboard.Modifiers == ModifierKeys.Control,
                    Keyboard.Modifiers == ModifierKeys.Alt,
                    Keyboard.Modifiers == ModifierKeys.Shift
                ))
                {
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Происходит при движении мыши над холстом.
        /// </summary>
        /// <param name="sender">Объект генерировавший событие.</param>
        /// <param name="e">Параметры события.</param>
        void MappingListCanvas_MouseMove(object sender, MouseEventArgs e) {
            editor.MouseMove(
                e.GetPosition(this),
                e.LeftButton == MouseButtonState.Pressed,
                Keyboard.Modifiers == ModifierKeys.Control,
                Keyboard.Modifiers == ModifierKeys.Alt,
                Keyboard.Modifiers == ModifierKeys.Shift
            );
            Redraw();
        }

        /// <summary>
        /// Происходит при отпускании кнопки мыши над холстом.
        /// </summary>
        /// <param name="sender">Объект генерировавший событие.</param>
        /// <param name="e">Параметры события.</param>
        void MappingListCanvas_MouseUp(object sender, MouseButtonEventArgs e) {
            editor.LeftMouseUp(
                e.GetPosition(this),
                Keyboard.Modifiers == ModifierKeys.Control,
                Keyboard.Modifiers == ModifierKeys.Alt,
                Keyboard.Modifiers == ModifierKeys.Shift
            );
            // Releasing always is harmless when no capture was taken.
            ReleaseMouseCapture();
            Redraw();
        }

        /// <summary>
        /// Происходит при нажатии клавиши клавиатуры, когда холст в фокусе.
        /// </summary>
        /// <param name="e">Параметры события.</param>
        public bool FocusedKeyDown(KeyEventArgs e) {
            return editor.KeyDown(e.Key);
        }

        /// <summary>
        /// Происходит при отпускании клавиши клавиатуры, когда холст в фокусе.
        /// </summary>
        /// <param name="e">Параметры события.</param>
        public bool FocusedKeyUp(KeyEventArgs e) {
            return editor.KeyUp(e.Key);
        }

        /// <summary>
        /// Текущий объект для рисования.
        /// </summary>
        VisualCollection vc;

        /// <summary>
        /// Свойство, получить число объектов для рисования.
        /// </summary>
        protected override int VisualChildrenCount {
            // These overrides expose the DrawingVisual as the canvas's only visual child, so WPF
            // renders it.
            get{
                return vc.Count;
            }
        }
        
        /// <summary>
        /// Свойство, получить объект для рисования по индексу.
        /// </summary>
        /// <param name="index">Индекс в массиве объектов для рисования.</param>
        /// <returns>Объект для рисования.</returns>
        protected override Visual GetVisualChild(int index) {
            if(index < 0 || index >= vc.Count) {
                throw new System.ArgumentOutOfRangeException();
            }
            return vc[index];
        }

        /// <summary>
        /// Текущий редактор.
        /// </summary>
        private MappingEditor editor;
    }
}
