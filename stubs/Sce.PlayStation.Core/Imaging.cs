// Stands in for the handheld SDK (Sce.PlayStation.Core.Imaging): an image is its RGBA buffer; there is no
// font rasteriser here, so text is measured but not drawn into it.

using System;

namespace Sce.PlayStation.Core.Imaging
{
	public enum ImageMode { Rgba }
	public enum FontAlias { System }
	public enum FontStyle { Regular }

	public struct ImageSize
	{
		public int Width, Height;
		public ImageSize(int width, int height) { Width = width; Height = height; }
	}

	public struct ImageColor
	{
		public int R, G, B, A;
		public ImageColor(int r, int g, int b, int a) { R = r; G = g; B = b; A = a; }
	}

	public struct ImagePosition
	{
		public int X, Y;
		public ImagePosition(int x, int y) { X = x; Y = y; }
	}

	public struct ImageRect
	{
		public int Width, Height;
		public ImageRect(int width, int height) { Width = width; Height = height; }
	}

	public class Font : IDisposable
	{
		public int Size { get; }

		public Font(FontAlias alias, int size, FontStyle style) { Size = size; }

		// Each character is taken as half the font's size wide.
		public int GetTextWidth(string text) { return text.Length * Size / 2; }

		public void Dispose() { }
	}

	public class Image : IDisposable
	{
		private byte[] buffer;

		// The buffer starts filled with the colour.
		public Image(ImageMode mode, ImageSize size, ImageColor color)
		{
			buffer = new byte[size.Width * size.Height * 4];
			for (int i = 0; i < buffer.Length; i += 4)
			{
				buffer[i] = (byte)color.R;
				buffer[i + 1] = (byte)color.G;
				buffer[i + 2] = (byte)color.B;
				buffer[i + 3] = (byte)color.A;
			}
		}

		public void DrawText(string text, ImageColor color, Font font, ImagePosition position) { }

		public byte[] ToBuffer() { return buffer; }

		public void Dispose() { buffer = null; }
	}
}
