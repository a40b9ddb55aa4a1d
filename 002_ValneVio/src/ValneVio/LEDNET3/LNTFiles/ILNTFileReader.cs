using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;

namespace ValneVio.LEDNET3.LNTFiles
{
    /// <summary>
    /// Reads the frames of an LNT or LN2 file.
    /// </summary>
    public interface ILNTFileReader
    {
        string LastError { get; }
        int NumOfFrames { get; }
        int FPS { get; }
        int CurrentFrameToRead { get; }
        bool Init(string filename);
        RGBWFrame GetNextFrame();
        bool GotoFrame(int frameIndex);
        VREthernet GetVisualRep();
        void Close();
    }
}
