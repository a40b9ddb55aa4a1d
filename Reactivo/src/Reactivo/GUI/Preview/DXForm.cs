/*
 * Hosts a Direct3D control inside WPF, wires it to a D3DReactivoApp, and drives its redraw from a
 * background worker whose GuiUpdate event calls HandleIdle on the control. If construction throws,
 * the error is logged and dxControl stays null. That makes IsReadyForRendering false, stops
 * RefreshPreview from drawing and turns CloseWindow into a no-op.
 */
using System;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using System.Windows.Media;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using System.Windows.Threading;

namespace Reactivo.GUI.Preview
{
    class DXForm : WindowsFormsHost
    {
        StclSharpDX.DXControl dxControl;
        D3DReactivoApp d3dApp;
        BackgroundWorkerSimple bws = new BackgroundWorkerSimple();

        public DXForm()
        {
            try
            {
                d3dApp = new D3DReactivoApp();
                dxControl = new StclSharpDX.DXControl();
                dxControl.D3DApp = d3dApp;
                dxControl.BackColor = System.Drawing.Color.Transparent;
                this.Child = dxControl;
                Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                bws.GuiUpdate += RefreshPreview;
                bws.Start();
            }
            catch (Exception ex)
            {
                EZLogger.Error(ex.ToString());
                dxControl = null;
            }
        }

        internal D3DReactivoApp D3DApp
        {
            get
            {
                return d3dApp;
            }
        }

        public bool IsReadyForRendering
        {
            get
            {
                return dxControl != null;
            }
        }

        public void CloseWindow()
        {
            if (!IsReadyForRendering)
            {
                return;
            }
            // Stops the refresh callbacks first, then clears the field before disposing, so D3DApp
            // returns null from then on.
            bws.Stop();
            D3DReactivoApp myApp = d3dApp;
            d3dApp = null;
            if (myApp != null)
            {
                myApp.Dispose();
            }
        }

        private void RefreshPreview()
        {
            if (dxControl != null)
            {
                dxControl.HandleIdle();
            }
        }
    }
}
