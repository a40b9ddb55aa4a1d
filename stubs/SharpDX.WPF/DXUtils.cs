// Stand-in for SharpDX.WPF's DXUtils: turns a WPF bitmap into a Direct3D 11 texture view and compiles an embedded HLSL shader.
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.WPF
{
    public static class DXUtils
    {
        public static ShaderResourceView WPFBS2DX11ShaderResourceView(SharpDX.Direct3D11.Device device, BitmapSource bitmap)
        {
            var bgra = new FormatConvertedBitmap(bitmap, PixelFormats.Pbgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            var description = new Texture2DDescription
            {
                Width = bgra.PixelWidth,
                Height = bgra.PixelHeight,
                ArraySize = 1,
                MipLevels = 1,
                Format = Format.B8G8R8A8_UNorm,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Immutable,
                BindFlags = BindFlags.ShaderResource
            };
            using (var stream = DataStream.Create(pixels, true, false))
            using (var texture = new Texture2D(device, description, new DataRectangle(stream.DataPointer, stride)))
                return new ShaderResourceView(device, texture);
        }

        /// <summary>
        /// Compiles HLSL source held as a manifest resource; the entry point is "main", and a
        /// resource name ending in "Pixel.fx" is a pixel shader, any other a vertex shader.
        /// </summary>
        public static ShaderBytecode LoadShaderFromManifestResourceFile(Assembly assembly, string resourceName)
        {
            string source;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("Shader resource not found", resourceName);
                using (var reader = new StreamReader(stream))
                    source = reader.ReadToEnd();
            }
            string profile = resourceName.EndsWith("Pixel.fx") ? "ps_4_0" : "vs_4_0";
            return ShaderBytecode.Compile(source, "main", profile, ShaderFlags.None, EffectFlags.None, resourceName).Bytecode;
        }
    }
}
