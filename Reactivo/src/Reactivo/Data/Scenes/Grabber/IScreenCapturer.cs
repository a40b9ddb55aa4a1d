/*
 * Screen capture contract whose MakeScreenshot takes a callback that receives GrabBitmapData.
 */
namespace Reactivo.Data.Scenes.Grabber
{
    public delegate void DParseBitmapFunc(GrabBitmapData btmpData);

    internal interface IScreenCapturer
    {
        bool Init();
        bool MakeScreenshot(DParseBitmapFunc grabberFunc);
        void Close();
    }
}
