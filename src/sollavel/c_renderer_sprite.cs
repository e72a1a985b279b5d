/*** Usings ***/

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

/*** c_renderer_sprite ***/

namespace sollavel
{
	/// <summary>
	/// Draws textured quads. The public matrix and the screen offset stay in place between calls
	/// and are applied to every later render. The short overloads fill in defaults and pass
	/// everything to the full render.
	/// </summary>
	public class c_renderer_sprite
	{
		/*** Private ***/

		private const int indexSize = 4;

		// gfx

		private static ShaderProgram shaderProgram;
		/// <summary>
		/// Each instance has its own vertex buffer, while the static shader is shared by all
		/// instances.
		/// </summary>
		private VertexBuffer vertexBuffer;

		/*** Public ***/

		// view / projection and screen offset

		public Matrix4 viewprojection_matrix;

		/// <summary>
		/// This pixel offset goes into the world matrix as a translation. It does not change the
		/// vertex positions.
		/// </summary>
		public float screen_left;
		public float screen_top;

		/*** Private ***/

		// vertices and texcoords

		private float[] vertices = new float[indexSize * 3];
		/// <summary>
		/// The texture coordinates follow the same corner order as the vertices: v = 0 on the top
		/// edge and u = 1 on the right.
		/// </summary>
		private float[] texcoords = new float[] {
				0.0f, 0.0f,
				0.0f, 1.0f,
				1.0f, 0.0f,
				1.0f, 1.0f
			};

		// indices

		private ushort[] indices = new ushort[]
		{
			0, 1, 2, 3
		};

		/*** Public ***/

		public c_renderer_sprite()
		{
			// set z = 0

			vertices[2] = 0.0f;
			vertices[5] = 0.0f;
			vertices[8] = 0.0f;
			vertices[11] = 0.0f;
		}

		/// <summary>
		/// The shader is created once and its six uniforms are bound by name. The vertex buffer is
		/// rebuilt on every call, with two streams: position (Float3) in stream 0 and texture
		/// coordinate (Float2) in stream 1.
		/// </summary>
		public void gfx()
		{
			if(shaderProgram == null)
			{
				shaderProgram = new ShaderProgram("/Application/shaders/sprite.cgx");

				shaderProgram.SetUniformBinding(0, "u_WorldMatrix");

				shaderProgram.SetUniformBinding(1, "u_opacity");

				// These four uniforms receive render's _ratio_u, _ratio_v, _trans_u and _trans_v
				// unchanged.
				shaderProgram.SetUniformBinding(2, "ratio_u");
				shaderProgram.SetUniformBinding(3, "ratio_v");
				shaderProgram.SetUniformBinding(4, "trans_u");
				shaderProgram.SetUniformBinding(5, "trans_v");
				
			}

			vertexBuffer = new VertexBuffer(4, indexSize, new VertexFormat[]
			{
				VertexFormat.Float3,
				VertexFormat.Float2,
			});
		}

		public void render(
			GraphicsContext _graphics,
			Texture2D _texture,
			int _left,
			int _top,
			int _width,
			int _height,
			float _opacity,

			// for tiles

			float _ratio_u,
			float _ratio_v,
			float _trans_u,
			float _trans_v,

			// scale

			float _scale_h
		)
		{
			// Nearly transparent quads are skipped before any GPU state is touched.
			if(_opacity < 0.01f)
			{
				// invisible

				return;
			}

			// no fix here for y up (compared to ui) because we will use a world matrix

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
			// The constant texture coordinates are uploaded again on every draw, because the
			// vertex buffer is shared by each quad.
			vertexBuffer.SetVertices(1, texcoords);
			vertexBuffer.SetIndices(indices);

			_graphics.SetVertexBuffer(0, vertexBuffer);

			// The texture goes to unit 0, which matches the single texture the shader takes.
			_graphics.SetTexture(0, _texture);

			// world matrix (screen offset, then scale)

			Matrix4 scale = Matrix4.Scale(1.0f, _scale_h, 1.0f);
			// The screen offset is applied before the scale, so _scale_h stretches the quad around
			// the screen's centre: -1 flips the off-screen image in place.
			Matrix4 translattion = Matrix4.Translation(screen_left, screen_top, 0.0f);

			// When _scale_h is 1 the scale is the identity, so the result is just
			// viewprojection_matrix times the offset translation.
			Matrix4 worldMatrix = viewprojection_matrix * (scale * translattion);

			shaderProgram.SetUniformValue(0, ref worldMatrix);

			shaderProgram.SetUniformValue(1, _opacity);

			shaderProgram.SetUniformValue(2, _ratio_u);
			shaderProgram.SetUniformValue(3, _ratio_v);
			shaderProgram.SetUniformValue(4, _trans_u);
			shaderProgram.SetUniformValue(5, _trans_v);

			_graphics.DrawArrays(DrawMode.TriangleStrip, 0, indexSize);
		}

		public void render(
			GraphicsContext _graphics,
			Texture2D _texture,
			int _left,
			int _top,
			int _width,
			int _height,
			float _opacity
		)
		{
			// Defaults: ratio 1 and 1, offset 0 and 0, scale 1. This draws the whole texture once
			// with no flip.
			render(_graphics, _texture, _left, _top, _width, _height, _opacity, 1.0f, 1.0f, 0.0f, 0.0f, 1.0f);
		}

		// for simple scale

		public void render(
			GraphicsContext _graphics,
			Texture2D _texture,
			int _left,
			int _top,
			int _width,
			int _height,
			float _opacity,

			// scale

			float _scale_h
		)
		{
			// Same defaults for the tile values, but it keeps the caller's vertical scale, for
			// example -1 to mirror the quad.
			render(_graphics, _texture, _left, _top, _width, _height, _opacity, 1.0f, 1.0f, 0.0f, 0.0f, _scale_h);
		}

		// tiles

		public void render(
			GraphicsContext _graphics,
			Texture2D _texture,
			int _left,
			int _top,
			int _width,
			int _height,
			float _opacity,

			// for tiles

			float _ratio_u,
			float _ratio_v,
			float _trans_u,
			float _trans_v
		)
		{
			// Keeps the tile values with scale 1, so the quad is never flipped.
			render(_graphics, _texture, _left, _top, _width, _height, _opacity, _ratio_u, _ratio_v, _trans_u, _trans_v, 1.0f);
		}
	}
}
