using System;
using System.Windows;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Контекст отображения списка переменных.
    /// </summary>
    public class MappingContext
        : Context<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mappingList">Отображаемый список переменных.</param>
        /// <param name="columns">Количество столбцов.</param>
        /// <param name="itemWidth">Ширина элемента списка переменных в пикселах.</param>
        /// <param name="itemHeight">Высота элемента списка переменных в пикселах.</param>
        public MappingContext(
            DataMappingList mappingList,
            int columns,
            int itemWidth,
            int itemHeight)
            : base(new Type[] { typeof(DataMapping), typeof(ValneVio.Abstract_Classes.DataMappingList) })
        {
            // The list is shown in row-major order: slot n sits at row n / columns and column n %
            // columns.
            this.mappingList = mappingList;
            this.columns = columns;
            this.itemWidth = itemWidth;
            this.itemHeight = itemHeight;
            // Selection is created last because it receives this fully set context.
            selection = new MappingSelection(this);
        }

        /// <summary>
        /// Отображаемый список.
        /// </summary>
        public DataMappingList MappingList {
            get{
                return this.mappingList;
            }
        }

        /// <summary>
        /// Свойство, позволяющее получать и устанавливать число столбцов.
        /// </summary>
        public int Columns {
            get{
                return this.columns;
            }
            set{
                this.columns = value;
            }
        }

        /// <summary>
        /// Свойство, позволяющее получать ширину одного слота для показа
        /// переменной в списке переменных.
        /// </summary>
        public int ItemWidth {
            get{
                return this.itemWidth;
            }
        }

        /// <summary>
        /// Свойство, позволяющее получать высоту одного слота для показа
        /// переменной в списке переменных.
        /// </summary>
        public int ItemHeight {
            get{
                return this.itemHeight;
            }
        }

        /// <summary>
        /// Свойство, позволяющее получать ширину холста в пикселах.
        /// </summary>
        public int AreaWidth {
            // For example, 4 columns of 50 pixels give 200.
            get{
                return columns * itemWidth;
            }
        }

        /// <summary>
        /// Свойство, позволяющее получать высоту холста в пикселах.
        /// </summary>
        public int AreaHeight {
            get {
                // Rounded up: Size 10 with 4 columns gives 3 * itemHeight.
                return ((mappingList.Size + columns - 1) / columns) * itemHeight;
            }
        }

        /// <summary>
        /// Параметр, задающий позицию курсора, указывающего, куда вставлять
        /// объект из буфера обмена.
        /// </summary>
        public int Cursor {
            get{
                return cursor;
            }
            set{
                // The cursor moves forward to the first free slot at or after the given value.
                cursor = value;
                while (!mappingList.IsFree(cursor, 1))
                {
                    cursor++;
                }
            }
        }

        /// <summary>
        /// Параметр, задающий, отрисовывать курсор, или нет.
        /// </summary>
        public bool UseCursor {
            get{
                return useCursor;
            }
            set{
                useCursor = value;
            }
        }

        /// <summary>
        /// Узнать на холсте точку, относящуюся к слоту номер pos в списке.
        /// </summary>
        /// <param name="outPoint">Точка.</param>
        /// <param name="pos">Номер слота.</param>
        public void ToPoint(out Point outPoint, int pos)
        {
            // For example, with 4 columns and 50x20 slots, slot 6 gives the point (100, 20).
            outPoint = new Point(
                (double)((pos % columns) * itemWidth),
                (double)((pos / columns) * itemHeight));
        }

        /// <summary>
        /// Найти номер слота, на котором сейчас лежит точка point.
        /// </summary>
        /// <param name="outPos">Найденный номер слота.</param>
        /// <param name="point">Точка.</param>
        public void FromPoint(out int outPos, Point point)
        {
            // For example, the point (130, 45) with 50x20 slots and 4 columns gives row 2, column
            // 2, which is slot 10.
            var value = ((int)point.Y / itemHeight) * columns + ((int)point.X / itemWidth);
            // The result is clamped to the range 0..Size-1, so a point outside the grid still maps
            // to a slot.
            outPos = (0 <= value) ? value : 0;
            if (mappingList.Size <= outPos)
            {
                outPos = mappingList.Size - 1;
            }
        }

        /// <summary>
        /// Найти номер слота, на котором сейчас лежит точка point.
        /// Найти точку на холсте, которая относится к найденному слоту.
        /// Определить смещение point от найденной точки на холсте.
        /// </summary>
        /// <param name="outPos">Найденный номер слота.</param>
        /// <param name="outMouseDiff">Смещение точки point от даны точки
        /// холста, которая относится к найденному слоту..</param>
        /// <param name="point">Точка.</param>
        public void FromPoint(out int outPos, out Vector outMouseDiff, Point point)
        {
            FromPoint(out outPos, point);
            Point point1;
            ToPoint(out point1, outPos);
            // The offset is measured from the slot's centre, not its top-left corner. The centre
            // coordinates use integer halves.
            outMouseDiff = point - point1 - new Vector(itemWidth / 2, itemHeight / 2);
        }

        /// <summary>
        /// Отображаемый список переменных.
        /// </summary>
        private DataMappingList mappingList;

        /// <summary>
        /// Число столбцов.
        /// </summary>
        private int columns;

        /// <summary>
        /// Ширина слота в пикселах.
        /// </summary>
        private int itemWidth;

        /// <summary>
        /// Высота слота в пикселах.
        /// </summary>
        private int itemHeight;

        /// <summary>
        /// Позиция курсора.
        /// </summary>
        private int cursor;

        /// <summary>
        /// Отрисовывать ли курсор.
        /// </summary>
        private bool useCursor;
    }
}
