namespace ValneVio.Editor
{
    /// <summary>
    /// A view told by an editor about attaching, data and selection changes and tool switches.
    /// </summary>
    public interface IObserver<TContext, TEditor, TSelection, TTool, TSubTool>
    {
        void OnAttach(TEditor editor);
        void OnDetach(TEditor editor);
        void DataChanged(object changedObject);
        void SelectionChanged(object changedObject);
        void SelectedToolChanged();
    }
}
