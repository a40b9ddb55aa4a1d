/*
 * Edits per-segment video adjustments. The user clicks a segment in the selector canvas and edits
 * a working copy in the videoAdj control. Every change is written back into SegmentAdjustments as
 * a clone, or the entry is removed when no value is in use. Selectable objects come from both
 * WEDevices and WEDevices3RD in the current workspace. The list is held by the SelectorContext, so
 * the caller must assign SegmentAdjustments before the user selects anything. Copy and Paste go
 * through a static clipboard shared by every instance of the window.
 */
using Reactivo.Data.Devices;

using ValneVio.Performance;
using ValneVio.WPF;

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Reactivo.Data.Scenes.GUI
{
    /// <summary>
    /// Interaction logic for SegmentColorSettWindow.xaml
    /// </summary>
    public partial class SegmentColorSettWindow : Reactivo.GUI.ReactivoMetroWindow
    {
        public Action Changed;

        /// <summary>
        /// Static, so a copy made in one window can be pasted in a later one; it only ever holds a
        /// clone, never the live working copy.
        /// </summary>
        static VideoAdjustments clipboard = null;

        // selector context
        SelectorContext sc = new SelectorContext();

        /// <summary>
        /// Working copy shown in the editor; being a clone, its edits reach SegmentAdjustments only
        /// through VideoAdj_VAChanged.
        /// </summary>
        VideoAdjustments currentVA;

        public SegmentColorSettWindow()
        {
            InitializeComponent();

            bPaste.IsEnabled = (clipboard != null) && clipboard.IsUsed();

            AppServices.GetWorkspace().GetElem<WEDevices>().Devices.ForEach(d => {
                sc.Objects.AddRange(SelectorConverter.Convert(d.BG));
            });

            AppServices.GetWorkspace().GetElem<WEDevices3RD>().Devices.ForEach(d => {
                sc.Objects.AddRange(SelectorConverter.Convert(d));
            });

            sc.SelectionChanged = new Action(OnSelectionChanged);

            segmentSelectorUC.SC = sc;
            // SelSeg is still null at this point, so this call only hides the editor grid and does
            // not yet read SegmentAdjustments.
            OnSelectionChanged();
        }

        public List<SegmentVideoAdjustments> SegmentAdjustments
        {
            get
            {
                return sc.SegmentAdjustments;
            }
            set
            {
                sc.SegmentAdjustments = value;
            }
        }

        private void BOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BCopy_Click(object sender, RoutedEventArgs e)
        {
            // no values
            if ((currentVA == null) || (!currentVA.IsUsed()))
            {
                bPaste.IsEnabled = false;
                clipboard = null;
                return;
            }

            // copy
            bPaste.IsEnabled = true;
            clipboard = currentVA.Clone();
        }

        private void BPaste_Click(object sender, RoutedEventArgs e)
        {
            if (clipboard == null)
                return;
            // Stores the pasted values for the selected segment first, then shows them in the
            // editor.
            currentVA = clipboard.Clone();
            VideoAdj_VAChanged(this, null);

            videoAdj.Adjustments = currentVA;
        }

        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            ISelectorObject selObj = sc.GetSelObject();
            if (selObj == null)
            {
                return;
            }

            for (int i = 0; i < SegmentAdjustments.Count; i++)
            {
                SegmentVideoAdjustments sva = SegmentAdjustments[i];

                if (sva.Address != selObj.SA)
                {
                    continue;
                }

                SegmentAdjustments.Remove(sva);
                currentVA = new VideoAdjustments();
                videoAdj.Adjustments = currentVA;
                Changed?.Invoke();
                return;
            }
        }

        private void OnSelectionChanged()
        {
            if (sc.GetSelObject() == null)
            {
                videoAdjGrid.Visibility = Visibility.Hidden;
                videoAdjGrid.IsEnabled = false;
                return;
            }

            currentVA = null;
            // There is no break, so if several entries share the address, the last one wins.
            SegmentAdjustments.ForEach(sva => {
                if(sva.Address == sc.SelSeg)
                {
                    currentVA = sva.VidAdj.Clone();
                }
            });

            // A segment with no stored entry gets fresh adjustments, which VideoAdj_VAChanged does
            // not store until IsUsed is true.
            if(currentVA == null)
            {
                currentVA = new VideoAdjustments();
            }

            videoAdj.Adjustments = currentVA;

            videoAdjGrid.IsEnabled = true;
            videoAdjGrid.Visibility = Visibility.Visible;
        }

        private void VideoAdj_VAChanged(object sender, EventArgs e)
        {
            if (sc.GetSelObject() == null)
            {
                return;
            }

            for (int i = 0; i < SegmentAdjustments.Count; i++)
            {
                SegmentVideoAdjustments sva = SegmentAdjustments[i];

                if (sva.Address != sc.SelSeg)
                {
                    continue;
                }

                // When IsUsed is false, the existing entry is removed rather than kept.
                if (currentVA.IsUsed())
                {
                    sva.VidAdj = currentVA.Clone();
                }
                else
                {
                    SegmentAdjustments.Remove(sva);
                }

                Changed?.Invoke();
                return;
            }

            if (!currentVA.IsUsed())
            {
                return;
            }

            // No entry existed for the segment, so a new one is added with a cloned address and
            // cloned values.
            SegmentAdjustments.Add(new SegmentVideoAdjustments()
            {
                Address = sc.SelSeg.Clone(),
                VidAdj = currentVA.Clone()
            });

            Changed?.Invoke();
        }
    }
}
