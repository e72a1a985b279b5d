/*** Usings ***/

using System;
using System.IO;

/*** c_functions ***/

namespace sollavel
{
	public class c_functions
	{
		/*** Private ***/

		private static Random r = new Random();

		/*** Public ***/

		public int get_random(int _low, int _high)
		{
			// Inclusive on both ends: Next takes an exclusive bound, so get_random(0, 128) yields
			// 0..128.
			return (r.Next(_high + 1 - _low) + _low);
		}

		/// <summary>
		/// Null when the file is missing or can't be read, which the meshes' load reports.
		/// </summary>
		public byte[] read_bin(string _name)
		{
			try { return File.ReadAllBytes("/Application/res/" + _name + ".bin"); }
			catch(IOException) { return null; }
		}

		public int get_int(byte[] _buffer, int _i)
		{
			byte[] bytes = new byte[4];

			bytes[0] = _buffer[_i];
			bytes[1] = _buffer[_i+1];
			bytes[2] = _buffer[_i+2];
			bytes[3] = _buffer[_i+3];

			return BitConverter.ToInt32(bytes, 0);
		}

		/// <summary>
		/// Reads the four bytes in reverse order, unlike get_int, so a float stored with the
		/// opposite byte order to the platform comes out right.
		/// </summary>
		public float get_float(byte[] _buffer, int _i)
		{
			byte[] bytes = new byte[4];

			bytes[0] = _buffer[_i+3];
			bytes[1] = _buffer[_i+2];
			bytes[2] = _buffer[_i+1];
			bytes[3] = _buffer[_i];

			return BitConverter.ToSingle(bytes, 0);
		}
	}
}
