using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValneVio.WPF
{
	/// <summary>
	/// BitmapSourceという画像ソースを任意に作るクラスです
	/// </summary>
	public class BitmapSourceGenerator
	{
		readonly PixelFormat format = PixelFormats.Bgra32;
		int width;
		int height;
		int stride;
		byte[] rawImage;

		/// <summary>
		/// ピクセルフォーマットを取得します
		/// </summary>
		public PixelFormat Format => format;

		/// <summary>
		/// 生データ配列を取得します（Initしないとnullです）
		/// </summary>
		public byte[] RawImage => rawImage;

		/// <summary>
		/// 1行の長さを取得します
		/// </summary>
		public int RawStride => stride;

		/// <summary>
		/// 横幅を取得します
		/// </summary>
		public int Width => width;

		/// <summary>
		/// 縦幅を取得します
		/// </summary>
		public int Height => height;

		public BitmapSourceGenerator()
		{

		}

		/// <summary>
		/// 初期化します。
		/// 生データ配列をサイズにあわせて確保したり、確保済みだった場合は中身を全てクリアしたりします
		/// </summary>
		/// <param name="width">横幅</param>
		/// <param name="height">縦幅</param>
		public void Init(int width, int height)
		{
			// Same size as the existing buffer: reuse the array and zero it instead of allocating
			// a new one.
			if (rawImage != null && Width == width && Height == height)
			{
				Clear();
				return;
			}

			this.width = width;
			this.height = height;
			// Bgra32 is 32 bits per pixel, so a row is width*4 bytes; the +7 rounds partial bytes
			// up. Example: width 10 gives (320+7)/8 = 40.
			stride = (width * Format.BitsPerPixel + 7) / 8;
			rawImage = new byte[stride * height];
		}

		/// <summary>
		/// BitmapSourceを生成して返します
		/// </summary>
		/// <returns></returns>
		public BitmapSource RenderBitmapSource()
		{
			// Before Init there is no buffer, so callers get null rather than an image.
			if (rawImage == null) return null;
			// 96 DPI makes one pixel equal one device-independent unit; no palette is needed for
			// Bgra32.
			return BitmapSource.Create(width, height, 96, 96, Format, null, rawImage, stride);
		}

		/// <summary>
		/// 生データ配列を0で埋めた状態にします
		/// </summary>
		public void Clear()
		{
			if (RawImage == null) return;
			for (int i = 0; i < RawImage.Length; i++)
			{
				RawImage[i] = 0;
			}
		}
	}
}
