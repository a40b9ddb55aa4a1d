/*
 * Creates and holds the device objects shared by a scene render. One is a constant buffer sized
 * for one Matrix, which holds the world-view-projection transform. The other two are depth-stencil
 * states that differ only in whether depth testing is on. Init must be called with a device before
 * the getters return anything. It calls Close first, so calling it again for a new device replaces
 * the earlier objects, and Dispose goes through the same Close.
 */
using SharpDX;
using System;
using System.Linq;
using D3D = SharpDX.Direct3D11;
using ValneVio;
using SharpDX.WPF;

namespace Reactivo.GUI.Preview
{
    class SceneResources : IDisposable
    {
        Vector3 cameraPos = new Vector3(0.5f, 1, -2.0f);

        public Vector3 CameraPos
        {
            get
            {
                return cameraPos;
            }
            set
            {
                cameraPos = value;
            }
        }



        D3D.Buffer worldViewProjectionBuffer;
        public D3D.Buffer WorldViewProjectionBuffer
        {
            get
            {
                return worldViewProjectionBuffer;
            }
        }

        D3D.DepthStencilState depthStencilStateEnabled;
        public D3D.DepthStencilState DepthStencilStateEnabled
        {
            get
            {
                return depthStencilStateEnabled;
            }
        }
        D3D.DepthStencilState depthStencilStateDisabled;
        public D3D.DepthStencilState DepthStencilStateDisabled
        {
            get
            {
                return depthStencilStateDisabled;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Init(D3D.Device device)
        {
            // Clears the objects left by an earlier Init before recreating them.
            Close();
            //Buffers
            Disposer.Set(ref worldViewProjectionBuffer, new D3D.Buffer(device, Utilities.SizeOf<Matrix>(),
                D3D.ResourceUsage.Default, D3D.BindFlags.ConstantBuffer, D3D.CpuAccessFlags.None, D3D.ResourceOptionFlags.None, 0));



            //Depth stencil
            D3D.DepthStencilStateDescription dssdDisabled = new D3D.DepthStencilStateDescription()
            {
                IsDepthEnabled = false,
                DepthComparison = D3D.Comparison.Less,
                DepthWriteMask = D3D.DepthWriteMask.All,
                IsStencilEnabled = false,
                StencilReadMask = 0xff,
                StencilWriteMask = 0xff,
                FrontFace = new D3D.DepthStencilOperationDescription()
                {
                    Comparison = D3D.Comparison.Always,
                    PassOperation = D3D.StencilOperation.Keep,
                    FailOperation = D3D.StencilOperation.Keep,
                    DepthFailOperation = D3D.StencilOperation.Increment
                },
                BackFace = new D3D.DepthStencilOperationDescription()
                {
                    Comparison = D3D.Comparison.Always,
                    PassOperation = D3D.StencilOperation.Keep,
                    FailOperation = D3D.StencilOperation.Keep,
                    DepthFailOperation = D3D.StencilOperation.Decrement
                }
            };
            // Depth test is off, and DXScene binds this state so quads layer by draw order.
            // Stencil is disabled, so the stencil face operations and masks have no effect.
            Disposer.Set(ref depthStencilStateDisabled, new D3D.DepthStencilState(device, dssdDisabled));



            // The same description, but with depth testing on using Less and full depth writes, so
            // nearer fragments hide farther ones.
            D3D.DepthStencilStateDescription dssdEnabled = new D3D.DepthStencilStateDescription()
            {
                IsDepthEnabled = true,
                DepthComparison = D3D.Comparison.Less,
                DepthWriteMask = D3D.DepthWriteMask.All,
                IsStencilEnabled = false,
                StencilReadMask = 0xff,
                StencilWriteMask = 0xff,
                FrontFace = new D3D.DepthStencilOperationDescription()
                {
                    Comparison = D3D.Comparison.Always,
                    PassOperation = D3D.StencilOperation.Keep,
                    FailOperation = D3D.StencilOperation.Keep,
                    DepthFailOperation = D3D.StencilOperation.Increment
                },
                BackFace = new D3D.DepthStencilOperationDescription()
                {
                    Comparison = D3D.Comparison.Always,
                    PassOperation = D3D.StencilOperation.Keep,
                    FailOperation = D3D.StencilOperation.Keep,
                    DepthFailOperation = D3D.StencilOperation.Decrement
                }
            };
            Disposer.Set(ref depthStencilStateEnabled, new D3D.DepthStencilState(device, dssdEnabled));

        }

        private void Close()
        {
            Disposer.Set(ref worldViewProjectionBuffer, null);
            Disposer.Set(ref depthStencilStateEnabled, null);
            Disposer.Set(ref depthStencilStateDisabled, null);
        }
    }
}
