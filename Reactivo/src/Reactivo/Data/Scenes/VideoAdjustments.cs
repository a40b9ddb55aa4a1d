/*
 * Stores serialized colour-adjustment settings: five switches, each with its own parameters. Apply
 * rewrites the colour of each frame point by running the enabled stages in a fixed order:
 * contrast, hue, saturation, brightness, then channel intensity. Each stage works on the output of
 * the stage before it, on a 0–255 float scale. The defaults restored by Clear are neutral: 0.5
 * gives a contrast and saturation factor of 1 and no hue shift, and 1 leaves both multiplier
 * stages unchanged.
 */
using Reactivo.Data.Frames;
using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.Xml;
using System;
using System.Collections.Generic;

namespace Reactivo.Data.Scenes
{
	public class VideoAdjustments
	{
		[XmlStclSerialized(SaveName = "applyContrast")]
		bool applyContrast = false;
		[XmlStclSerialized(SaveName = "applyHue")]
		bool applyHue = false;
		[XmlStclSerialized(SaveName = "applySaturation")]
		bool applySaturation = false;
		[XmlStclSerialized(SaveName = "applyBrightness")]
		bool applyBrightness = false;
		[XmlStclSerialized(SaveName = "applyChannelIntensity")]
		bool applyChannelIntensity = false;

		[XmlStclSerialized(SaveName = "contrast")]
		float contrast = 0.5f;
		[XmlStclSerialized(SaveName = "hue")]
		float hue = 0.5f;
		[XmlStclSerialized(SaveName = "saturation")]
		float saturation = 0.5f;
		[XmlStclSerialized(SaveName = "brightness")]
		float brightness = 1f;

		[XmlStclSerialized(SaveName = "rChi")]
		float rChi = 1f;
		[XmlStclSerialized(SaveName = "gChi")]
		float gChi = 1f;
		[XmlStclSerialized(SaveName = "bChi")]
		float bChi = 1f;

		public VideoAdjustments()
		{
			Clear();
		}

		/// <summary>
		/// True when any stage is switched on; parameter values alone don't count.
		/// </summary>
		public bool IsUsed() => applyContrast || applyHue || applySaturation || ApplyBrightness || applyChannelIntensity;

		#region accessible

		public bool ApplyContrast
		{
			get => applyContrast;
			set => applyContrast = value;
		}

		public bool ApplyHue
		{
			get => applyHue;
			set => applyHue = value;
		}
		public bool ApplySaturation
		{
			get => applySaturation;
			set => applySaturation = value;
		}

		public bool ApplyBrightness
		{
			get => applyBrightness;
			set => applyBrightness = value;
		}

		public bool ApplyChannelIntensity
		{
			get => applyChannelIntensity;
			set => applyChannelIntensity = value;
		}

		public float Contrast
		{
			get => contrast;
			set => contrast = value;
		}
		public float Hue
		{
			get => hue;
			set => hue = value;
		}
		public float Saturation
		{
			get => saturation;
			set => saturation = value;
		}
		public float Brightness
		{
			get => brightness;
			set => brightness = value;
		}

		public float RCHI
		{
			get => rChi;
			set => rChi = value;
		}

		public float GCHI
		{
			get => gChi;
			set => gChi = value;
		}

		public float BCHI
		{
			get => bChi;
			set => bChi = value;
		}
		#endregion

		public void Clear()
		{
			// crucial to not glitch everything!
			applyContrast = false;
			applyHue = false;
			applySaturation = false;
			applyBrightness = false;
			applyChannelIntensity = false;

			contrast = 0.5f;
			hue = 0.5f;
			saturation = 0.5f;
			brightness = 1f;

			rChi = 1f;
			gChi = 1f;
			bChi = 1f;
		}
		
		public VideoAdjustments Clone()
		{
			return new VideoAdjustments()
			{
				ApplyContrast = ApplyContrast,
				Contrast = Contrast,
				ApplyHue = ApplyHue,
				Hue = Hue,
				ApplySaturation = ApplySaturation,
				Saturation = Saturation,
				ApplyBrightness = ApplyBrightness,
				Brightness = Brightness,
				applyChannelIntensity = applyChannelIntensity,
				RCHI = RCHI,
				BCHI = BCHI,
				GCHI = GCHI,
			};
		}
	
		public void Apply(List<FramePoint> pts)
		{
			float red, green, blue;
			int n;
			float alpha, beta;
			float[] Ts = new float[3];
			float[] TCs = new float[3];
			float temp;
		
			// Since 255/127.5 is 2, this is 0.25 + 0.75·(2·contrast)². Contrast 0 gives 0.25, 0.5
			// gives 1, and 1 gives 3.25.
			float grabber_contrast = (float)(0.25F + Math.Pow(contrast * 255f / 127.5f, 2.0) * 0.75);
			float h = 0, s = 0, b = 0;
			// Hue 0.5 means no shift; 0 and 1 rotate by half a turn on the 0..1 hue scale.
			float dh = (float)(hue - 0.5F);
			h = 0;
			const float ONE_THIRD = 1F / 3F;
			const float TWO_THIRD = 2F / 3F;
			s = 0;
			b = 0;

			// This is (2·saturation)². A value of 0 blends fully to grey, 0.5 changes nothing, and
			// 1 gives 4, which pushes channels away from their mean.
			float grabberSaturation = (float)Math.Pow((saturation * 255f / 127.5f), 2);
			float neg_grabberSaturation = 1 - grabberSaturation;

			// apply after calibration
			foreach (var point in pts)
			{
				var col = point.Color;
				red = col.R;
				green = col.G;
				blue = col.B;

				if (ApplyContrast)
				{
					// With factor 3.25, red 200 becomes ((0.784 − 0.5)·3.25 + 0.5)·255 ≈ 363 after
					// truncation to int, before PutToRange with bounds 0 and 255.
					red   = (int)((((red   / 255f) - 0.5F) * grabber_contrast + 0.5F) * 255f);
					MathUtils.PutToRange(ref red, 0, 255);
					green = (int)((((green / 255f) - 0.5F) * grabber_contrast + 0.5F) * 255f);
					MathUtils.PutToRange(ref green, 0, 255);
					blue  = (int)((((blue  / 255f) - 0.5F) * grabber_contrast + 0.5F) * 255f);
					MathUtils.PutToRange(ref blue, 0, 255);
				}
				if (ApplyHue)
				{
					ColorRGBW rgb = new ColorRGBW((byte)red, (byte)green, (byte)blue);
					rgb.ToHSB(out h, out s, out b);
					h /= 360f;

					// Follows the standard HSL-to-RGB conversion, with b as the lightness. For a
					// grey (s = 0), temp and alpha both equal b, so every channel comes out as b
					// and the hue shift has no effect.
					temp = b <= 0.5 ? (b * (1 + s)) : b + s - b * s;
					alpha = 2 * b - temp;

					beta = h + dh;

					Ts[0] = beta + ONE_THIRD;
					Ts[1] = beta;
					Ts[2] = beta - ONE_THIRD;

					for (n = 0; n <= 2; n++)
					{
						// One wrap is enough while hue and h stay within 0..1. Beta then lies
						// between −0.5 and 1.5, and the offsets add at most a third.
						if (Ts[n] < 0) Ts[n]++;
						if (Ts[n] > 1) Ts[n]--;

						// Each channel level rises from alpha to temp below 1/6, stays at temp
						// below 1/2, falls back to alpha below 2/3, and is alpha beyond that.
						if (6 * Ts[n] < 1)
						{
							TCs[n] = alpha + ((temp - alpha) * Ts[n] * 6);
						}
						else if (2 * Ts[n] < 1)
						{
							TCs[n] = temp;
						}
						else if (3 * Ts[n] < 2)
						{
							TCs[n] = alpha + ((temp - alpha) * (TWO_THIRD - Ts[n]) * 6);
						}
						else
						{
							TCs[n] = alpha;
						}
					}
					red = (byte)(TCs[0] * 255);
					green = (byte)(TCs[1] * 255);
					blue = (byte)(TCs[2] * 255);
				}
				if (ApplySaturation)
				{
					// convert from double byte to percentage
					red   /= 255f;
					green /= 255f;
					blue  /= 255f;
					// Each channel is blended with the mean of the three. With factor 4, the
					// colour (1, 0.5, 0) with mean 0.5 becomes (2.5, 0.5, −1.5) before PutToRange
					// with bounds 0 and 1.
					float Itensity = (red + green + blue) / 3f;
					red = red * grabberSaturation + Itensity * neg_grabberSaturation;
					MathUtils.PutToRange(ref red, 0, 1);
					red = (byte)(red * 255f);
					green = green * grabberSaturation + Itensity * neg_grabberSaturation;
					MathUtils.PutToRange(ref green, 0, 1);
					green = (byte)((green) * 255);

					blue = blue * grabberSaturation + Itensity * neg_grabberSaturation;
					MathUtils.PutToRange(ref blue, 0, 1);
					blue = (byte)((blue) * 255);
				}
				if (ApplyBrightness)
				{
					red *= brightness;
					green *= brightness;
					blue *= brightness;
				}

				// apply rgb brightness after whole
				if (ApplyChannelIntensity)
				{
					// Runs last, so red 100 left by the brightness stage becomes 50 with rChi 0.5.
					red *= rChi;
					green *= gChi;
					blue *= bChi;
				}

				point.Color = new ColorRGBW((byte)red, (byte)green, (byte)blue);
			}
		}
	}
}
