/*** c_gfx_line ***/

namespace sollavel
{
	/// <summary>
	/// Holds the position of one streak as fractions of the screen.
	/// </summary>
	public class c_gfx_line
	{
		/*** Public ***/

		// horizontal position

		public float x;

		// vertical position

		public float y;

		// color

		public int c_idx;
	}
}
