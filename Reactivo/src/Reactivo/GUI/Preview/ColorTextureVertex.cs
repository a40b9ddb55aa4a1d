/*
 * Describes one vertex for the Direct3D 11 preview: a homogeneous position, a texture coordinate
 * and a packed 32-bit colour. It also provides the input layout that tells the shader where each
 * field sits.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using InputElement = SharpDX.Direct3D11.InputElement;

namespace Reactivo.GUI.Preview
{
    public struct ColorTextureVertex
    {
        public Vector4 position;
        public Vector2 texture;
        public uint colorARGB;

        /// <summary>
        /// Byte offsets follow field order: POSITION at 0 (16 bytes), TEXCOORD at 16 (8 bytes),
        /// COLOR at 24, so any reordering or resizing of the fields has to be matched here.
        /// </summary>
        public static InputElement[] Elements
        {
            get
            {
                return new InputElement[]
                {
                        new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
                        new InputElement("TEXCOORD", 0, Format.R32G32_Float, (int)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vector4)), 0),
                        new InputElement("COLOR", 0, Format.R32_UInt, (int)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vector4)) + (int)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vector2)), 0),
                };
            }
        }

        public float X
        {
            get { return position.X; }
            set { position.X = value; }
        }

        public float Y
        {
            get { return position.Y; }
            set { position.Y = value; }
        }

        public float Z
        {
            get { return position.Z; }
            set { position.Z = value; }
        }

        public void Set(float x, float y, float z, uint colorARGB)
        {
            // W is fixed at 1 so the position acts as a point under matrix transforms; this
            // overload sets the texture coordinate to zero.
            position = new SharpDX.Vector4(x, y, z, 1f);
            texture = SharpDX.Vector2.Zero;
            this.colorARGB = colorARGB;
        }

        public void Set(float x, float y, float z, float texX, float texY, uint colorARGB)
        {
            position = new SharpDX.Vector4(x, y, z, 1f);
            texture = new SharpDX.Vector2(texX, texY);
            this.colorARGB = colorARGB;
        }

        public override string ToString()
        {
            // Prints the coordinates with three decimals and the colour as eight hex digits.
            return "Position: " + X.ToString("F3") + ", " + Y.ToString("F3") + ", " + Z.ToString("F3") + ", Color: " + colorARGB.ToString("X08");
        }
    }
}
