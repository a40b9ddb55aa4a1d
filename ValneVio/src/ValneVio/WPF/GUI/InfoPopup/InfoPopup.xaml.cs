/*
 * Fills a panel with a given list of UI elements, or with a single text line showing DefaultText
 * when that list is null or empty. Setting either the list or the text rebuilds the panel at once.
 */
using System.Collections.Generic;
using System.Windows.Controls;


namespace ValneVio.WPF.GUI.InfoPopup {
    public partial class InfoPopup : UserControl {
        List<System.Windows.UIElement> elems;
        string defaultText = string.Empty;

        public InfoPopup() {
            InitializeComponent();
            Refresh();
        }







        public string DefaultText {
            get { return defaultText; }
            set {defaultText = value; Refresh(); }
        }
        public void SetElems(List<System.Windows.UIElement> elems) {
            // The list is kept by reference, so later changes to it appear only on the next
            // Refresh.
            this.elems = elems;
            Refresh(); }




        void Refresh() {
            ElementsPanel.Children.Clear();
            if (elems == null || elems.Count == 0) {
                ElementsPanel.Children.Add(new TextBlock() {Text = DefaultText});
                return; }
            foreach (var elem in elems) {
                ElementsPanel.Children.Add(elem);
            }
        }
    }
}
