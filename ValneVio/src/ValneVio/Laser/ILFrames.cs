using System.Collections.Generic;

namespace ValneVio.Laser
{
    /// <summary>
    /// A source of laser frames read from a file (ILDA, MONCHA).
    /// </summary>
    public interface ILFrames
    {
        int GetNumberOfFrames();
        bool GetFrame(int index, out LFrame frame);
        void Close();
        Dictionary<string, int> OptionalProperties { get; }
    }
}
