/*
 * Plays an animated GIF in imageView: setting FileToPlay stores the URI and immediately hands it
 * to XamlAnimatedGif.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XamlAnimatedGif;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// GifPlayer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GifPlayer : UserControl
    {
        Uri uri;
        public GifPlayer()
        {
            InitializeComponent();
        }
        public Uri FileToPlay
        {
            get
            {
                return uri;
            }
            set
            {
                uri = value;
                Reload();
            }
        }
        private void Reload()
        {
            // Sets the library's attached source on imageView, which loads and animates that URI
            // in place of any earlier one.
            AnimationBehavior.SetSourceUri(imageView, uri);
        }
    }
}
