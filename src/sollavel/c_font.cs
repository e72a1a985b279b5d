using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace sollavel
{
	/// <summary>
	/// Draws one-line texts in colour from glyphs made once by gfx(), in white, from font_1 (scale 1) and
	/// font_2 (scale 2); gfx() must run after the fonts are made. Characters outside 32..126 are skipped.
	/// </summary>
	public class c_font
	{
		private const int first_char = 32;
		private const int char_cnt = 95;

		// [font][char - first_char]

		private static c_texture[][] glyphs = new c_texture[2][];

		public static void gfx()
		{
			glyphs[0] = make_glyphs(global.font_1, 1);
			glyphs[1] = make_glyphs(global.font_2, 2);
		}

		private static c_texture[] make_glyphs(Font _font, int _scale)
		{
			c_texture[] font_glyphs = new c_texture[char_cnt];
			int height = global.txt_size * _scale;

			for(int i = 0; i < char_cnt; i++)
			{
				string str = System.Convert.ToString((char)(first_char + i));
				int width = _font.GetTextWidth(str);
				if(width < 1) { width = 1; }

				Image image = new Image(ImageMode.Rgba, new ImageSize(width, height), new ImageColor(0, 0, 0, 0));
				// centred in the row, as the font is smaller than the row
				image.DrawText(str, new ImageColor(255, 255, 255, 255), _font, new ImagePosition(0, (height - _font.Size) / 2));

				font_glyphs[i] = new c_texture();
				font_glyphs[i].texture = new Texture2D(width, height, false, PixelFormat.Rgba);
				font_glyphs[i].texture.SetPixels(0, image.ToBuffer());
				global.texture_memory += width * height * 4;
				image.Dispose();
			}
			return font_glyphs;
		}

		/// <summary>
		/// Aligns the text in the width from _left; a scale of 2 or more takes font_2.
		/// </summary>
		public static void draw(GraphicsContext _graphics, string _str, int _left, int _top, int _width, float _scale, ALIGN _align, float _r, float _g, float _b, float _a)
		{
			c_texture[] font_glyphs = (_scale >= 2.0f) ? glyphs[1] : glyphs[0];

			int text_width = 0;
			foreach(char c in _str)
			{
				if(c >= first_char && c < first_char + char_cnt) { text_width += font_glyphs[c - first_char].texture.Width; }
			}

			int x = _left;
			if(_align == ALIGN.RIGHT) { x = _left + _width - text_width; }
			else if(_align == ALIGN.CENTER) { x = _left + (_width - text_width) / 2; }

			foreach(char c in _str)
			{
				if(c < first_char || c >= first_char + char_cnt) { continue; }

				Texture2D glyph = font_glyphs[c - first_char].texture;
				global.renderer_txt.render(_graphics, glyph, x, _top, glyph.Width, glyph.Height, _r, _g, _b, _a);
				x += glyph.Width;
			}
		}
	}
}
