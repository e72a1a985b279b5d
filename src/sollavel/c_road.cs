using System;
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
	/// <summary>
	/// Draws the road model: one strip of line_cnt screen lines bent by the model's bends and hills, with
	/// the theme under the player (current_type_2) fading in over the one before (current_type_1), and
	/// the two themes' backgrounds behind it. Theme 0 is none.
	/// </summary>
	public class c_road
	{
		public int current_type_1;
		public int current_type_2;

		// fading of current_type_2 over current_type_1

		public c_fade opacity;

		// textures by theme number

		private c_texture[] road_textures;
		private c_texture[] bg_textures;

		// texture scroll, in lines

		private float from_y;

		// The six corners of a line's quad in c_renderer_road's vertex order: their side, and 1 where the
		// corner is on the edge nearer the player.

		private static float[] corner_xs = { 0.5f, 0.5f, -0.5f, -0.5f, -0.5f, 0.5f };
		private static int[] corner_nears = { 1, 0, 0, 0, 1, 1 };

		public void create()
		{
			opacity = new c_fade();

			road_textures = new c_texture[global.theme_cnt + 1];
			bg_textures = new c_texture[global.theme_cnt + 1];
			for(int i = 0; i <= global.theme_cnt; i++)
			{
				road_textures[i] = new c_texture();
				bg_textures[i] = new c_texture();
			}

			current_type_1 = current_type_2 = 0;
		}

		/// <summary>
		/// Loads the road and background textures, res/road_&lt;theme&gt;.png and res/bg_&lt;theme&gt;.png, of each
		/// theme the model uses.
		/// </summary>
		public void on_size_change(c_road_model _road_model)
		{
			foreach(c_road_theme theme in _road_model.ts)
			{
				if(theme.theme > 0 && road_textures[theme.theme].texture == null)
				{
					road_textures[theme.theme].load_noscale_noclamp("road_" + theme.theme, false);
					bg_textures[theme.theme].load_noscale_noclamp("bg_" + theme.theme, false);
				}
			}
		}

		public void update(long _time_difference, float _zpos, float _from_y_diff, c_road_model _road_model)
		{
			// a new theme under the player fades in over the last one

			c_road_theme theme = _road_model.get_theme(_zpos);
			int type = (theme == null) ? 0 : theme.theme;
			if(type != current_type_2)
			{
				current_type_1 = current_type_2;
				current_type_2 = type;
				opacity.set_fade(FADE.IN, 1.0f, 0.0f);
			}
			opacity.update(_time_difference);

			// scroll

			from_y += _from_y_diff;
			from_y -= (float)Math.Floor(from_y);
		}

		public void draw(GraphicsContext _graphics, float _camera_x, float _camera_rot_x, float _camera_rot_y, float _camera_rot_z, c_camera _camera_eye, c_lights _lights, int _idx, c_road_model _road_model, c_road_theme _theme, Texture2D _shadow)
		{
			c_renderer_road renderer = global.renderer_road;
			float[] vertices = renderer.skinned_quad_vertex;

			// Row i of the strip runs from screen line line_cnt - i (far) to line_cnt - i - 1 (near); its
			// corners take that line's bend (x) and hill (y). The far edge of row 0 keeps the last line.

			for(int i = 0; i < global.line_cnt; i++)
			{
				for(int j = 0; j < 6; j++)
				{
					int line = global.line_cnt - i - corner_nears[j];
					if(line > global.line_cnt - 1) { line = global.line_cnt - 1; }

					vertices[(i * 6 + j) * 3] = corner_xs[j] + _road_model.onscreen_xs[line];
					vertices[(i * 6 + j) * 3 + 1] = _road_model.onscreen_ys[line];
				}
			}

			renderer.vertex1_buffer.SetVertices(0, vertices);
			renderer.vertex1_buffer.SetVertices(1, renderer.quad_texture_coordinate);
			renderer.vertex1_buffer.SetVertices(2, renderer.quad_vertex_normal);

			// The strip's z runs -0.5..0, so it is scaled to twice the visible depth; x is scaled to the
			// road's width, in which the model's bends are measured.

			renderer.loop_in(_graphics, _camera_eye);
			renderer.loop_set_textures(_graphics, road_textures[current_type_1], road_textures[current_type_2], _shadow);
			renderer.loop_set_opacity(opacity.opacity);
			renderer.loop_set_from(from_y);
			renderer.loop_set_fog(_theme.fog_mul, _theme.fog_r, _theme.fog_g, _theme.fog_b);
			renderer.loop_set_render(_theme.min_diff, _theme.max_diff, _theme.spec_max);
			renderer.loop_set_model(_graphics, 1);
			renderer.loop_draw_road(_graphics, 0.0f, 0.0f, 0.0f, global.road_width, global.line_cnt * global.line_depth * 2.0f, _camera_x, _camera_rot_x, _camera_rot_y, _camera_rot_z, _lights);
			renderer.loop_out();
		}

		/// <summary>
		/// The backgrounds fill the internal screen, the new one over the old, their textures moved by
		/// trans_x and trans_y.
		/// </summary>
		public void draw_bg(GraphicsContext _graphics, float _camera_x, float _camera_rot_x, float _camera_rot_y, float _camera_rot_z, c_camera _camera_eye, float _trans_x, float _trans_y)
		{
			draw_bg_texture(_graphics, bg_textures[current_type_1], 1.0f, _trans_x, _trans_y);
			draw_bg_texture(_graphics, bg_textures[current_type_2], opacity.opacity, _trans_x, _trans_y);
		}

		private void draw_bg_texture(GraphicsContext _graphics, c_texture _texture, float _opacity, float _trans_x, float _trans_y)
		{
			if(_texture.texture == null)
			{
				return;
			}

			global.renderer_sprite.render(_graphics, _texture.texture, 0, 0, global.internal_width, global.internal_height, _opacity, 1.0f, 1.0f, _trans_x, _trans_y);
		}

		public void release(c_road_model _road_model)
		{
			for(int i = 0; i <= global.theme_cnt; i++)
			{
				road_textures[i].release();
				bg_textures[i].release();
			}
		}
	}
}
