using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
	/// <summary>
	/// A line of text on the race screen that fades in after a wait and out on hide; update returns the
	/// fade's status, so the caller can act when a fade reaches ENDING.
	/// </summary>
	public class c_notification
	{
		public bool is_on;

		private string text = "";

		private float color_r;
		private float color_g;
		private float color_b;

		private c_fade fade = new c_fade();

		public void set(string _text, float _r, float _g, float _b, float _wait)
		{
			text = _text;
			color_r = _r;
			color_g = _g;
			color_b = _b;

			fade.set_fade(FADE.IN, global.fade_duration, _wait);
			is_on = true;
		}

		public void hide(float _wait)
		{
			fade.set_fade(FADE.OUT, global.fade_duration, _wait);
			is_on = false;
		}

		public FADE_STATUS update(long _time_difference)
		{
			return fade.update(_time_difference);
		}

		/// <summary>
		/// Hidden at once, with no fade pending.
		/// </summary>
		public void reset()
		{
			fade.reset();
			fade.opacity = 0.0f;
			is_on = false;
		}

		/// <summary>
		/// Text rows are txt_size high and counted from the top margin.
		/// </summary>
		public void draw(GraphicsContext _graphics, int _row, float _scale, ALIGN _align)
		{
			c_font.draw(_graphics, text,
				global.margin_w, global.margin_h + _row * global.txt_size,
				global.screen_width - (global.margin_w * 2), _scale, _align,
				color_r, color_g, color_b, fade.opacity);
		}
	}
}
