/*
 * Command contract whose Execute receives a SettContext.
 */
using ValneVio.Performance;

namespace Reactivo.GUI.Settings
{
    interface ISettCommand
    {
        void Execute(SettContext context);
    }
}
