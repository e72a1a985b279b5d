// Stands in for the handheld SDK (Sce.PlayStation.Core.Graphics). There is no GPU here: the context keeps
// the screen's size and the frame's pace, textures keep their size, buffers check what they are given,
// and drawing draws nothing.

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	public enum BlendFuncMode { Add }
	public enum BlendFuncFactor { One, SrcAlpha, OneMinusSrcAlpha }
	public enum EnableMode { Blend, DepthTest, CullFace }
	[Flags] public enum ClearMask { Color = 1, Depth = 2 }
	public enum DrawMode { Triangles, TriangleStrip }
	public enum PixelFormat { Rgba, Depth16 }
	[Flags] public enum PixelBufferOption { None = 0, Renderable = 1 }
	public enum TextureFilterMode { Nearest }
	public enum TextureWrapMode { Repeat }
	public enum VertexFormat { Float2 = 2, Float3 = 3 }

	public class GraphicsContext : IDisposable
	{
		// The handheld's screen.
		public FrameBuffer Screen { get; } = new FrameBuffer(960, 544);

		private Stopwatch clock = Stopwatch.StartNew();
		private long last_swap_ticks;

		public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst) { }
		public void SetBlendFuncAlpha(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst) { }
		public void SetFrameBuffer(FrameBuffer buffer) { }
		public void SetViewport(int x, int y, int w, int h) { }
		public void Enable(EnableMode mode) { }
		public void Disable(EnableMode mode) { }
		public void SetClearColor(float r, float g, float b, float a) { }
		public void Clear() { }
		public void Clear(ClearMask mask) { }
		public void SetShaderProgram(ShaderProgram program) { }
		public void SetVertexBuffer(int index, VertexBuffer buffer) { }
		public void SetTexture(int index, Texture2D texture) { }
		public void DrawArrays(DrawMode mode, int first, int count) { }

		// Returns once 1/60 s has passed since the swap before, as the screen's refresh does.
		public void SwapBuffers()
		{
			long frame_ticks = Stopwatch.Frequency / 60;
			long wait_ms = (last_swap_ticks + frame_ticks - clock.ElapsedTicks) * 1000 / Stopwatch.Frequency;
			if (wait_ms > 0) Thread.Sleep((int)wait_ms);
			while (clock.ElapsedTicks < last_swap_ticks + frame_ticks) Thread.SpinWait(100);
			last_swap_ticks = clock.ElapsedTicks;
		}

		public void Dispose() { }
	}

	public class FrameBuffer
	{
		public ImageRect Rectangle { get; }

		public FrameBuffer() { }
		internal FrameBuffer(int width, int height) { Rectangle = new ImageRect(width, height); }

		public void SetColorTarget(Texture2D texture, int level) { }
		public void SetDepthTarget(DepthBuffer buffer) { }
	}

	public class DepthBuffer
	{
		public DepthBuffer(int width, int height, PixelFormat format) { }
	}

	public class Texture2D : IDisposable
	{
		public int Width { get; }
		public int Height { get; }

		// Reads the size from the PNG's header; a missing file throws FileNotFoundException.
		public Texture2D(string path, bool mipmap)
		{
			byte[] header = new byte[24];
			using (FileStream fs = File.OpenRead(path))
			{
				if (fs.Read(header, 0, 24) != 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
					throw new ArgumentException("not a PNG file: " + path);
			}
			// Only the size is read, from the big-endian width and height at bytes 16 to 23 that
			// PNG's standard places there; unlike the SDK's texture, which loads the image, no
			// pixels are decoded.
			Width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
			Height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
		}

		public Texture2D(int width, int height, bool mipmap, PixelFormat format) : this(width, height, mipmap, format, PixelBufferOption.None) { }

		public Texture2D(int width, int height, bool mipmap, PixelFormat format, PixelBufferOption option)
		{
			Width = width;
			Height = height;
		}

		public void SetFilter(TextureFilterMode mode) { }
		public void SetWrap(TextureWrapMode mode) { }

		public void SetPixels(int level, byte[] pixels)
		{
			// Only the length is checked and the bytes are dropped, so the texture holds no pixels
			// to sample; for a 7 by 16 glyph this wants 7 * 16 * 4 = 448 bytes.
			if (pixels.Length != Width * Height * 4)
				throw new ArgumentException("SetPixels needs " + Width * Height * 4 + " bytes, got " + pixels.Length);
		}

		public void Dispose() { }
	}

	// Keeps the program's path and does not read it: there is no GPU to compile it for.
	public class ShaderProgram : IDisposable
	{
		private string path;

		public ShaderProgram(string path) { this.path = path; }

		public void SetUniformBinding(int index, string name) { }
		public void SetUniformValue(int index, float value) { }
		public void SetUniformValue(int index, float[] value) { }
		public void SetUniformValue(int index, ref Matrix4 value) { }
		public void SetUniformValue(int index, ref Vector3 value) { }
		public void Dispose() { }
	}

	public class VertexBuffer : IDisposable
	{
		private int vertex_count;
		private VertexFormat[] formats;

		public VertexBuffer(int vertex_count, params VertexFormat[] formats) : this(vertex_count, 0, formats) { }

		/// <summary>
		/// The index count is ignored here, and SetIndices keeps nothing.
		/// </summary>
		public VertexBuffer(int vertex_count, int index_count, params VertexFormat[] formats)
		{
			this.vertex_count = vertex_count;
			this.formats = formats;
		}

		// The array must hold one value per component of each vertex in the stream.
		public void SetVertices(int stream, float[] vertices)
		{
			// The count is vertex_count times the format's components: four Float3 vertices take
			// 12 floats. The values are checked but not stored.
			int expected = vertex_count * (int)formats[stream];
			if (vertices.Length != expected)
				throw new ArgumentException("stream " + stream + " needs " + expected + " floats, got " + vertices.Length);
		}

		public void SetIndices(ushort[] indices) { }
		public void Dispose() { }
	}
}
