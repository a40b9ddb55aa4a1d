/*
 * Searches the network for controllers and adds any it finds. It queues an ItemCollector on the
 * render loop and shows a cancellable progress dialog. After one second it polls every 100 ms, for
 * up to 5 seconds, until the collector reports loaded or the user cancels. Found items go through
 * AddDevice.AddDevices, and the selection is cleared afterwards.
 */
using MahApps.Metro.Controls.Dialogs;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using System;
using System.Threading.Tasks;

namespace Reactivo.GUI.Settings.Commands
{
    class Search : ISettCommand
    {
        public Search()
        {
        }

        public async void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();
            var searchCmd = new ItemCollector();
            AppServices.GetRenderLoop().Enqueue(searchCmd);

            var controller = await DialogManager.ShowProgressAsync(context.ParentWindow, "Searching for Reactivo Controllers", "Searching devices ...", true, new MetroDialogSettings() { NegativeButtonText = "Cancel" });

            controller.SetProgress(0.5);
            controller.SetMessage($"Searching ...");

            await Task.Delay(1000);

            MeasureDuration md = new MeasureDuration(true);
            // The 5000 ms limit starts after the first 1 s delay, so about 6 s can pass before the
            // count is shown.
            while (md.MeasuredTime < 5000)
            {
                if (searchCmd.IsLoaded() || controller.IsCanceled)
                    break;
                await Task.Delay(100);
            }

            if (controller.IsCanceled)
            {
                await controller.CloseAsync();
                return;
            }

            // After a timeout this shows whatever GetItems holds at that moment.
            controller.SetMessage($"Controllers found: " + searchCmd.GetItems().Count);
            await Task.Delay(1500);
            await controller.CloseAsync();

            // Checked again because Cancel can be pressed during the 1.5 s display of the count.
            if (controller.IsCanceled || searchCmd.GetItems().Count == 0)
            {
                return;
            }

            AddDevice.AddDevices(searchCmd.GetItems(), context);
            context.BGContext.GetSelectionSet().ClearUniverses();
        }

    }
}
