namespace ValneVio.Editor
{
    /// <summary>
    /// Selection
    /// TContext - type of context
    /// TEditor - type of editor
    /// TSelection - type of selection itself
    /// TTool - type of tool
    /// TSubTool - type of subtool
    /// </summary>
    public class Selection <TContext, TEditor, TSelection, TTool, TSubTool>
        where TContext : Context <TContext, TEditor, TSelection, TTool, TSubTool>
        where TEditor : Editor <TContext, TEditor, TSelection, TTool, TSubTool>
        where TSelection : Selection <TContext, TEditor, TSelection, TTool, TSubTool>
        where TTool : Tool <TContext, TEditor, TSelection,TTool, TSubTool>
        where TSubTool : SubTool <TContext, TEditor, TSelection, TTool, TSubTool>
    {
        /// <summary>
        /// Context
        /// </summary>
        private TContext context;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public Selection(
            TContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Context
        /// </summary>
        public TContext Context
        {
            get
            {
                return this.context;
            }
        }

        /// <summary>
        /// Data changed
        /// </summary>
        /// <param name="changedObject"></param>
        public void DataChanged(
            object changedObject)
        {
            // Reporting goes through the context, so the change is batched with any locked process
            // and reaches all attached editors.
            this.context.DataChanged(
                changedObject);
        }

        /// <summary>
        /// Selection changed
        /// </summary>
        /// <param name="changedObject"></param>
        public void SelectionChanged(
            object changedObject)
        {
            this.context.SelectionChanged(
                changedObject);
        }
    }
}
