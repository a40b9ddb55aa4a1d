/*
 * Draws a mapping list as a grid of fixed-size slots, filled row by row in context.Columns
 * columns, and inserts variables at the context cursor. Slot p sits at column p % columns and row
 * p / columns, the same arithmetic as the context's ToPoint. Draw paints in layers: grid, cursor,
 * variables, selection tint, then whatever the base editor draws on top. One MappingTool is
 * created and selected at construction. Attach, Detach and LeftMouseDown only forward to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Редактор для произмольного отображения списка переменных.
    /// </summary>
    public class MappingEditor
        : ValneVio.Editor.Editor<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        public MappingEditor(MappingContext context)
            : base(context)
        {
            // The editor has exactly one tool, and it is selected at once so SelectedTool is never
            // left unset.
            tools = new MappingTool[]{new MappingTool(this)};
            SelectedTool = tools[0];
        }

        /// <summary>
        /// Рисует объекты.
        /// </summary>
        /// <param name="dc">Контекст для рисования.</param>
        public override void Draw(DrawingContext dc) {
            // The call order sets the layering, since later calls paint over earlier ones: the
            // selection tint covers the variables, and the base editor's drawing is topmost.
            DrawMapGrid(dc);
            DrawCursore(dc);
            DrawAllItems(dc);
            DrawSelecteds(dc);
            base.Draw(dc);
        }

        /// <summary>
        /// Пытаемся вставить объект item после курсора.
        /// </summary>
        /// <param name="item">Объект для вставки.</param>
        /// <returns>Истина, если объект вставлен, иначе - ложь.</returns>
        public bool AddFromCursor(ValneVio.Abstract_Classes.DataMapping item)
        {
            // Insertion works only while the cursor is in use.
            if (!context.UseCursor)
            {
                return false;
            }
            var ml =  context.MappingList;
            // Scans from the cursor for the first start slot where item.Size consecutive slots are
            // free. The last start tried is Size - item.Size, so the item ends inside the list.
            // Example: with list size 16, item size 4 and cursor 10, only starts 10 to 12 are
            // tried. Slots before the cursor are never tried.
            for (int i = context.Cursor; i <= ml.Size - (item.Size); i++)
            {
                if (ml.IsFree(i, item.Size))
                {
                    ml.Add(i, item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Наблюдатель привязывается к редактору.
        /// </summary>
        /// <param name="observer">Привязываемый наблюдатель.</param>
        public override void Attach(ValneVio.Editor.IObserver<
            MappingContext,
            MappingEditor,
            MappingSelection,
            MappingTool,
            MappingSubTool> observer)
        {
            base.Attach(observer);
        }


        /// <summary>
        /// Наблюдатель отвязывается от редактора.
        /// </summary>
        /// <param name="observer">Отвязываемый наблюдатель.</param>
        public override void Detach(ValneVio.Editor.IObserver<
            MappingContext,
            MappingEditor,
            MappingSelection,
            MappingTool,
            MappingSubTool> observer)
        {
            base.Detach(observer);
        }


        /// <summary>
        /// Происходит при нажатии левой кнопки мыши.
        /// </summary>
        /// <param name="pos">Позиция мыши.</param>
        /// <param name="ctrlIsDown">Равно истине, если нажата клавиша Ctrl клавиатуры.</param>
        /// <param name="altIsDown">Равно истине, если нажата клавиша Alt клавиатуры.</param>
        /// <param name="shiftIsDown">Равно истине, если нажата клавиша Shift клавиатуры.</param>
        /// <returns>Возвращает истину при успехе, иначе - ложь.</returns>
        public override bool LeftMouseDown(Point pos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            return base.LeftMouseDown(pos, ctrlIsDown, altIsDown, shiftIsDown);
        }


        /// <summary>
        /// Рисует сетку.
        /// </summary>
        /// <param name="dc">Контекст.</param>
        private void DrawMapGrid(DrawingContext dc)
        {
            int columns;
            int itemWidth;
            int itemHeight;
            ValneVio.Abstract_Classes.DataMappingList mapping = context.MappingList;
            columns = context.Columns;
            itemWidth = context.ItemWidth;
            itemHeight = context.ItemHeight;
            // (Size + columns) / columns is one more than Size / columns. Size 10 with 4 columns
            // gives 3 rows, and Size 8 also gives 3, counting an empty third row.
            int rows = (mapping.Size + columns) / columns;
            var pen = new Pen(Brushes.LightGray, 0.5);

            int itemsHeight = rows * itemHeight;
            int itemsWidth = columns * itemWidth;
            for (int i = 0; i <= columns; i++)
            {
                dc.DrawLine(pen,
                    new Point(i * itemWidth, 0),
                    new Point((i * itemWidth), (i <= mapping.Size%columns) ? itemsHeight : itemsHeight - itemHeight));
            }
            // Every horizontal line but the last spans the full width; the bottom line covers only
            // the Size % columns slots of the last row, 2 in the example above.
            for (int i = 0; i <= rows; i++)
            {
                dc.DrawLine(pen,
                    new Point(0, i * itemHeight),
                    new Point(((i != rows) ? itemsWidth : itemWidth * (mapping.Size % columns)), (i) * itemHeight));
            }
        }

        /// <summary>
        /// Рисует курсор.
        /// </summary>
        /// <param name="dc">Контекст.</param>
        private void DrawCursore(DrawingContext dc)
        {
            if (!context.UseCursor)
            {
                return;
            }
            // A cursor outside 0 to Size - 1 is not drawn.
            if ((context.Cursor < 0) || (context.MappingList.Size <= context.Cursor))
            {
                return;
            }
            
            int itemWidth;
            int itemHeight;
            int columns = context.Columns;
            itemWidth = context.ItemWidth;
            itemHeight = context.ItemHeight;
            
            int row = context.Cursor / columns;
            int column = context.Cursor % columns;
            var pen = new Pen(Brushes.Red, 1.5);

            // A triangle with its base on the slot's left edge and its tip at the slot centre. It
            // is filled half-transparent red and then outlined by the three lines below.
            var figure = new PathFigure();
            figure.StartPoint = new Point(column * itemWidth, row * itemHeight);
            figure.Segments.Add(new LineSegment(new Point(column * itemWidth + itemWidth / 2, row * itemHeight + itemHeight / 2), true));
            figure.Segments.Add(new LineSegment(new Point(column * itemWidth, (row + 1) * itemHeight), true));
            var geometry = new PathGeometry(new PathFigure[] { figure });
            dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(127, 255, 60, 60)), null, geometry);

            dc.DrawLine(pen,
                new Point(column * itemWidth, row * itemHeight),
                new Point(column * itemWidth + itemWidth / 2, row * itemHeight + itemHeight / 2));
            dc.DrawLine(pen,
                new Point(column * itemWidth, row * itemHeight),
                new Point(column * itemWidth, (row + 1) * itemHeight));
            dc.DrawLine(pen,
                new Point(column * itemWidth, (row + 1) * itemHeight),
                new Point(column * itemWidth + itemWidth / 2, row * itemHeight + itemHeight / 2));
        }

        /// <summary>
        /// Рисует переменные.
        /// </summary>
        /// <param name="dc">Контекст.</param>
        private void DrawAllItems(DrawingContext dc)
        {
            int columns;
            int itemWidth;
            int itemHeight;
            int w, h;
            double x, y;
            ValneVio.Abstract_Classes.DataMappingList mappingList = context.MappingList;
            columns = context.Columns;
            itemWidth = context.ItemWidth;
            itemHeight = context.ItemHeight;
            // Margins are a tenth of the slot size on each side, so the inset box is itemWidth -
            // 2w wide. For example, 40 px slots give 4 px margins and a 32 px box.
            w = itemWidth / 10;
            h = itemHeight / 10;
            var pen = new Pen(new SolidColorBrush(Color.FromRgb(200, 200, 200)), 2);
            // Each key is the start slot of a mapping, and each piece of that mapping is drawn at
            // slot Key + Pos.
            foreach (var pair in mappingList.Dictionary)
            {
                List<ValneVio.Abstract_Classes.DataMapping.Item> list = pair.Value.Items;
                for (int j = 0; j < list.Count; j++)
                {
                    int num5, num6, num7;
                    int size = list[j].Size;
                    num6 = (pair.Key + list[j].Pos)/columns;
                    x = ((pair.Key + list[j].Pos)%columns)*itemWidth;
                    y = num6*itemHeight;
                    num5 = (int) (x + w);
                    // num6 is reused: above it held the row index, from here it holds the top of
                    // the inset box.
                    num6 = (int) (y + h);
                    num7 = itemWidth - (w*2);
                    var size1 = itemHeight - (h*2);

                    // The font size is half the inset width; the culture and typeface are fixed.
                    var fg = new FormattedText(
                        list[j].Title,
                        System.Globalization.CultureInfo.GetCultureInfo("ru-ru"),
                        FlowDirection.LeftToRight,
                        new Typeface("Verdana"),
                        (double)num7/2,
                        new SolidColorBrush(Color.FromRgb((byte)200, (byte)200, (byte)200))
                    );
                    // The branches join the pieces of one variable. A piece with Pos 0 whose Pos +
                    // Size equals the piece count is a lone framed box. A first piece fills to the
                    // slot's right edge and leaves that side open. A last piece starts at the
                    // slot's left edge and leaves that side open. Middle pieces fill the whole
                    // slot width and get only top and bottom lines, so adjacent slots in a row
                    // read as one bar.
                    if ((list[j].Pos == 0) && ((list[j].Pos + size) == list.Count))
                    {
                        dc.DrawRectangle(new SolidColorBrush(list[j].Color), null, new Rect(num5, num6, num7, size1));
                        dc.DrawText(fg, new Point(num5 + (num7/3d), num6 + (size1/6d)));

                        dc.DrawLine(pen, new Point(num5, num6), new Point(num5, num6 + size1));
                        dc.DrawLine(pen, new Point(num5, num6), new Point(num5 + num7, num6));
                        dc.DrawLine(pen, new Point(num5 + num7, num6 + size1), new Point(num5, num6 + size1));
                        dc.DrawLine(pen, new Point(num5 + num7, num6 + size1), new Point(num5 + num7, num6));
                    }
                    else if(list[j].Pos == 0)
                    {
                        dc.DrawRectangle(new SolidColorBrush(list[j].Color), null, new Rect(num5, num6, num7 + w, size1));
                        dc.DrawText(fg, new Point(num5 + (num7/3d), num6 + (size1/6d)));

                        dc.DrawLine(pen, new Point(num5, num6), new Point(num5, num6 + size1));
                        dc.DrawLine(pen, new Point(num5, num6), new Point(x + itemWidth, num6));
                        dc.DrawLine(pen, new Point(x + itemWidth, num6 + size1), new Point(num5, num6 + size1));
                    }
                    else if((list[j].Pos + size) == list.Count)
                    {
                        dc.DrawRectangle(new SolidColorBrush(list[j].Color), null, new Rect(x, num6, num7 + w, size1));
                        dc.DrawText(fg, new Point(num5 + (num7/3d), num6 + (size1/6d)));

                        dc.DrawLine(pen, new Point(x, num6), new Point(num5 + num7, num6));
                        dc.DrawLine(pen, new Point(num5 + num7, num6 + size1), new Point(x, num6 + size1));
                        dc.DrawLine(pen, new Point(num5 + num7, num6 + size1), new Point(num5 + num7, num6));
                    }
                    else
                    {
                        dc.DrawRectangle(new SolidColorBrush(list[j].Color), null, new Rect(x, num6, itemWidth, size1));
                        dc.DrawText(fg, new Point(num5 + (num7/3d), num6 + (size1/6d)));

                        dc.DrawLine(pen, new Point(x, num6), new Point(x + itemWidth, num6));
                        dc.DrawLine(pen, new Point(x + itemWidth, num6 + size1), new Point(x, num6 + size1));
                    }
                }
            }
        }

        /// <summary>
        /// Рисует выделенные переменные.
        /// </summary>
        /// <param name="dc">Контекст.</param>
        private void DrawSelecteds(DrawingContext dc)
        {
            int columns;
            int itemWidth;
            int itemHeight;
            int w, h;
            double num3, num4;
            int num6;
            double num5;
            columns = context.Columns;
            itemWidth = context.ItemWidth;
            itemHeight = context.ItemHeight;
            w = itemWidth / 10;
            h = itemHeight / 10;
            var brush = new SolidColorBrush(Color.FromArgb(127, 255, 255, 127));
            // Tints every piece of each selected mapping in translucent yellow, using the same
            // inset and branch shapes as DrawAllItems so the tint lines up with the drawn boxes.
            foreach (ValneVio.Abstract_Classes.DataMapping m in context.Selection.Selected)
            {
                var lst = m.Items;
                for (int j = 0; j < lst.Count; j++)
                {
                    int num10;
                    int num11;
                    int size;
                    size = lst[j].Size;
                    // context.MappingList[m] gives the mapping's start slot. With start 6, a piece
                    // at Pos 1 and 4 columns, slot 7 falls in row 1, column 3.
                    int row = (context.MappingList[m] + lst[j].Pos)/columns;
                    num5 = ((context.MappingList[m] + lst[j].Pos)%columns)*itemWidth;
                    num4 = row*itemHeight;
                    num3 = (int) (num5 + w);
                    num6 = (int) (num4 + h);
                    num10 = itemWidth - (w*2);
                    num11 = itemHeight - (h*2);
                    if ((lst[j].Pos == 0) && ((lst[j].Pos + size) == lst.Count))
                    {
                        dc.DrawRectangle(brush, null, new Rect(num3, num6, num10, num11));
                    }
                    else if (lst[j].Pos == 0)
                    {
                        dc.DrawRectangle(brush, null, new Rect(num3, num6, num10 + w, num11));
                    }
                    else if ((lst[j].Pos + size) == lst.Count)
                    {
                        dc.DrawRectangle(brush, null, new Rect(num5, num6, num10 + w, num11));
                    }
                    else
                    {
                        dc.DrawRectangle(brush, null, new Rect(num5, num6, itemWidth, num11));
                    }
                }
            }
        }
    }
}
