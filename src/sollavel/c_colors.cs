/*** c_colors ***/

namespace sollavel
{
	/// <summary>
	/// RGBA values from 0 to 1.
	/// </summary>
	public class c_colors
	{
		/*** Public ***/

		// UI

		public static float[] ui_bg_color = new float[4] {0.25f, 0.25f, 0.25f, 1.0f}; // dark gray
		private static float[] ui_trans_bg_color = new float[4] {0.25f, 0.25f, 0.25f, 0.85f}; // dark gray (translucent)

		public static float[] ui_locked_color = new float[4] {0.5f, 0.5f, 0.5f, 1.0f}; // gray
		private static float[] ui_trans_locked_color = new float[4] {0.75f, 0.75f, 0.75f, 0.85f}; // light gray (translucent)

		public static float[] ui_grayed_color = new float[4] {0.75f, 0.75f, 0.75f, 1.0f}; // light gray
		public static float[] ui_txt_color = new float[4] {1.0f, 1.0f, 1.0f, 1.0f}; // white
		public static float[] ui_help_color = new float[4] {0.52941176f, 0.76862746f, 1.0f, 1.0f}; // light blue

		private static float[] ui_black_color = new float[4] {0.0f, 0.0f, 0.0f, 1.0f}; // black

		// bikes

		public static float[][] bikes = new float[][]
		{
			new float[4] { 0.9882353f, 0.0f, 0.0f, 1.00f }, // red
			new float[4] { 0.0f,	0.13333334f,	0.9882353f,	1.00f }, // blue
			new float[4] { 0.03137255f,	0.9882353f,	0.0f,	1f }, // green
			new float[4] { 0.9882353f,	0.47843137f,	0.0f,	1f }, // orange
			new float[4] { 0.9882353f,	0.88235295f,	0.0f,	1f }, // yellow
			new float[4] { 0.9882353f,	0.49411765f,	0.7137255f,	1f }, // pink
		};
	}
}
