/*
 * Replaces every Nanoleaf entry in the workspace's third-party device list with clones of the
 * context's devices, then re-renders the scene.
 */
using Reactivo.Data;
using Reactivo.Data.Devices.Nanoleaf;

namespace Reactivo.GUI.Nanoleaf.Commands
{
	class UpdateDevicesInCore :INFCommand
	{
		public UpdateDevicesInCore()
		{

		}

		public void Execute(NFContext context)
		{
			WEDevices3RD devs = AppServices.GetWorkspace().GetElem<WEDevices3RD>();
			int i = 0;


			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// item into slot i.
			while (i < devs.Devices.Count)
			{ 
				if (devs.Devices[i] is NanoleafDevice)
				{
					devs.Devices.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			context.Data.Devices.ForEach(nd =>
			{				
				devs.Devices.Add(nd.Clone());
			});

			new RenderSceneCommand().Execute(); 

		}	
	}
}
