/*
 * Draws one preview frame with Direct3D 11. Reset creates, for a device, the shader, the blend and
 * sampler states, the per-frame constant buffer, the shared SceneResources and the FrameRenderer's
 * textures. Render then builds an orthographic projection that keeps the aspect ratio, binds all
 * of these objects, and hands off to FrameRenderer to draw the point quads. Reset must run before
 * Render, because Render dereferences shader and sceneResources. Reset replaces everything it
 * creates, so it can run again for a new device.
 */
using System;
using ValneVio.SystemUtils;
using SharpDX.Direct3D11;
using SharpDX;
using D3D = SharpDX.Direct3D11;
using ValneVio;
using SharpDX.DXGI;
using SharpDX.WPF;
using ValneVio.Performance;

namespace Reactivo.GUI.Preview
{
    class DXScene
    {
        Shader shader; //shader program who will take care of transforming and drawing our vertices
        D3D.BlendState blendState = null;
        D3D.SamplerState samplerState = null; //sampler state to apply interpolation on our textures

        D3D.Buffer perFrameBuffer;
        /// <summary>
        /// Stays at the origin here, so the translation Render builds from it is the identity.
        /// </summary>
        Vector3 worldTranslation = new Vector3(0, 0, 0);

        SceneResources sceneResources;

        FrameRenderer frameRenderer = new FrameRenderer();

        public DXScene()
        {
        }

        internal FrameRenderer FrameRenderer
        {
            get
            {
                return frameRenderer;
            }
        }

        public void Render(D3DDrawArgs args)
        {
            SharpDXContext dxContext = CreateDXContext(args);
            Matrix worldTranslation = Matrix.Translation(this.worldTranslation);

            Matrix worldRotation = Matrix.Identity;
            float narrowingFactorX = (float)(args.Width / args.Height);
            float narrowingFactorY = (float)(args.Height / args.Width);
            // The larger ratio is kept and the other is set to 1, so the shorter side of the view
            // spans one unit. At 800 by 400, X is 2 and Y becomes 1: the ortho box is 2 wide and 1
            // high, and the unit square of points fills the height, centred horizontally.
            if (narrowingFactorX > narrowingFactorY)
            {
                narrowingFactorY = 1;
            }
            else
            {
                narrowingFactorX = 1;
            }


            //Setting and clearing the context
            dxContext.Context.ClearDepthStencilView(args.DSV, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, 1.0f, 0);
            // Clears to opaque black before any quad is blended on top.
            dxContext.Context.ClearRenderTargetView(args.RTV, new SharpDX.Mathematics.Interop.RawColor4(0.0f, 0.0f, 0.0f, 1.0f));

            // Near -1 and far 1 keep the vertices at z = 0 inside the clip range.
            Matrix view = Matrix.OrthoLH(narrowingFactorX, narrowingFactorY, -1, 1);

            Matrix viewProjection = Matrix.Multiply(worldRotation, view);
            Matrix worldViewProjection = worldTranslation * viewProjection;
            // SharpDX matrices are row-major and HLSL constant buffers default to column-major
            // packing, so the matrix is transposed before upload.
            worldViewProjection.Transpose();
            dxContext.Context.UpdateSubresource(ref worldViewProjection, sceneResources.WorldViewProjectionBuffer);
            // Depth testing is off, so quads layer in draw order rather than by depth.
            dxContext.Context.OutputMerger.DepthStencilState = sceneResources.DepthStencilStateDisabled;

            //Sets the shader to update the vertices
            shader.Activate(dxContext);
            // The vertex shader reads the matrix from slot 0 and the pixel shader reads the
            // per-frame values from slot 1.
            dxContext.Context.VertexShader.SetConstantBuffer(0, sceneResources.WorldViewProjectionBuffer);
            dxContext.Context.PixelShader.SetConstantBuffer(1, perFrameBuffer);
            ConstantBuffers.PerFrame perFrameData = new ConstantBuffers.PerFrame
            {
                brightness = 0f,
                contrast = 1f
            };
            dxContext.Context.UpdateSubresource(ref perFrameData, perFrameBuffer);
            dxContext.Context.PixelShader.SetSampler(0, samplerState);
            dxContext.Context.OutputMerger.BlendState = blendState;

            if (FrameRenderer != null)
            {
                FrameRenderer.Render(dxContext);
            }

        }

        #region intit

        public void Reset(D3DDrawArgs args)
        {
            EZLogger.LogFunctionNameInfo();
            D3D.Device1 device = args.Device;
            Disposer.Set(ref shader, new Shader());
            shader.InitFromResource(device, "Reactivo.GUI.Preview.Shaders.ColorTexturedVertex.fx", "Reactivo.GUI.Preview.Shaders.ColorTexturedPixel.fx", ColorTextureVertex.Elements);

            BlendStateDescription blendStateDescription = new BlendStateDescription();
            blendStateDescription.IndependentBlendEnable = false;
            blendStateDescription.AlphaToCoverageEnable = false;
            // Colour becomes source times source alpha plus destination times one minus source
            // alpha. Alpha becomes source alpha times one minus destination alpha, plus
            // destination alpha.
            blendStateDescription.RenderTarget[0] = new RenderTargetBlendDescription()
            {
                IsBlendEnabled = true,
                SourceBlend = SharpDX.Direct3D11.BlendOption.SourceAlpha,
                DestinationBlend = SharpDX.Direct3D11.BlendOption.InverseSourceAlpha,
                BlendOperation = SharpDX.Direct3D11.BlendOperation.Add,
                SourceAlphaBlend = BlendOption.InverseDestinationAlpha,
                DestinationAlphaBlend = BlendOption.One,
                AlphaBlendOperation = BlendOperation.Add,
                RenderTargetWriteMask = ColorWriteMaskFlags.All
            };
            blendStateDescription.AlphaToCoverageEnable = false;
            blendStateDescription.IndependentBlendEnable = false;
            Disposer.Set(ref blendState, new BlendState(device, blendStateDescription));
            // Wrap addressing with linear filtering on min, mag and mip for the quad textures.
            Disposer.Set(ref samplerState, new D3D.SamplerState(device, new SamplerStateDescription()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,
                BorderColor = new Color4(0f, 0f, 0f, 0f),
                ComparisonFunction = Comparison.Never,
                Filter = Filter.MinMagMipLinear,
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0,
                MipLodBias = 0
            }));
            // Has FrameRenderer recreate its textures and rect buffers for this device.
            FrameRenderer.InitDX(device);
            Disposer.Set(ref perFrameBuffer,
          new D3D.Buffer(device, SharpDX.Utilities.SizeOf<ConstantBuffers.PerFrame>(),
            ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0));

            Disposer.Set(ref sceneResources, new SceneResources());
            sceneResources.Init(device);
        }

        private SharpDXContext CreateDXContext(D3DDrawArgs args)
        {
            return new SharpDXContext
            {
                DrawEventArgs = args
            };
        }
        #endregion
    }
}
