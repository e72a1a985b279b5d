/*
 * Draws the road as a flat strip mesh of global.line_cnt quads with a road shader. The mesh and
 * the shader uniform slots are set up once in gfx. After that, each frame calls loop_in (binds the
 * shader and stores the eye camera), then the loop_set_* methods, which write uniforms, bind
 * textures and pick a vertex buffer, and finally loop_draw_road. loop_draw_road builds the model,
 * view and projection matrices plus the light-space matrix and issues the draw. Uniform values
 * persist on the shared static shader between calls, so values set once stay in effect until they
 * are overwritten.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_renderer_road
	{
		
		/// <summary>
		/// Matrices are rebuilt on every draw and passed by ref to the shader, which is why they
		/// are kept as fields.
		/// </summary>
		Matrix4 model_matrix = new Matrix4();
		Matrix4 modelviewprojection_matrix = new Matrix4();
		Matrix4 light_mvp_matrix = new Matrix4();
		Matrix4 modelview_matrix = new Matrix4();
		
		/// <summary>
		/// Both buffers have the same size and layout, and loop_set_model chooses which one is
		/// bound to slot 0.
		/// </summary>
		public VertexBuffer vertex1_buffer ;
		public VertexBuffer vertex2_buffer ;
		
		private float[] quad_vertex ;
		public float[] skinned_quad_vertex ;
		public float[] quad_vertex_normal ;
		public float[] quad_texture_coordinate ;
		
		private c_camera camera_eye;
		
		/// <summary>
		/// Static, so every instance shares a single program; calling gfx again on any instance
		/// replaces it for all of them.
		/// </summary>
		private static ShaderProgram shaderProgram;
		
		/// <summary>
		/// Cleared by loop_set_opacity when it gets a negative opacity, which makes loop_draw_road
		/// skip drawing.
		/// </summary>
		private bool is_need_render = true;
		
		public void gfx()
		{
			// Each strip is two triangles of three vertices, so 6 vertices per strip: 18 position
			// or normal floats and 12 texture coordinate floats.
			quad_vertex = new float[  18 * global.line_cnt ] ;
			skinned_quad_vertex = new float[  18 * global.line_cnt ] ;
			quad_vertex_normal = new float[  18 * global.line_cnt ] ;

			quad_texture_coordinate = new float[  12 * global.line_cnt ] ;
			
			for( int i = 0 ; i < global.line_cnt ; i ++ ) {
				
				quad_vertex[ i * 3 * 6   ] = +0.5f ;
				quad_vertex[ i * 3 * 6 +1] = 0.0f ;
				// Strip i spans z from -0.5 + 0.5*i/line_cnt to -0.5 + 0.5*(i+1)/line_cnt, and all
				// strips together cover z -0.5 to 0. With line_cnt = 4, strip 1 runs from -0.375
				// to -0.25.
				quad_vertex[ i * 3 * 6 +2] = -0.5f + 0.5f/global.line_cnt * ( i + 1 ) ;
				
				quad_vertex[ i * 3 * 6 +3] = +0.5f ;
				quad_vertex[ i * 3 * 6 +4] = 0.0f ;
				quad_vertex[ i * 3 * 6 +5] = -0.5f + 0.5f/global.line_cnt * ( i + 0 ) ;
				
				quad_vertex[ i * 3 * 6 +6] = -0.5f ;
				quad_vertex[ i * 3 * 6 +7] = 0.0f ;
				quad_vertex[ i * 3 * 6 +8] = -0.5f + 0.5f/global.line_cnt * ( i + 0 ) ;
				
				quad_vertex[ i * 3 * 6 +9]  = -0.5f ;
				quad_vertex[ i * 3 * 6 +10] = 0.0f ;
				quad_vertex[ i * 3 * 6 +11] = -0.5f + 0.5f/global.line_cnt * ( i + 0 ) ;
					
				quad_vertex[ i * 3 * 6 +12] = -0.5f ;
				quad_vertex[ i * 3 * 6 +13] = 0.0f ;
				quad_vertex[ i * 3 * 6 +14] = -0.5f + 0.5f/global.line_cnt * ( i + 1 ) ;
				
				quad_vertex[ i * 3 * 6 +15] = +0.5f ;
				quad_vertex[ i * 3 * 6 +16] = 0.0f ;
				quad_vertex[ i * 3 * 6 +17] = -0.5f + 0.5f/global.line_cnt * ( i + 1 ) ;
				
				// In the last strip, the three vertices on the far edge get a fixed z instead of
				// the computed 0.
				if( i == global.line_cnt - 1 ) {
					quad_vertex[ i * 3 * 6 +2] = -0.00078125f;
					quad_vertex[ i * 3 * 6 +14] = -0.00078125f;
					quad_vertex[ i * 3 * 6 +17] = -0.00078125f;
				}
				
				// The UVs map one full texture onto each strip: u follows x (1 at +0.5, 0 at -0.5)
				// and v follows z (1 at the far edge, 0 at the near edge).
				quad_texture_coordinate[ i * 2 * 6 +0] = 1.0f;
				quad_texture_coordinate[ i * 2 * 6 +1] = 1.0f;
				
				quad_texture_coordinate[ i * 2 * 6 +2] = 1.0f;
				quad_texture_coordinate[ i * 2 * 6 +3] = 0.0f;
				
				quad_texture_coordinate[ i * 2 * 6 +4] = 0.0f;
				quad_texture_coordinate[ i * 2 * 6 +5] = 0.0f;
				
				quad_texture_coordinate[ i * 2 * 6 +6] = 0.0f;
				quad_texture_coordinate[ i * 2 * 6 +7] = 0.0f;
				
				quad_texture_coordinate[ i * 2 * 6 +8] = 0.0f;
				quad_texture_coordinate[ i * 2 * 6 +9] = 1.0f;
				
				quad_texture_coordinate[ i * 2 * 6 +10] = 1.0f;
				quad_texture_coordinate[ i * 2 * 6 +11] = 1.0f;
		
				// Every vertex gets the normal (0, 1, 0), so the whole road is lit as a flat
				// surface facing up.
				for( int j = 0 ; j < 6 ; j ++ ) {
					quad_vertex_normal[ i * 3 * 6 + 3 * j   ] = 0.0f;
					quad_vertex_normal[ i * 3 * 6 + 3 * j +1] = 1.0f;
					quad_vertex_normal[ i * 3 * 6 + 3 * j +2] = 0.0f;
				}
				
			}
			
			// The skinned copy starts out identical to the base positions.
			for( int i = 0 ; i < skinned_quad_vertex.Length ; i ++ ) { skinned_quad_vertex[ i ] = quad_vertex[ i ] ; }
			
			// The vertex layout is three floats, two floats, three floats, matching the position,
			// texture coordinate and normal arrays built above.
			vertex1_buffer = new VertexBuffer( 6 * global.line_cnt, new[] {
				VertexFormat.Float3,
				VertexFormat.Float2,
				VertexFormat.Float3
				}
			);
			
			vertex2_buffer = new VertexBuffer( 6 * global.line_cnt, new[] {
				VertexFormat.Float3,
				VertexFormat.Float2,
				VertexFormat.Float3
				}
			);
			
			shaderProgram = new ShaderProgram("/Application/shaders/road.cgx");
			// These binding indices are the slots used by every later SetUniformValue call, so an
			// index changed here must also change at its use below.
			shaderProgram.SetUniformBinding (0, "min_diff");
			shaderProgram.SetUniformBinding (1, "max_diff");
			shaderProgram.SetUniformBinding (2, "spec_max");
			shaderProgram.SetUniformBinding (3, "opacity");
			shaderProgram.SetUniformBinding (4, "from_y");
			shaderProgram.SetUniformBinding (5, "fog_mul");
			shaderProgram.SetUniformBinding (6, "fog_r");
			shaderProgram.SetUniformBinding (7, "fog_g");
			shaderProgram.SetUniformBinding (8, "fog_b");
			shaderProgram.SetUniformBinding (9, "light_mvp_matrix_1");
			shaderProgram.SetUniformBinding (10, "in_light_1");
			shaderProgram.SetUniformBinding (11, "view_matrix");
			shaderProgram.SetUniformBinding (12, "modelview_matrix");
			shaderProgram.SetUniformBinding (13, "modelviewprojection_matrix");
		}

		public void loop_in( GraphicsContext _graphics, c_camera _camera_eye )
		{
			// Must run before loop_draw_road, which reads the camera stored here.
			_graphics.SetShaderProgram( shaderProgram );
			camera_eye = _camera_eye ;
		}
		
		public void loop_set_textures( GraphicsContext _graphics, c_texture _texture_1, c_texture _texture_2, Texture2D _texture_shadow )
		{
			// Texture units 0 and 1 take the two road textures and unit 2 takes the shadow map.
			_graphics.SetTexture (0, _texture_1.texture );
			_graphics.SetTexture (1, _texture_2.texture );
			_graphics.SetTexture (2, _texture_shadow );		
		}
		
		public void loop_set_render( float _min, float _max, float _spec )
		{
			shaderProgram.SetUniformValue (0, _min );
			shaderProgram.SetUniformValue (1, _max );
			shaderProgram.SetUniformValue (2, _spec );
		}
		
		public void loop_set_opacity( float _opacity )
		{
			// The value is clamped to 0..1. A value above 1 becomes 1 and drawing stays on. A
			// negative value (say -0.2) becomes 0 and turns drawing off until a later call passes
			// 0 or more.
			if( _opacity > 1.0f ) { _opacity = 1.0f; }
			if( _opacity < 0.0f ) { _opacity = 0.0f; is_need_render = false; } else {
				is_need_render = true;
			}

			shaderProgram.SetUniformValue (3, _opacity);
		}
		
		public void loop_set_from( float _from_y )
		{
			shaderProgram.SetUniformValue (4, _from_y);
		}
		
		public void loop_set_fog( float _fog_mul, float _fog_r, float _fog_g, float _fog_b ) {
			shaderProgram.SetUniformValue (5, _fog_mul );
			shaderProgram.SetUniformValue (6, _fog_r );
			shaderProgram.SetUniformValue (7, _fog_g );
			shaderProgram.SetUniformValue (8, _fog_b );
		}
		
		public void loop_set_model( GraphicsContext _graphics, int _idx )
		{
			// Any index other than 1 or 2 leaves the earlier buffer binding in place.
			if( _idx == 1 ) {
				_graphics.SetVertexBuffer( 0, vertex1_buffer );
			} else if( _idx == 2 ) {
				_graphics.SetVertexBuffer( 0, vertex2_buffer );
			} 
		}

		public void loop_draw_road( GraphicsContext _graphics, float _x, float _y, float _z, float _width, float _height, float _camera_x, float _camera_rot_x, float _camera_rot_y, float _camera_rot_z, c_lights _lights )
		{
			// Returns before any uniform is written, so a skipped draw leaves the previous matrix
			// uniforms unchanged.
			if( !is_need_render ) { return; }
			
			// The scale applies first, stretching the unit mesh to _width across and _height deep;
			// the translation then places it, leaving y untouched.
			model_matrix = Matrix4.Translation( _x, _y, _z )*Matrix4.Scale( _width, 1.0f, _height );
			// The product order is projection, then view, then model, so the model transform
			// applies to vertices first.
			modelviewprojection_matrix = camera_eye.projection_matrix * camera_eye.view_matrix * model_matrix;
			modelview_matrix = camera_eye.view_matrix * model_matrix;
			// Light 0's camera matrices build the light-space transform, so lights must hold at
			// least one camera with set_view already called.
			light_mvp_matrix = _lights.lights[ 0 ].projection_matrix * _lights.lights[ 0 ].view_matrix * model_matrix;
			
			shaderProgram.SetUniformValue (9, ref light_mvp_matrix );
			shaderProgram.SetUniformValue (10, ref _lights.lights[ 0 ].eye );
			shaderProgram.SetUniformValue (11, ref camera_eye.view_matrix );
			shaderProgram.SetUniformValue (12, ref modelview_matrix );
			shaderProgram.SetUniformValue (13, ref modelviewprojection_matrix );
			
			// Draws every strip at once: 6 vertices for each of global.line_cnt strips.
			_graphics.DrawArrays (DrawMode.Triangles, 0, 6 * global.line_cnt );
		}
		
		public void loop_out()
		{
		}
	}
}
