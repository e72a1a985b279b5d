/*** Usings ***/

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

/*** c_renderer_color ***/

namespace sollavel
{
	/// <summary>
	/// Fills solid-colour rectangles given in screen pixels. gfx must run before render so the
	/// shader and vertex buffer exist.
	/// </summary>
	public class c_renderer_color
	{
		/*** Private ***/

		private const int indexSize = 4;

		// gfx

		private static ShaderProgram shaderProgram;
		/// <summary>
		/// Each instance has its own vertex buffer, while the shader is static and shared by all
		/// instances.
		/// </summary>
		private VertexBuffer vertexBuffer;

		// vertices

		private float[] vertices = new float[indexSize * 3];

		// indices

		private ushort[] indices = new ushort[]
		{
			0, 1, 2, 3
		};

		/*** Public ***/

		public c_renderer_color()
		{
			// set z = 0

			vertices[2] = 0.0f;
			vertices[5] = 0.0f;
			vertices[8] = 0.0f;
			vertices[11] = 0.0f;
		}

		/// <summary>
		/// The shader is built only once across instances, but every call makes a new vertex
		/// buffer: 4 vertices and 4 indices, position only.
		/// </summary>
		public void gfx()
		{
			if(shaderProgram == null)
			{
				shaderProgram = new ShaderProgram("/Application/shaders/color.cgx");

				shaderProgram.SetUniformBinding(0, "u_WorldMatrix");
			}

			vertexBuffer = new VertexBuffer(4, indexSize, new VertexFormat[]
			{
				VertexFormat.Float3,
			});
		}

		public void render(GraphicsContext _graphics, int _left, int _top, int _width, int _height, float[] _color, float _opacity)
		{
			if(_opacity < 0.01f)
			{
				// invisible

				return;
			}

			// The corners go top-left, bottom-left, top-right, bottom-right, so the triangle strip
			// 0,1,2,3 covers the rectangle.
			vertices[0] = _left;
			vertices[1] = _top;

			vertices[3] = _left;
			vertices[4] = _top + _height;

			vertices[6] = _left + _width;
			vertices[7] = _top;

			vertices[9] = _left + _width;
			vertices[10] = _top + _height;

			// draw

			_graphics.SetShaderProgram(shaderProgram);

			vertexBuffer.SetVertices(0, vertices);
			vertexBuffer.SetIndices(indices);

			_graphics.SetVertexBuffer(0, vertexBuffer);

			// Maps pixels to clip space, with y flipped. For example, on a 960-wide screen x = 0
			// goes to -1, x = 480 to 0 and x = 960 to 1, while y = 0 goes to +1.
			Matrix4 worldMatrix =
				new Matrix4(
					2.0f / @global.screen_width,	0.0f,	0.0f,	0.0f,
					0.0f,	-2.0f / @global.screen_height,	0.0f,	0.0f,
					0.0f,	0.0f,	1.0f,	0.0f,
					-1.0f,	1.0f,	0.0f,	1.0f)
			;

			shaderProgram.SetUniformValue(0, ref worldMatrix);

			// Colour and opacity are set by uniform index 1 and 2. gfx binds only index 0 by name.
			shaderProgram.SetUniformValue(1, _color);
			shaderProgram.SetUniformValue(2, _opacity);

			_graphics.DrawArrays(DrawMode.TriangleStrip, 0, indexSize);
		}
	}
}
