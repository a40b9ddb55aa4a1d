/*
 * Sequential structs with Pack = 1 that are laid out for Direct3D constant buffers. Each struct is
 * padded to 16 bytes because constant buffer sizes must be multiples of 16.
 */
using ValneVio.WPF.DirectX.D3D;

namespace Reactivo.GUI.Preview
{
    internal static class ConstantBuffers
    {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct PerFrame
        {
            public float brightness;
            public float contrast;
            /// <summary>
            /// 4 + 4 + 8 bytes gives 16 bytes.
            /// </summary>
            private SharpDX.Vector2 _padding0;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct PerFrameLaser
        {
            public float texturePos;
            /// <summary>
            /// 4 + 12 bytes gives 16 bytes.
            /// </summary>
            private SharpDX.Vector3 _padding0;
        }
    }
}
