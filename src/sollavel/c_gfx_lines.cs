/*** Usings ***/

using Sce.PlayStation.Core.Graphics;

/*** c_gfx_lines ***/

namespace sollavel
{
	/// <summary>
	/// Six horizontal streaks that move right and fade out; each uses the matching entry of
	/// c_colors.bikes, so cnt must not exceed that array's length of 6.
	/// </summary>
	public class c_gfx_lines
	{
		/*** Private ***/

		private int cnt;

		// lines

		private c_gfx_line[] lines;

		// speed

		private float speed = 0.0025f;

		// functions

		private c_functions functions = new c_functions();

		/*** Public ***/

		public c_gfx_lines()
		{
			// init

			cnt = 6;
			lines = new c_gfx_line[cnt];

			for(int i = 0; i < cnt; i++)
			{
				lines[i] = new c_gfx_line();
			}

			reset();
		}

		public void reset()
		{
			for(int i = 0; i < cnt; i++)
			{
				lines[i].x = 0.0f;
				// y is a random fraction of screen height, from 0 to 1 in steps of 1/128.
				lines[i].y = functions.get_random(0, 128) / 128.0f;
			}
		}

		public void update(long _time_difference)
		{
			if(cnt <= 0)
			{
				return;
			}

			for(int i = 0; i < cnt; i++)
			{
				// Line i moves at speed times (cnt - i), so line 0 is fastest and line 5 slowest.
				// Time is scaled to 60 fps frames: 16.666 ms moves line 0 by 0.015.
				lines[i].x += speed * (cnt-i) * _time_difference / 16.666f;

				// The line is reset once x passes 1; drawn width is 2 x screen width, and it fades
				// as it moves.
				if(lines[i].x > 1.0f)
				{
					lines[i].x = 0.0f;
					lines[i].y = functions.get_random(0, 128) / 128.0f;
				}
			}
		}

		public void draw(GraphicsContext _graphic)
		{
			if(cnt <= 0)
			{
				return;
			}

			for(int i = 0; i < cnt; i++)
			{
				@global.renderer_color.render(_graphic,
					0,
					(int)(@global.screen_height * lines[i].y),
					(int)(@global.screen_width * 2.0f * lines[i].x),
					@global.bt_size / 2,

					c_colors.bikes[i],
					1.0f - lines[i].x
				);
			}
		}

		public void release()
		{
		}
	}
}
