/*** Usings ***/

using Sce.PlayStation.Core;

/*** c_ui_list_item ***/

namespace sollavel
{
	/// <summary>
	/// One cell of the list: a background, an optional icon, four text lines stacked down, a
	/// selection border and a locked overlay. Its position is stored without scroll; draw and click
	/// get the offsets.
	/// </summary>
	public class c_ui_list_item
	{
		/*** Private ***/

		// lines

		private int line_cnt;

		// position

		public int left;
		/// <summary>
		/// c_ui_list reads top and height to skip cells that are off screen.
		/// </summary>
		public int top;

		public int width;
		public int height;

		// text

		private c_txt[] lines;

		// locked

		public bool is_locked;

		// icon

		private string icon_id = "";

		private c_texture icon_texture = new c_texture();

		/// <summary>
		/// The icon's size in bt_size units, not in pixels.
		/// </summary>
		private int icon_width;
		private int icon_height;

		// texts animation

		private bool is_nearest;

		/*** Methods ***/

		public c_ui_list_item()
		{
			// init

			line_cnt = 4;
			// There are always four text lines, even unused ones, which keep whatever height c_txt
			// gives them.
			lines = new c_txt[line_cnt];

			icon_id = "";

			icon_width = icon_height = 0;

			for(int i = 0; i < line_cnt; i++)
			{
				lines[i] = new c_txt();
			}
		}

		/// <summary>
		/// Sets each line's fade and status by type. Lines of other types are left unchanged.
		/// </summary>
		private void reset_animation(int _idx)
		{
			if(lines[_idx].type == TXT_TYPE.LABEL)
			{
				lines[_idx].set_fade_in(false);
				lines[_idx].set_status_normal();
			}
			else if(lines[_idx].type == TXT_TYPE.HELP)
			{
				lines[_idx].set_fade_in(true);
				lines[_idx].set_status_on();
			}
			else if(lines[_idx].type == TXT_TYPE.INFO)
			{
				lines[_idx].set_fade_in(false);
				lines[_idx].set_status_grayed();
			}
		}

		public void reset_animations()
		{
			for(int i = 0; i < line_cnt; i++)
			{
				reset_animation(i);
			}
		}

		public void load()
		{
			// Releases the old texture first, so calling this again (c_ui_list.size_change does)
			// reloads it. An empty icon_id leaves no texture.
			icon_texture.release();

			if(!icon_id.Equals(""))
			{
				icon_texture.load(icon_id, is_nearest);
			}
		}

		/// <summary>
		/// Only stores the values; the texture is loaded by the next load, and the text is moved by
		/// the next size_change.
		/// </summary>
		public void set_icon(string _id, int _width, int _height, bool _is_nearest)
		{
			icon_id = _id;

			icon_width = _width;
			icon_height = _height;

			// only for icons that can't be split

			is_nearest = _is_nearest;
		}

		/// <summary>
		/// _idx must be 0 to 3. The animation chosen by type matches reset_animation.
		/// </summary>
		public void set(int _idx, string _str, TXT_TYPE _type, int _scale, int _lines)
		{
			// expand

			lines[_idx].lines = _lines;

			// set text

			lines[_idx].scale = _scale;
			lines[_idx].type = _type;

			lines[_idx].set(_str, ALIGN.LEFT);

			// set animation

			if(lines[_idx].type == TXT_TYPE.LABEL)
			{
				lines[_idx].set_fade_in(false);
				lines[_idx].set_status_normal();
			}
			else if(lines[_idx].type == TXT_TYPE.HELP)
			{
				lines[_idx].set_fade_in(true);
				lines[_idx].set_status_on();
			}
			else if(lines[_idx].type == TXT_TYPE.INFO)
			{
				lines[_idx].set_fade_in(false);
				lines[_idx].set_status_grayed();
			}
		}

		public void size_change(int _left, int _top, int _width, int _height)
		{
			// set position and size

			left = _left;
			top = _top;

			width = _width;
			height = _height;

			// set text position and size

			int dx;

			if(!icon_id.Equals(""))
			{
				// The text moves right by the icon's width in pixels. For example, icon_width 2
				// and bt_size 64 give 128.
				dx = icon_width * @global.bt_size;
			}
			else
			{
				dx = 0;
			}

			int y = top;
			for(int i = 0; i < line_cnt; i++)
			{
				lines[i].size_change(left + dx, y, width - dx);
				// Each line starts below the one before it, using the height that c_txt reports.
				y += lines[i].get_height();
			}
		}

		public void update(long _time_difference)
		{
			// lines

			for(int i = 0; i < line_cnt; i++)
			{
				lines[i].update(_time_difference);
			}
		}

		public void draw(
			Sce.PlayStation.Core.Graphics.GraphicsContext _graphic,
			bool _is_selected,
			float _trans_x,
			int _trans_y
		)
		{
			int dx = (int)(_trans_x * @global.screen_width);

			// selection

			if(_is_selected)
			{
				// The border is drawn first, sep_size larger on each side, so the background drawn
				// next leaves only a frame.
				int help_sep_size = @global.sep_size;

				@global.renderer_color.render(_graphic,
					left - help_sep_size + dx,
					top - help_sep_size + _trans_y,
					width + (help_sep_size * 2),
					height + (help_sep_size * 2),

					c_colors.ui_help_color,
					1.0f
				);
			}

			// bg

			@global.renderer_color.render(_graphic,
				left + dx,
				top + _trans_y,
				width,
				height,

				c_colors.ui_bg_color,
				1.0f
			);

			// icon

			if(!icon_id.Equals(""))
			{
				@global.renderer_sprite.render(_graphic,
					icon_texture.texture,
					left + dx,
					top + _trans_y,
					icon_width * @global.bt_size,
					icon_height * @global.bt_size,

					1.0f
				);
			}

			// lines

			for(int i = 0; i < line_cnt; i++)
			{
				lines[i].draw(_graphic, dx, _trans_y);
			}

			// locked/unavailable

			if(is_locked)
			{
				// The locked overlay is drawn last, on top of the text and the icon.
				@global.renderer_color.render(_graphic,
					left + dx,
					top + _trans_y,
					width,
					height,

					c_colors.ui_locked_color,
					1.0f
				);
			}
		}

		public bool click(float x, float y, int _trans_y)
		{
			// container

			if(is_locked)
			{
				return false;
			}
			else if(x >= left && x <= left + width && y >= top + _trans_y && y <= top + height + _trans_y)
			{
				return true;
			}

			return false;
		}

		public void release()
		{
			// icon

			icon_texture.release();

			// lines

			if(lines != null)
			{
				for(int i = 0; i < lines.Length; i++)
				{
					lines[i].release();
				}
			}
		}
	}
}
