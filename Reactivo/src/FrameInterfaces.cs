/*
 * Contracts for presenting a RenderFrame and closing, obtaining frames, and submitting a
 * RenderSession.
 */
using Reactivo.Data.Frames;

internal interface OutputDevice
{
    void Present(RenderFrame frame);
    void Close();
}

public interface IFrameSource
{
    RenderFrame GetFrame();
}

internal interface IFrameSink
{
    void Submit(RenderSession session);
}
