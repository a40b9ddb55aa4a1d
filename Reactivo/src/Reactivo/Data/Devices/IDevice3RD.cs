/*
 * A device contract and its renderer contract, both identified by a DeviceIdentifier. The device
 * converts itself to a DeviceFrame, clones, draws, lists selectors and curve IDs, and hands out a
 * renderer. The renderer is started, is sent frames, is closed, and can take over data from
 * another renderer.
 */
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes.GUI;
using System.Collections.Generic;

namespace Reactivo.Data.Devices
{
    public interface IDevice3RD
    {
        string DisplayName { get; }
        DeviceIdentifier ID { get; }

        DeviceFrame ConvertToFrame();

        IDevice3RD Clone();

        void Draw(DeviceDrawContext ddc);

        IDevice3RDRenderer GetRenderer();

        List<ISelectorObject> GetSelectors();

        List<uint> GetCurveIDs();
    }

    public interface IDevice3RDRenderer
    {
        DeviceIdentifier ID { get; }

        void StartRender();
        void SendFrame(DeviceFrame fr);
        void Close();

        void UpdateToNewData(IDevice3RDRenderer drNew);
    }
}
