using System;

namespace WpfApp1
{
	/// <summary>
	/// A decoded image: 3 bytes a pixel in B, G, R order, top row first. getRGBs gives the rows
	/// padded to the 4-byte stride of a 24-bit Bitmap, so that they can be copied as one block.
	/// </summary>
	public class Texture
	{
		private readonly byte[] pixels;

		private readonly int width;

		private readonly int height;

		/// <summary>
		/// Every caller passes flag false; it changes nothing here.
		/// </summary>
		public Texture(byte[] pixels, int width, int height, bool flag)
		{
			this.pixels = pixels;
			this.width = width;
			this.height = height;
		}

		public byte[] getRGBs()
		{
			int rowBytes = this.width * 3;
			int stride = Util.widthBytes(24 * this.width);
			byte[] rgbs = new byte[stride * this.height];
			for (int y = 0; y < this.height; y++)
			{
				Array.Copy(this.pixels, y * rowBytes, rgbs, y * stride, rowBytes);
			}
			return rgbs;
		}
	}
}
