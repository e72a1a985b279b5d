/*
 * Draws a text string into an RGBA image, copies it into a texture, and renders that texture as a
 * sprite whose opacity, and optionally vertical offset, follows a fade. The texture is cached:
 * generate rebuilds it only when the string differs from the last one baked, or when a rebuild is
 * forced. size_change and release clear that cached string, so the next draw bakes the texture
 * again. Colour changes made through the status setters appear only after the texture is rebuilt.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;

namespace sollavel
{
	public class c_txt
	{
		//----------------

		private c_texture txt_texture;

		/// <summary>
		/// old_str is the string last baked into txt_texture, and comparing against it is the only
		/// cache check. Changing only the alignment or colour does not trigger a rebuild.
		/// </summary>
		private string old_str = "";
		private ALIGN old_align;
		//----------------

		private string str = "";
		private ALIGN align;

		private int color_r;
		private int color_g;
		private int color_b;

		private int left;
		private int top;
		private int width;

		public int scale = 1;
		public int lines = 1;

		c_fade fade;
		private bool is_fade_trans_y;
		//----------------

		public TXT_TYPE type;

		//----------------------------------

		public c_txt ()
		{
			txt_texture = new c_texture ();
			set_status_normal ();
			old_str = "";
			fade = new c_fade ();
		}

		public void set_status_normal ()
		{
			color_r = (int)(c_colors.ui_txt_color [0] * 255);
			color_g = (int)(c_colors.ui_txt_color [1] * 255);
			color_b = (int)(c_colors.ui_txt_color [2] * 255);
		}

		public void set_status_on ()
		{
			color_r = (int)(c_colors.ui_help_color [0] * 255);
			color_g = (int)(c_colors.ui_help_color [1] * 255);
			color_b = (int)(c_colors.ui_help_color [2] * 255);
		}

		public void set_status_grayed ()
		{
			color_r = (int)(c_colors.ui_grayed_color [0] * 255);
			color_g = (int)(c_colors.ui_grayed_color [1] * 255);
			color_b = (int)(c_colors.ui_grayed_color [2] * 255);
		}

		public void size_change (int _left, int _top, int _width)
		{
			left = _left;
			top = _top;
			width = _width;
			old_str = "";
		}

		//----------------------------------

		public int update (long _time_difference)
		{
			fade.update (_time_difference);// フェード更新
			return 0;
		}

		//----------------------------------

		public void set (string _str, ALIGN _align)
		{
			str = _str;
			align = _align;
		}

		public void set_fade_in (bool _is_fade_trans_y)
		{
			fade.set_fade (FADE.IN, global.fade_duration, global.fade_wait);
			is_fade_trans_y = _is_fade_trans_y;
		}

		public void set_fade_out ()
		{
			fade.set_fade (FADE.OUT, global.fade_duration, global.fade_wait);
		}

		//----------------------------------

		public void generate (bool _overwrite)
		{
			// Pass true after changing colour or scale so the texture is redrawn even though the
			// text is unchanged.
			if (!_overwrite && (old_str.Equals (str) == true)) {
				return;
			}

			// An empty string leaves the previous texture and cache untouched.
			if (str == "") {
				return;
			}

			old_str = str;
			old_align = align;

			if (txt_texture != null) {
				txt_texture.release ();
			}

			// Integer margin so that glyph edges are not clipped. With txt_size 32, this is
			// 32*3=96, then /16=6, then /2=3 pixels, and scale 2 triples it to 9.
			int dx = global.txt_size * 3 / 16 / 2;// 文字を描画するにあたって左右上下を切り取らない事にしたので
			if (scale == 2) {
				dx *= 3;
			}

			// ---

			Image txt_image = new Image (
				ImageMode.Rgba,
				new ImageSize (width, get_height ()),
				new ImageColor (0, 0, 0, 0));

			// For a scale other than 1 or 2, the image stays fully transparent.
			if (scale == 1) {
				txt_image.DrawText (
					str,
					new ImageColor (color_r, color_g, color_b, 255),
					global.font_1,
					new ImagePosition (dx, dx));
			} else if (scale == 2) {
				txt_image.DrawText (
					str,
					new ImageColor (color_r, color_g, color_b, 255),
					global.font_2,
					new ImagePosition (dx, dx));
			}

			txt_texture.texture = new Texture2D (width, get_height (), false, PixelFormat.Rgba);
			txt_texture.texture.SetPixels (0, txt_image.ToBuffer ());
			// Counts 4 bytes per RGBA pixel, for example 128x32 adds 16384.
			global.texture_memory += txt_texture.texture.Width * txt_texture.texture.Height * 4;
			txt_image.Dispose ();
			// ---
		}

		//----------------------------------
		// render

		public void draw (GraphicsContext _graphic, int _trans_x, int _trans_y)
		{
			if (str != "") {
				generate (false);

				int dy = 0;
				if (is_fade_trans_y) {
					// Slides the text down into place as the fade progresses. With height 32 and
					// opacity 0.5, dy is 16-32 = -16, and at opacity 1 dy is 0.
					dy = (int)(fade.opacity * get_height () - get_height ());
				}
				global.renderer_sprite.render (_graphic, txt_texture.texture, left + _trans_x, top + dy + _trans_y, width, get_height (), fade.opacity);
			}
		}

		//----------------------------------
		//----------------------------------

		public void release ()
		{
			if (txt_texture != null) {
				txt_texture.release ();
				// Clearing old_str forces the next draw to rebuild the released texture.
				old_str = "";
			}
		}

		public int get_height ()
		{
			return (str == "") ? 0 : (global.txt_size * scale * lines);
		}
	}
}
