/*
 * Keeps an ordered list of the selected DataMapping entries for a MappingContext and calls
 * Context.SelectionChanged(Context.MappingList) after each change it makes. Select returns early
 * only on null and SelectAll never returns early, so both otherwise notify; Unselect and
 * UnselectAll notify only when something was actually removed. SelectedFirst and SelectedLast read
 * the two ends of the list, and which item reaches which end depends on how it was selected.
 */
using ValneVio.Abstract_Classes;
using ValneVio.Editor;
using System.Collections.Generic;

namespace ValneVio.WPF.GUI
{
    public class MappingSelection : Selection<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        /// <summary>
        /// The order matters, because index 0 backs SelectedFirst and the last index backs
        /// SelectedLast. Select's Contains check keeps duplicates out.
        /// </summary>
        private List<DataMapping> selectedDataMapping = new List<DataMapping>();

        public MappingSelection(MappingContext context) : base(context)
        {
        }

        public uint SelectedCount
        {
            get { return (uint)selectedDataMapping.Count; }
        }

        public DataMapping SelectedFirst
        {
            get
            {
                if (selectedDataMapping.Count == 0)
                {
                    return null;
                }
                return selectedDataMapping[0];
            }
        }

        public DataMapping SelectedLast
        {
            get
            {
                if (selectedDataMapping.Count == 0)
                {
                    return null;
                }
                return selectedDataMapping[selectedDataMapping.Count - 1];
            }
        }

        public IEnumerable<DataMapping> Selected
        {
            get
            {
                foreach (DataMapping item in this.selectedDataMapping)
                {
                    yield return item;
                }
            }
        }

        public bool IsSelected(DataMapping item)
        {
            return selectedDataMapping.Contains(item);
        }

        /// <summary>
        /// Reselecting an item that is already in the list moves it to index 0, where it becomes
        /// SelectedFirst. A new item is appended and becomes SelectedLast. For [A, B], Select(B)
        /// gives [B, A] and Select(C) gives [A, B, C].
        /// </summary>
        public bool Select(DataMapping item)
        {
            if (item == null)
            {
                return false;
            }
            if (this.selectedDataMapping.Contains(item))
            {
                this.selectedDataMapping.Remove(item);
                this.selectedDataMapping.Insert(0, item);
            }
            else
            {
                this.selectedDataMapping.Add(item);
            }
            Context.SelectionChanged(Context.MappingList);
            return true;
        }

        public bool Unselect(DataMapping item)
        {
            if (item == null)
            {
                return false;
            }
            if (!this.selectedDataMapping.Contains(item))
            {
                return false;
            }
            this.selectedDataMapping.Remove(item);
            Context.SelectionChanged(Context.MappingList);
            return true;
        }

        public void UnselectAll()
        {
            if(this.selectedDataMapping.Count == 0)
            {
                return;
            }
            this.selectedDataMapping.Clear();
            Context.SelectionChanged(Context.MappingList);
        }

        /// <summary>
        /// Rebuilds the list in the dictionary's enumeration order, so any earlier ordering is
        /// lost. It notifies even when nothing changed, such as with an empty mapping list.
        /// </summary>
        public void SelectAll()
        {
            this.selectedDataMapping.Clear();
            foreach (var item in Context.MappingList.Dictionary)
            {
                this.selectedDataMapping.Add(item.Value);
            }
            Context.SelectionChanged(Context.MappingList);
        }
    }
}
