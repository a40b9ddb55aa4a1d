/*
 * Shows one mapping item as a rounded, coloured box that is ItemWidth × item.Size wide, with the
 * item title centred on it. On top of the box it lays one transparent DropSlot for each unit of
 * size. When something is dropped on a slot, the handler stores that slot's index, and DropIndex
 * exposes it. The constructor also writes itself into item.UserControl, and
 * DataMappingUC.GetItemInfo uses that back-reference to map a control back to its item.
 */
using ValneVio.Abstract_Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValneVio.WPF.GUI
{
    public class DataMappingItemUC : UserControl
    {


        public DataMappingItemUC(DataMapping.ItemInfo item)
        {
            Item = item;

            Grid mainGrid = new Grid
            {
                AllowDrop = true,
                Children =
                {
                    new Rectangle 
                    {
                        // The width grows with the item size: with the default ItemWidth of 25, an
                        // item of Size 3 is 75 px wide.
                        Width=DataMappingUC.ItemWidth*item.Size,
                        Height=DataMappingUC.ItemHeight,
                        RadiusX=3,
                        RadiusY=3,
                        Stroke=Brushes.Black,
                        StrokeThickness=1,
                        Fill=new SolidColorBrush(item.Color)
                    },
                    new Grid
                    {
                        Width = DataMappingUC.ItemWidth*item.Size,
                        Height = DataMappingUC.ItemHeight,
                        Children ={new TextBlock { Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Text = item.Title, Background = Brushes.Transparent}},
                        Background = Brushes.Transparent 
                    }
                }
            };
            // The slots are added after the box and the title, so they sit above them in the Grid
            // and receive the drops.
            for (int i = 0; i < item.Size; i++)
            {
                DropSlot tmp = new DropSlot(i);
                tmp.Drop += dropSlotDropped;
                mainGrid.Children.Add(tmp);
            }
            mainGrid.Background = Brushes.Transparent;
            Background = Brushes.Transparent;

            Content = mainGrid;

            // This back-reference is what lets a control that was clicked or dropped be matched to
            // its item again.
            item.UserControl = this;
        }
        /// <summary>
        /// Holds the index of the last slot that received a drop; it stays 0 until any drop
        /// happens.
        /// </summary>
        int drop;
        private void dropSlotDropped(object sender, DragEventArgs e)
        {
            // The handler is attached to each DropSlot itself, so the sender is the slot, even
            // when the drop lands on its inner rectangle and bubbles up.
            if (sender is DropSlot dropSlot)
                drop = dropSlot.GetSlotIndex();

        }

        public DataMapping.ItemInfo Item { get; private set; }
        public int DropIndex => drop;


        /// <summary>
        /// A transparent drop target exactly one cell wide, which remembers its position inside the
        /// item.
        /// </summary>
        private sealed class DropSlot : UserControl
        {
            int pos;
            public DropSlot(int pos)
            {
                this.pos = pos;


                // The left margin moves each slot to its own cell: slot 2 starts at 2 × 25 = 50
                // px.
                Content = new Rectangle
                {
                    Margin = new Thickness(pos * DataMappingUC.ItemWidth, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = DataMappingUC.ItemWidth,
                    Height = DataMappingUC.ItemHeight,
                    StrokeThickness = 0,
                    Fill = Brushes.Transparent,
                    AllowDrop = true
                };
            }
            public int GetSlotIndex() => pos;
        }
    }
}
