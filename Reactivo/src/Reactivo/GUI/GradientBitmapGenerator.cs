/*
 * Draws a bell-shaped profile as an image: the GaussMask values along one middle index become
 * relative bar heights, scaled so the tallest bar spans the image height, and each column is
 * filled with grey from the bottom up to its bar height. Returns null for zero width or height.
 */
using Reactivo.Data.Scenes.Grabber;
using ValneVio.Performance;
using ValneVio.WPF;
using System.Windows.Media.Imaging;

namespace Reactivo.GUI {
  public static class GradientBitmapGenerator {
    public static BitmapSource CreateGradientImage( float gradient, int width, int height) {
      ColorRGBW[,] pixels = new ColorRGBW[width, height] ;
      int wm = pixels.GetLength(0);
      int hm = pixels.GetLength(1);
      if( wm == 0 || hm == 0) {
        return null;
      }
      // Create here grad distributions.
      // 1. Calculate here all proportions.
      var gm = new GaussMask();
      gm.Init(wm, gradient);
      float[] relative = new float[wm];
      float max = 0;
      // The mask is sampled at this middle index as its second coordinate, giving one value per
      // image column.
      int centerw = wm / 2;
      for (int iii = 0; iii < wm; iii++) {
        relative[iii] = gm.PixelRatio[iii, centerw];
        if (relative[iii] > max)
          max = relative[iii];
      }
      for (int iii = 0; iii < wm; iii++) {
        // After this loop the largest value is 1.
        relative[iii] /= max;
      }
      for (int iii = 0; iii < wm; iii++) {
        // Example: relative 0.5 and height 101 give maxHeight 50, so rows 100 down to 51 turn
        // grey; the tallest column fills hm - 1 rows, leaving the top row unset.
        int maxHeight = ((int)(relative[iii] * (hm - 1)));
        for (int jjj = 0; jjj < maxHeight; jjj++) {
          pixels[iii, ((hm - 1) - jjj)].Set(128, 128, 128);
        }
      }
      return WPFUtils.PixelsToBitmapSource(pixels);
    }
  }
}
