/*** Usings ***/

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

/*** c_renderer_txt ***/

namespace sollavel
{
	/// <summary>
	/// Draws one glyph texture as a quad in screen pixels, tinted with a colour; gfx() must run before
	/// render.
	/// </summary>
	public class c_renderer_txt
	{
		/*** Private ***/

		private const int indexSize = 4;

		// gfx

		private static ShaderProgram shaderProgram;
		private VertexBuffer vertexBuffer;

		/*** Public ***/

		// view / projection and screen offset

		public Matrix4 viewprojection_matrix;

		public float screen_left;
		public float screen_top;

		/*** Private ***/

		private float[] vertices = new float[indexSize * 3];
		private float[] texcoords = new float[] { 0.0f, 0.0f, 0.0f, 1.0f, 1.0f, 0.0f, 1.0f, 1.0f };
		private float[] color = new float[4];

		private ushort[] indices = new ushort[] { 0, 1, 2, 3 };

		/*** Public ***/

		public void gfx()
		{
			if(shaderProgram == null)
			{
				shaderProgram = new ShaderProgram("/Application/shaders/txt.cgx");

				shaderProgram.SetUniformBinding(0, "u_WorldMatrix");
				shaderProgram.SetUniformBinding(1, "u_color");
			}

			vertexBuffer = new VertexBuffer(4, indexSize, new VertexFormat[]
			{
				VertexFormat.Float3,
				VertexFormat.Float2,
			});
		}

		public void render(GraphicsContext _graphics, Texture2D _texture, int _left, int _top, int _width, int _height, float _r, float _g, float _b, float _a)
		{
			if(_a < 0.01f)
			{
				// invisible

				return;
			}

			// corners in the same order as the texcoords, z stays 0

			vertices[0] = _left;
			vertices[1] = _top;
			vertices[3] = _left;
			vertices[4] = _top + _height;
			vertices[6] = _left + _width;
			vertices[7] = _top;
			vertices[9] = _left + _width;
			vertices[10] = _top + _height;

			_graphics.SetShaderProgram(shaderProgram);

			vertexBuffer.SetVertices(0, vertices);
			vertexBuffer.SetVertices(1, texcoords);
			vertexBuffer.SetIndices(indices);

			_graphics.SetVertexBuffer(0, vertexBuffer);
			_graphics.SetTexture(0, _texture);

			// pixels from the screen's top left

			Matrix4 worldMatrix = viewprojection_matrix * Matrix4.Translation(screen_left, screen_top, 0.0f);
			shaderProgram.SetUniformValue(0, ref worldMatrix);

			color[0] = _r;
			color[1] = _g;
			color[2] = _b;
			color[3] = _a;
			shaderProgram.SetUniformValue(1, color);

			_graphics.DrawArrays(DrawMode.TriangleStrip, 0, indexSize);
		}
	}
}
