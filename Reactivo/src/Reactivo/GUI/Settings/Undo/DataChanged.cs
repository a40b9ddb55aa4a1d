/*
 * An undo step holding two SettData snapshots. Undo and redo assign a Clone of the stored snapshot
 * to context.CurrentData, not the snapshot instance itself. Identifier defaults to "DATA".
 */
namespace Reactivo.GUI.Settings.Undo
{
    class DataChanged : IUndoStep
    {
        public string Identifier { get; set; } = "DATA";
        private SettData oldData;
        private SettData newData;

        public DataChanged()
        {
        }

        internal SettData OldData { get => oldData; set => oldData = value; }
        internal SettData NewData { get => newData; set => newData = value; }

        public void ApplyUndo(SettContext context)
        {
            // OldData must be set before undo, and NewData before redo; a null snapshot throws
            // here.
            context.CurrentData = oldData.Clone();
        }

        public void ApplyRedo(SettContext context)
        {
            context.CurrentData = newData.Clone();
        }
    }
}
