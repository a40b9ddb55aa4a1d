/*
 * Hosts a DXScene in a Direct3D control. Each Render passes newly built draw arguments to the
 * scene and presents the frame. When device resources are recreated, the scene is reset with the
 * new ones.
 */
using StclSharpDX;

namespace Reactivo.GUI.Preview
{
    class D3DReactivoApp : D3DApplicationInControl
    {
        public DXScene Scene { get; } = new DXScene();

        public D3DReactivoApp()
        {
        }

        public override void Render()
        {
            var scene = Scene;
            if (scene == null)
                return;

            var drawArgs = GetDrawArgs();
            scene.Render(drawArgs);

            Present();
        }

        protected override void CreateDeviceDependentResources(DeviceManager deviceManager)
        {
            // The base resources are created before Scene.Reset reads them through GetDrawArgs.
            base.CreateDeviceDependentResources(deviceManager);

            Scene.Reset(GetDrawArgs());
        }

        private D3DDrawArgs GetDrawArgs()
        {
            var da = new D3DDrawArgs();

            da.Device = DeviceManager.Direct3DDevice;
            da.Context = DeviceManager.Direct3DContext;

            da.Width = Width;
            da.Height = Height;

            da.RTV = RenderTargetView;
            da.DSV = DepthStencilView;

            return da;
        }
    }
}
