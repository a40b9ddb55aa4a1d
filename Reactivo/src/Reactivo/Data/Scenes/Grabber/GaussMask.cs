/*
 * Builds a square Gaussian weight mask of a given pixel size and steepness, used to average the
 * pixels around a point, and can draw it as a grayscale preview. Init computes exp(-(x²+y²)/f)
 * over coordinates spread across [-2, 2] and divides by the total so the weights sum to 1.
 * PixelSize and Gradient report what the mask was last built with.
 */
using ValneVio.Performance;
using ValneVio.WPF;
using System;
using System.Windows.Media.Imaging;

namespace Reactivo.Data.Scenes.Grabber
{
    class GaussMask
    {
        public const float MinGradient = 0.0001f;
        public const float MaxGradient = 50f;

        /// <summary>
        /// Stored as passed to Init, in 0 to 1 form, not the converted value used for the weights.
        /// </summary>
        private float gradient = 1.0f;

        /// <summary>
        /// Indexed [x, y]; empty until Init, so PixelSize starts at 0.
        /// </summary>
        private float[,] pixelRatio = new float[0, 0];

        public GaussMask()
        {
        }

        /// <summary>
        /// Converts left=0to 1 values to logical value
        /// </summary>
        /// <param name="percGradient"></param>
        /// <returns></returns>
        public static float ToLogical(float percGradient)
        {
            // Linear map from 0..1 to MinGradient..MaxGradient: 0 gives 0.0001, 1 gives 50, 0.5
            // gives about 25.
            return MinGradient + percGradient * (MaxGradient - MinGradient);
        }

        public static float CalculateGaussY(float x, float gradient)
        {
            // Uses gradient as given, without ToLogical.
            return (float)Math.Exp(-(x * x) / gradient);
        }

        public int PixelSize
        {
            get
            {
                return pixelRatio.GetLength(0);
            }
        }

        public float[,] PixelRatio
        {
            get
            {
                return pixelRatio;
            }
        }

        public float Gradient
        {
            get
            {
                return gradient;
            }
        }

        public BitmapSource Preview
        {
            get
            {
                // The mask is always square, so one dimension sizes both axes.
                ColorRGBW[,] pixels = new ColorRGBW[pixelRatio.GetLength(0), pixelRatio.GetLength(0)];

                float max = 0;
                for (int y = 0; y < pixelRatio.GetLength(0); y++)
                {
                    for (int x = 0; x < pixelRatio.GetLength(0); x++)
                    {
                        if (pixelRatio[x, y] > max)
                        {
                            max = pixelRatio[x, y];
                        }
                    }
                }
                // All-zero or empty masks give null, which also avoids dividing by zero below.
                if (max == 0)
                {
                    return null;
                }

                for (int y = 0; y < pixelRatio.GetLength(0); y++)
                {
                    for (int x = 0; x < pixelRatio.GetLength(0); x++)
                    {
                        // Scales so the heaviest weight, the center, becomes 255.
                        byte c = (byte)((pixelRatio[x, y] / max) * 255.0f);
                        ColorRGBW color = new ColorRGBW(c, c, c);
                        pixels[x, y] = color;
                    }
                }

                return WPFUtils.PixelsToBitmapSource(pixels);
            }
        }

        public void Init(int pixelSize, float gradient = 1.0f)
        {
            // Sizes below 1 leave the previous mask and gradient untouched.
            if (pixelSize < 1)
            {
                return;
            }
            this.gradient = gradient;
            int x, y;
            float sum;
            float fX, fY;

            float f = ToLogical(gradient);

            pixelRatio = new float[pixelSize, pixelSize];

            // A single pixel gets all the weight.
            if (pixelSize == 1)
            {
                pixelRatio[0, 0] = 1;
                return;
            }

            sum = 0;
            for (y = 0; y < pixelSize; y++)
            {
                // Maps index 0..pixelSize-1 onto -2..2, e.g. size 5 gives -2, -1, 0, 1, 2.
                fY = (float)y / (pixelSize - 1);
                fY = -2 + fY * 4;
                for (x = 0; x < pixelSize; x++)
                {
                    fX = (float)x / (pixelSize - 1);
                    fX = -2 + fX * 4;
                    // A larger f flattens the bell: with f = 50 the corner (-2, -2) weighs
                    // exp(-8/50) ≈ 0.85 of the center, and with f = 1 about 0.0003.
                    pixelRatio[x, y] = (float)Math.Exp(-(fX * fX + fY * fY) / f);
                    sum += pixelRatio[x, y];
                }
            }

            for (y = 0; y < pixelSize; y++)
            {
                for (x = 0; x < pixelSize; x++)
                {
                    // A sum of 1 keeps the weighted average within the range of the sampled
                    // values.
                    pixelRatio[x, y] /= sum;
                }
            }
        }
    }
}
