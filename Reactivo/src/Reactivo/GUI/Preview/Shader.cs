/*
 * Loads a vertex shader and a pixel shader from compiled bytecode stored as manifest resources of
 * the entry assembly. It builds an input layout checked against the vertex shader's input
 * signature, and binds all three to a context on Activate. InitFromResource must run first;
 * Activate binds nothing while either shader is missing. Dispose passes the bytecode as well as
 * the shader objects to Disposer.Set with null.
 */
using System;
using D3D = SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using D3D11 = SharpDX.Direct3D11;
using System.Reflection;
using ValneVio.SystemUtils;
using SharpDX.Direct3D11;
using SharpDX.WPF;

namespace Reactivo.GUI.Preview
{
    class Shader : IDisposable
    {
        private SharpDX.D3DCompiler.ShaderBytecode vertexShaderBytecode;
        private SharpDX.Direct3D11.VertexShader vertexShader;
        private SharpDX.D3DCompiler.ShaderBytecode pixelShaderBytecode;
        private SharpDX.Direct3D11.PixelShader pixelShader;
        private SharpDX.Direct3D11.InputLayout vertexLayout;
        public string Name { get; set; } = string.Empty;

        public Shader()
        {

        }

        public D3D.VertexShader VertexShader
        {
            get
            {
                return vertexShader;
            }
        }

        public D3D.PixelShader PixelShader
        {
            get
            {
                return pixelShader;
            }
        }

        public void InitFromResource(D3D.Device device, string vsResourcePath, string psResourcePath, D3D11.InputElement[] elements)
        {
            // Resources are looked up in the entry assembly, so the resource names must match what
            // that assembly embeds. The bytecode is kept because the input layout below reads its
            // input signature.
            Disposer.Set(ref vertexShaderBytecode, DXUtils.LoadShaderFromManifestResourceFile(Assembly.GetEntryAssembly(), vsResourcePath));
            Disposer.Set(ref vertexShader, new VertexShader(device, vertexShaderBytecode));
            Disposer.Set(ref pixelShaderBytecode, DXUtils.LoadShaderFromManifestResourceFile(Assembly.GetEntryAssembly(), psResourcePath));
            Disposer.Set(ref pixelShader, new PixelShader(device, pixelShaderBytecode));
            // The elements must match the vertex shader's input signature, or creating the
            // InputLayout fails.
            Disposer.Set(ref vertexLayout, new InputLayout(device, vertexShaderBytecode.GetPart(ShaderBytecodePart.InputSignatureBlob), elements));
        }

        public void Activate(SharpDXContext dxContext)
        {
            if (VertexShader == null || PixelShader == null)
            {
                return;
            }
            dxContext.Context.VertexShader.Set(VertexShader);
            dxContext.Context.PixelShader.Set(PixelShader);
            dxContext.Context.InputAssembler.InputLayout = vertexLayout;
        }

        public void Dispose()
        {
            Disposer.Set(ref vertexShaderBytecode, null);
            Disposer.Set(ref vertexShader, null);
            Disposer.Set(ref pixelShaderBytecode, null);
            Disposer.Set(ref pixelShader, null);
            Disposer.Set(ref vertexLayout, null);
        }
    }
}
