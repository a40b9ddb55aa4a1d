// Stand-in for the XamlAnimatedGif library (not served by a registry): shows the GIF's first frame, no animation.
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static void SetSourceUri(Image image, Uri uri)
        {
            image.Source = uri == null ? null : new BitmapImage(uri);
        }
    }
}
