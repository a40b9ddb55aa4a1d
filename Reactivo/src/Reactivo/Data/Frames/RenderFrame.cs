namespace Reactivo.Data.Frames
{
    /// <summary>
    /// Data Structure the Render Devicefeed
    /// </summary>
    public class RenderFrame
    {
        /// <summary>
        /// All Devices
        /// </summary>
        public DeviceFrame[] Frames { get; set; } = new DeviceFrame[0];

        /// <summary>
        /// Returns a DeviceFrame from this RenderFrame (via an index)
        /// </summary>
        public DeviceFrame this[int index]
        {
            // Throws IndexOutOfRangeException if the index is out of range; Frames starts as an
            // empty array.
            get { return Frames[index]; }
        }

        /// <summary>
        /// Makes all Points in the RenderFrame black
        /// </summary>
        public void MakeBlack()
        {
            // Throws if any entry in Frames is null.
            foreach (var d in Frames)
            {
                d.MakeBlack();
            }
        }
    }
}
