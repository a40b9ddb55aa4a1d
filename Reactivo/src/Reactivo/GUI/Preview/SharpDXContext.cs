/*
 * Wraps a D3DDrawArgs value and exposes its Device and Context, so both always come from whichever
 * draw arguments were assigned last.
 */
using SharpDX.Direct3D11;
namespace Reactivo.GUI.Preview
{
    class SharpDXContext
    {
        private D3DDrawArgs drawEventArgs;

        public SharpDXContext()
        {
        }

        public D3DDrawArgs DrawEventArgs { get => drawEventArgs; set => drawEventArgs = value; }

        public SharpDX.Direct3D11.Device1 Device => drawEventArgs.Device;

        public SharpDX.Direct3D11.DeviceContext1 Context => drawEventArgs.Context;

        public void Dispose()
        {
        }
    }

}
