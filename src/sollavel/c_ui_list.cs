/*** Usings ***/

using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

/*** c_ui_list ***/

namespace sollavel
{
	/// <summary>
	/// A scrolling grid of c_ui_list_item cells. Calls go create, then size_change, then
	/// set_step_in or set_step_in_inv, then update, draw and input each frame. IN and IN_INV slide
	/// to ON; OUT and OUT_INV slide to OFF. Input is handled only in ON.
	/// </summary>
	public class c_ui_list
	{
		/*** Attributes ***/

		// step

		private STEP_LIST current_step;

		// items

		public c_ui_list_item[] items;
		/// <summary>
		/// The item count given to create. Loops use this rather than items.Length.
		/// </summary>
		private int item_cnt;

		// speed

		private float speed = 0.06f;

		// offset

		public float trans_y;
		/// <summary>
		/// old_trans_y holds the scroll kept from finished drags, and trans_y the drag still in
		/// progress. Their sum is the vertical scroll in pixels, and normalize_trans_y keeps it at
		/// 0 or below.
		/// </summary>
		public float old_trans_y;

		/// <summary>
		/// Horizontal slide as a fraction of screen width: -1 is off to the left, 0 is in place and
		/// 1 is off to the right.
		/// </summary>
		public float trans_x;

		// controls

		public int current_selection;

		/// <summary>
		/// These are static, so every list shares the same touch-down point and time.
		/// </summary>
		private static float old_x;
		private static float old_y;
		private static long down_time; // for a tap

		private bool is_active = true;

		// paging

		private int paging_height;

		// position

		private int left;
		private int top;
		private int width;
		private int height;

		// cumulated position (include all lines)

		private int total_left;
		private int total_top;

		private int total_width;
		private int total_height;

		// zone

		private int linecnt;

		/// <summary>
		/// lines is the number of grid rows, and cols the number of items per row.
		/// </summary>
		private int lines;
		private int cols;

		/*** Methods ***/

		public void set_step_in()
		{
			// Starts fully off to the left, and update slides it right until trans_x reaches 0.
			current_step = STEP_LIST.IN;

			trans_x = -1.0f;

			// reset animations

			for(int i = 0; i < item_cnt; i++)
			{
				items[i].reset_animations();
			}
		}

		/// <summary>
		/// Slides from 0 to the left, reaching -1 and then OFF.
		/// </summary>
		public void set_step_out()
		{
			current_step = STEP_LIST.OUT;

			trans_x = 0.0f;
		}

		/// <summary>
		/// The mirror of set_step_in: it starts off to the right and slides left to 0.
		/// </summary>
		public void set_step_in_inv()
		{
			current_step = STEP_LIST.IN_INV;

			trans_x = 1.0f;

			// reset animations

			for(int i = 0; i < item_cnt; i++)
			{
				items[i].reset_animations();
			}
		}

		/// <summary>
		/// Slides from 0 to the right, reaching +1 and then OFF.
		/// </summary>
		public void set_step_out_inv()
		{
			current_step = STEP_LIST.OUT_INV;

			trans_x = 0.0f;
		}

		/// <summary>
		/// Must come before size_change, which reads lines, linecnt and items.
		/// </summary>
		public void create(int _cnt, int _linecnt, int _cols)
		{
			// reset variables

			trans_y = old_trans_y = 0.0f;
			paging_height = 0;

			// items

			item_cnt = _cnt;
			linecnt = _linecnt;

			items = new c_ui_list_item[item_cnt];
			for(int i = 0; i < item_cnt; i++)
			{
				items[i] = new c_ui_list_item();
			}

			// zone

			cols = _cols;
			// Rounds the row count up. For example, 7 items in 2 columns give 4 rows.
			lines = (int)Math.Ceiling((float)item_cnt / cols);
		}

		public void size_change(int _left, int _top, int _width, int _height)
		{
			// // set variables

			left = _left;
			top = _top;
			width = _width;
			height = _height;

			total_left = left;
			total_top = top;

			total_width = width - (@global.sep_size * 2);
			// Each row takes bt_size * (2 * linecnt + 1) / 4, and one bt_size / 4 is added at the
			// top. For example, bt_size 64, linecnt 2 and 3 rows give 240 + 16 = 256.
			total_height = ((lines * @global.bt_size) * ((linecnt * 2) + 1) / 4) + (@global.bt_size / 4);

			if(total_height < height)
			{
				paging_height = height;
			}
			else
			{
				// The scrollbar length is height * height / total_height. For example, a 200 px
				// view over 400 px of content gives a 100 px bar.
				paging_height = (int)Math.Ceiling((float)height * height / total_height);
			}

			// // items

			// position

			int line_top = 0;

			// Splits the width after the bt_size / 4 gaps between columns. For example, 600 px,
			// bt_size 64 and 3 columns give (600 - 32) / 3 = 189.
			int item_w = (total_width - ((@global.bt_size / 4) * (cols-1))) / cols;

			for(int i = 0; i < item_cnt; i++)
			{
				// position

				line_top = (i/cols) * @global.bt_size * ((linecnt * 2) + 1) / 4;

				// Each item gets the grid position with no scroll. Scroll and slide offsets are
				// added only in draw and click.
				items[i].size_change(
					total_left + ((i % cols) * (item_w + (@global.bt_size / 4))),
					(total_top + (@global.bt_size / 4)) + line_top,

					item_w,
					@global.bt_size * linecnt / 2
				);

				// load

				items[i].load();
			}
		}

		/// <summary>
		/// Returns false on every path.
		/// </summary>
		public bool draw(Sce.PlayStation.Core.Graphics.GraphicsContext _graphic)
		{
			if(!is_active)
			{
				return false;
			}

			// trans

			int trans_int_y = (int)(trans_y + old_trans_y);

			// UI

			switch(current_step)
			{
				case STEP_LIST.IN:
				case STEP_LIST.IN_INV:
				case STEP_LIST.ON:
				case STEP_LIST.OUT:
				case STEP_LIST.OUT_INV:
					// items only

					for(int i = 0; i < item_cnt; i++)
					{
						// Items that lie wholly above or below the screen at the current scroll
						// are not drawn.
						if(items[i].top + trans_int_y <= @global.screen_height
						&& items[i].top + items[i].height + trans_int_y >= 0)
						{
							items[i].draw(_graphic,i == current_selection, trans_x, trans_int_y);
						}
					}

					// paging

					if(total_height > height)
					{
						int trans_x_pix = (int)(trans_x * @global.screen_width);

						// The bar sits just right of the list and moves down as the content
						// scrolls up. For example, scroll -200, height 200 and total 400 put its
						// top at top + 100.
						@global.renderer_color.render(_graphic,
							left + width + trans_x_pix,
							top - (int)((trans_y + old_trans_y) * height / (float)total_height),
							@global.sep_size,
							paging_height,
							c_colors.ui_help_color,
							1.0f
						);
					}

					break;
			}

			return false;
		}

		public void update(long _time_difference)
		{
			if(!is_active)
			{
				return;
			}

			// Item animations run only in ON. During a slide only trans_x changes.
			if(current_step == STEP_LIST.ON)
			{
				for(int i = 0; i < item_cnt; i++)
				{
					items[i].update(_time_difference);
				}
			}
			else if(current_step == STEP_LIST.IN)
			{
				// 0.06 screen widths per 16.666 ms frame, so a full slide takes about 17 frames,
				// roughly 280 ms.
				trans_x += speed * _time_difference / 16.666f;

				if(trans_x > 0.0f)
				{
					trans_x = 0.0f;
					current_step = STEP_LIST.ON;
				}
			}
			else if(current_step == STEP_LIST.OUT)
			{
				trans_x -= speed * _time_difference / 16.666f;

				if(trans_x < -1.0f)
				{
					trans_x = -1.0f;
					current_step = STEP_LIST.OFF;
				}
			}
			else if(current_step == STEP_LIST.IN_INV)
			{
				trans_x -= speed * _time_difference / 16.666f;

				if(trans_x < 0.0f)
				{
					trans_x = 0.0f;
					current_step = STEP_LIST.ON;
				}
			}
			else if(current_step == STEP_LIST.OUT_INV)
			{
				trans_x += speed * _time_difference / 16.666f;

				if(trans_x > 1.0f)
				{
					trans_x = 1.0f;
					current_step = STEP_LIST.OFF;
				}
			}
		}

		/// <summary>
		/// Keeps the scroll between 0 (top of the content) and height - total_height (bottom).
		/// Content shorter than the view stays at 0.
		/// </summary>
		private void normalize_trans_y()
		{
			if(trans_y + old_trans_y > 0.0f)
			{
				trans_y = 0.0f;
				old_trans_y = 0.0f;
			}
			else if(total_height + (int)(trans_y + old_trans_y) < height)
			{
				trans_y = 0.0f;
				// For example, height 200 and total 400 fix the scroll at -200, which shows the
				// last 200 px.
				old_trans_y = height - total_height;

				if(total_height < height)
				{
					old_trans_y = 0.0f;
				}
			}
		}

		private void scroll_to_selection()
		{
			// The first test catches a selected row whose bottom is below the view, and the second
			// a row whose top is above the view.
			if(Math.Abs(trans_y + old_trans_y) + height < ((current_selection + cols) / cols) * @global.bt_size * ((linecnt * 2) + 1) / 4
			|| Math.Abs(trans_y + old_trans_y) > (current_selection / cols) * @global.bt_size * ((linecnt * 2) + 1) / 4)
			{
				trans_y = 0.0f;
				// Puts the selected row at the top of the view; normalize_trans_y then limits this
				// at the content's end.
				old_trans_y = -1.0f * ((current_selection / cols) * @global.bt_size * ((linecnt * 2) + 1) / 4);

				normalize_trans_y();
			}
		}

		/// <summary>
		/// Returns the selected index when Cross is pressed on an item that isn't locked, and -1
		/// otherwise. Only one button is handled per call, in the order Down, Up, Right, Left,
		/// Cross.
		/// </summary>
		public int input_key()
		{
			if(!is_active)
			{
				return -1;
			}

			if(current_step == STEP_LIST.ON)
			{
				if((@global.gamepadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Down) != 0)
				{
					// next item

					if(item_cnt < 1)
					{
						return -1;
					}
					else
					{
						if(current_selection == -1)
						{
							current_selection = 0;
						}
						else
						{
							// Down moves one row. Going past the end wraps to item 0, not to the
							// same column: with 5 items and cols 2, 4 becomes 6, which becomes 0.
							current_selection += cols;

							if(current_selection >= item_cnt)
							{
								current_selection = 0;
							}
						}
					}

					// scroll_to_selection

					scroll_to_selection();

					return -1;
				}
				else if((@global.gamepadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Up) != 0)
				{
					// previous item

					if(item_cnt < 1)
					{
						return -1;
					}
					else
					{
						if(current_selection == -1)
						{
							current_selection = item_cnt - 1;
						}
						else
						{
							current_selection -= cols;

							if(current_selection < 0)
							{
								// Going above the first row wraps to the last item, whatever the
								// column.
								current_selection = item_cnt - 1;
							}
						}
					}

					// scroll_to_selection

					scroll_to_selection();

					return -1;
				}
				else if((@global.gamepadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Right) != 0)
				{
					// next item

					if(item_cnt < 1)
					{
						return -1;
					}
					else
					{
						if(current_selection == -1)
						{
							current_selection = 0;
						}
						else
						{
							current_selection++;

							if(current_selection >= item_cnt)
							{
								current_selection = 0;
							}
						}
					}

					// scroll_to_selection

					scroll_to_selection();

					return -1;
				}
				else if((@global.gamepadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Left) != 0)
				{
					// previous item

					if(item_cnt < 1)
					{
						return -1;
					}
					else
					{
						if(current_selection == -1)
						{
							current_selection = item_cnt - 1;
						}
						else
						{
							current_selection--;

							if(current_selection < 0)
							{
								current_selection = item_cnt - 1;
							}
						}
					}

					// scroll_to_selection

					scroll_to_selection();

					return -1;
				}
				else if((@global.gamepadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.Cross) != 0)
				{
					// action

					if(current_selection == -1)
					{
						return -1;
					}
					else
					{
						// A locked item can be selected but not activated.
						if(items[current_selection].is_locked)
						{
							return -1;
						}

						return current_selection;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Reads only the first touch. Down stores the start point and time, Move drags the scroll,
		/// and Up keeps the drag. On Up it returns the index of the tapped item, or -1.
		/// </summary>
		public int input_touch(long _current_time)
		{
			if(!is_active)
			{
				return -1;
			}

			if(current_step == STEP_LIST.ON)
			{
				if(@global.touchData.Count <= 0)
				{
					// no touch

					return -1;
				}

				// info

				float x;
				float y;

				TouchData touch_data = @global.touchData[0];

				// Adding 0.5 maps touch coordinates from -0.5..0.5 to 0..screen size in pixels.
				x = (touch_data.X + 0.5f) * @global.screen_width;
				y = (touch_data.Y + 0.5f) * @global.screen_height;

				if(touch_data.Status == TouchStatus.Down)
				{
					old_x = x;
					old_y = y;

					down_time = _current_time;
				}
				else if(touch_data.Status == TouchStatus.Up)
				{
					float dx = x - old_x;
					float dy = y - old_y;

					// Keeps the finished drag in old_trans_y, so the next drag starts from this
					// scroll.
					old_trans_y += trans_y;
					trans_y = 0.0f;

					// A tap moves less than 1/64 of the screen on each axis and lasts under 200
					// time units. For example, on 960x544 that is under 15 px by 8.5 px.
					if(Math.Abs(dx) < (@global.screen_width / 64.0f) && Math.Abs(dy) < (@global.screen_height / 64.0f) && (_current_time - down_time < 200))
					{
						// tap !

						// items

						for(int i = 0; i < item_cnt; i++)
						{
							if(items[i].click(x, y, (int)(trans_y + old_trans_y)))
							{
								return i;
							}
						}

						return -1;
					}
				}
				else if(touch_data.Status == TouchStatus.Move)
				{
					// scroll view

					float dy = y - old_y;

					// dy is measured from the touch-down point, so it replaces trans_y rather than
					// adding to it.
					trans_y = dy;

					normalize_trans_y();
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns false for OFF and for any step not listed.
		/// </summary>
		public bool is_on()
		{
			if(current_step == STEP_LIST.OFF)
			{
				return false;
			}
			else if(current_step == STEP_LIST.OFF)
			{
				return false;
			}
			else if(current_step == STEP_LIST.IN)
			{
				return true;
			}
			else if(current_step == STEP_LIST.IN_INV)
			{
				return true;
			}
			else if(current_step == STEP_LIST.ON)
			{
				return true;
			}
			else if(current_step == STEP_LIST.OUT)
			{
				return true;
			}
			else if(current_step == STEP_LIST.OUT_INV)
			{
				return true;
			}

			return false; // default value
		}

		/// <summary>
		/// Hides the list at once with no slide, and leaves it to the left as set_step_in expects.
		/// </summary>
		public void set_off()
		{
			trans_x = -1.0f;
			current_step = STEP_LIST.OFF;
		}

		public void release()
		{
			for(int i = 0; i < item_cnt; i++)
			{
				items[i].release();
			}
		}
	}
}
