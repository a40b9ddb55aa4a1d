/*
 * Undo step contract: an identifier plus undo and redo applied to a SettContext.
 */
namespace Reactivo.GUI.Settings
{
    interface IUndoStep
    {
        string Identifier { get; }
        void ApplyUndo(SettContext context);
        void ApplyRedo(SettContext context);
    }
}
