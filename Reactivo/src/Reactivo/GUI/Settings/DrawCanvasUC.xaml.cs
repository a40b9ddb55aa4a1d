/*
 * Wraps a DrawCanvas in a scrolling, zoomable container and gives it a background picture with
 * adjustable brightness. Setting the background or the brightness builds a darkened copy of the
 * stored bitmap, hands it to scrollCanvas as its background, and asks the canvas to redraw. The
 * copy is scaled pixel by pixel, then re-encoded as JPEG and reloaded as a BitmapImage.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Reactivo.GUI.Settings.GUICommands;
using ValneVio;
using ValneVio.SystemUtils;
using ValneVio.WPF;
using ValneVio.WPF.GUI;

namespace Reactivo.GUI.Settings
{
    /// <summary>
    /// Interaction logic for DrawCanvasUC.xaml
    /// </summary>
    public partial class DrawCanvasUC : UserControl
    {
        /// <summary>
        /// The CLR property BackgrImage reads and writes backgrBitmap directly. This callback
        /// therefore runs only when the value is set through the dependency property system, for
        /// example by a binding.
        /// </summary>
        public static readonly DependencyProperty SetBackgrImageProperty = DependencyProperty.Register(
                "BackgrImage", typeof(BitmapImage), typeof(DrawCanvasUC),
                new PropertyMetadata(null,
                    new PropertyChangedCallback(OnSetBackgrImage)));

        /// <summary>
        /// The default of 255 means full brightness, a scale factor of 1.
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register(
                "Brightness", typeof(int), typeof(DrawCanvasUC),
                new PropertyMetadata(255,
                    new PropertyChangedCallback(OnSetBrightness)));

        private static void OnSetBackgrImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrawCanvasUC).OnSetBackgrImage(e);
        }

        private static void OnSetBrightness(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrawCanvasUC).OnSetBrightness(e);
        }

        public BitmapImage BackgrImage
        {
            get
            {
                return backgrBitmap;
            }
            set
            {
                backgrBitmap = value;
                scrollCanvas.BackgroundImage = GetBrightnessBitmap(Brightness);
            }
        }

        /// <summary>
        /// SetValue fires OnSetBrightness only when the value actually changes, which rebuilds the
        /// background and redraws. The Redraw call after it runs in either case.
        /// </summary>
        public int Brightness { get { return (int)GetValue(BrightnessProperty); } set { SetValue(BrightnessProperty, value); Redraw(); } }
        public Canvas1x1 Canvas { get { return canvas; } set { canvas = value; scrollCanvas.ChildCanvas = canvas; } }

        public DrawCanvasUC()
        {
            InitializeComponent();

            // The cast throws if the XAML child canvas is not a DrawCanvas. The setter writes the
            // canvas back to scrollCanvas.ChildCanvas.
            Canvas = (DrawCanvas)scrollCanvas.ChildCanvas;
            scrollCanvas.ZoomBar.BackgroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 84, 64, 64));
            scrollCanvas.ZoomBar.ForegroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 140, 128, 128));
            scrollCanvas.ZoomBar.DescTextBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 200, 200));
        }

        void OnSetBackgrImage(DependencyPropertyChangedEventArgs e)
        {
            Canvas.Redraw();
        }

        void OnSetBrightness(DependencyPropertyChangedEventArgs e)
        {
            scrollCanvas.BackgroundImage = GetBrightnessBitmap(Brightness);
            Canvas.Redraw();
        }

        /// <summary>
        /// Safe to call before a canvas is attached; it simply does nothing then.
        /// </summary>
        public void Redraw()
        {
            if(Canvas == null)
                return;
            Canvas.Redraw();
        }

        /// <summary>
        /// Returns null when no background is set. Otherwise it multiplies every colour channel by
        /// brightness255/255 and forces alpha to 255.
        /// </summary>
        BitmapImage GetBrightnessBitmap(int brightness255)
        {
            if(backgrBitmap == null)
                return null;

            var pixels = WPFUtils.BitmapToPixels(backgrBitmap);
            for(int y = 0; y < pixels.GetLength(1); ++y)
                for(int x = 0; x < pixels.GetLength(0); ++x)
                {
                    var c = pixels[x, y];
                    // Integer arithmetic truncates. For example, brightness 128 and channel value
                    // 200 give 25600/255 = 100.
                    pixels[x, y] = ValneVio.Performance.Color.FromArgb(255, (byte)(brightness255 * c.R / 255), (byte)(brightness255 * c.G / 255), (byte)(brightness255 * c.B / 255));
                }

            var bs = WPFUtils.PixelsToBitmapSource(pixels);

            // -- If this piece is not here, the bitmap is a temporary object which has significant overhead --
            JpegBitmapEncoder jbEncoder = new JpegBitmapEncoder();
            MemoryStream msImg = new MemoryStream();

            BitmapImage newImg = new BitmapImage();

            jbEncoder.Frames.Add(BitmapFrame.Create(bs));
            jbEncoder.Save(msImg);
            msImg.Position = 0;

            newImg.BeginInit();
            // The encoded bytes are copied into a separate stream, so closing msImg afterwards
            // doesn't touch the image's source. The JPEG round trip is lossy, so pixels can differ
            // slightly from the scaled values.
            newImg.StreamSource = new MemoryStream(msImg.ToArray());
            newImg.EndInit();
            msImg.Close();
            // --------------------------------------------------------------------------------------------------

            return newImg;
        }

        BitmapImage backgrBitmap;
        Canvas1x1 canvas;
    }
}
