/*
 * Carries one frame's vertex lists for the preview: dark quads and light quads, four vertices per
 * point. FrameRenderer.Present fills them and FrameRenderer.Render uploads them. The setters
 * replace a list outright, and Clear empties both so the same instance can be refilled.
 */
using ValneVio.Performance;

namespace Reactivo.GUI.Preview
{
    class DXFrame
    {
        IncreasingArray<ColorTextureVertex> lightVertices = new IncreasingArray<ColorTextureVertex>();
        IncreasingArray<ColorTextureVertex> darkVertices = new IncreasingArray<ColorTextureVertex>();

        public DXFrame()
        {

        }

        internal IncreasingArray<ColorTextureVertex> LightVertices
        {
            get
            {
                return lightVertices;
            }
            set
            {
                lightVertices = value;
            }
        }

        internal IncreasingArray<ColorTextureVertex> DarkVertices
        {
            get
            {
                return darkVertices;
            }
            set
            {
                darkVertices = value;
            }
        }

        public void Clear()
        {
            lightVertices.Clear();
            darkVertices.Clear();
        }
    }
}
