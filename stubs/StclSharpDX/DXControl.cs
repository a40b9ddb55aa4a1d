// Stand-in for StclSharpDX's DXControl: a Windows Forms control that hosts a D3DApplicationInControl and renders it on HandleIdle.
using System;
using System.Windows.Forms;

namespace StclSharpDX
{
    public class DXControl : UserControl
    {
        private D3DApplicationInControl d3dApp;

        public DXControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// The application is started on this control's window once both exist. The device is
        /// tried here: where Direct3D 11 can't start (no Windows, no device) this throws to the caller.
        /// </summary>
        public D3DApplicationInControl D3DApp
        {
            get { return d3dApp; }
            set
            {
                using (var probe = new DeviceManager())
                    probe.Initialize();
                d3dApp = value;
                TryInitialize();
            }
        }

        /// <summary>
        /// Renders one frame if the application has a device; does nothing otherwise.
        /// </summary>
        public void HandleIdle()
        {
            if (d3dApp != null && d3dApp.IsInitialized)
                d3dApp.Render();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            TryInitialize();
        }

        /// <summary>
        /// A recreated handle gets a new swap chain: the application is released here and started
        /// again in OnHandleCreated.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            d3dApp?.Dispose();
            base.OnHandleDestroyed(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (d3dApp != null && d3dApp.IsInitialized)
                d3dApp.Resize(ClientSize.Width, ClientSize.Height);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The swap chain covers the whole control once it runs.
            if (d3dApp == null || !d3dApp.IsInitialized)
                base.OnPaintBackground(e);
        }

        private void TryInitialize()
        {
            if (d3dApp == null || d3dApp.IsInitialized || !IsHandleCreated)
                return;
            d3dApp.Initialize(Handle, ClientSize.Width, ClientSize.Height);
        }
    }
}
