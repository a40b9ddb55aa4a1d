/*
 * Command contract whose Execute receives an NFContext.
 */
namespace Reactivo.GUI.Nanoleaf
{
    interface INFCommand
    {
        void Execute(NFContext context);
    }
}
