/*
 * Keeps string key/value pairs in two parallel lists and stores them in a per-name file under
 * /Documents, where each key and value is written as ASCII followed by a single space. read
 * replaces the in-memory pairs with the parsed file, and write rewrites the whole file from those
 * pairs. get, set and delete search the lists linearly, and the min/max helpers read every value
 * as an integer. Keys and values must contain no spaces, or a save and reload will split them
 * differently.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;
using System.IO;
using System.Collections.Generic;

namespace sollavel
{
	public class c_save
	{
		/// <summary>
		/// Index i of keys pairs with index i of values, and cnt must equal both list counts, which
		/// set and delete keep in step.
		/// </summary>
		public List<string> keys = new List<string> ();
		public List<string> values = new List<string> ();
		public int cnt;

		//---------------------------------------
		private string name = "";

		//---------------------------------------

		public c_save (string _name)
		{
			name = _name;
			cnt = 0;
			keys.Clear ();
			values.Clear ();
		}

		//---------------------------------------

		public void read ()
		{
			cnt = 0;
			keys.Clear ();
			values.Clear ();
			// OpenOrCreate makes a missing save behave like an empty one: the length is 0, so no
			// pairs are loaded.
			using (FileStream fs = File.Open ("/Documents/" + name + ".sav", FileMode.OpenOrCreate)) {
				if (fs.Length != 0) {
					byte[] bytes = new byte[fs.Length];
					fs.Read (bytes, 0, (int)fs.Length);

					string str_key = "";
					string str_value = "";
					bool read_key = true;

					// Spaces alternately end a key and a value. For example, "hp 10 lv 3 " yields
					// hp=10 and lv=3 with cnt 2. A final pair with no closing space is never
					// added.
					for (int i = 0; i < fs.Length; i++) {
						if (bytes [i] == ' ') {
							if (read_key == true) {
								read_key = false;
							} else {
								keys.Add (str_key);
								values.Add (str_value);
								cnt++;

								str_key = "";
								str_value = "";
								read_key = true;
							}
						} else {
							if (read_key == true) {
								// Each byte becomes one char, so only single-byte text reads back
								// as written.
								str_key += System.Convert.ToChar (bytes [i]);
							} else {
								str_value += System.Convert.ToChar (bytes [i]);
							}
						}
					}
				}
			}
		}

		public void write ()
		{
			// Create truncates the file, so pairs removed since the last read are gone from disk.
			using (FileStream fs = File.Open ("/Documents/" + name + ".sav", FileMode.Create)) {
				for (int i = 0; i < cnt; i++) {
					byte[] bytes = System.Text.Encoding.ASCII.GetBytes (keys [i] + " " + values [i] + " ");
					fs.Write (bytes, 0, bytes.Length);
				}
			}
		}

		public string get (string _key, string _default)
		{
			// With duplicate keys, the first match wins.
			for (int i = 0; i < cnt; i++) {
				if (keys [i] == _key)
					return values [i];
			}
			return _default;
		}

		public int get (string _key, int _default)
		{
			for (int i = 0; i < cnt; i++) {
				if (keys [i] == _key)
					return System.Convert.ToInt32 (values [i]);
			}
			return _default;
		}

		public void set (string _key, string _value)
		{
			for (int i = 0; i < cnt; i++) {
				if (keys [i] == _key) {
					values [i] = _value;
					return;
				}
			}

			// cnt is incremented together with the appends to keep the lists and count aligned.
			cnt++;
			keys.Add (_key);
			values.Add (_value);
		}

		public void set (string _key, int _value)
		{
			for (int i = 0; i < cnt; i++) {
				if (keys [i] == _key) {
					values [i] = System.Convert.ToString (_value);
					return;
				}
			}

			cnt++;
			keys.Add (_key);
			values.Add (System.Convert.ToString (_value));
		}

		public void delete (string _key)
		{
			for (int i = 0; i < cnt; i++) {
				if (keys [i] == _key) {
					keys.RemoveAt (i);
					values.RemoveAt (i);
					cnt--;
					return;
				}
			}
		}

		/// <summary>
		/// Returns the index of the largest integer value, keeping the earliest index on ties, or
		/// -1 when there are no pairs.
		/// </summary>
		public int get_max_idx ()
		{
			int max_value = -1;
			int max_idx = -1;
			for (int i = 0; i < cnt; i++) {
				int value = System.Convert.ToInt32 (values [i]);
				if (max_idx == -1) {
					max_idx = i;
					max_value = value;
				} else if (value > max_value) {
					max_value = value;
					max_idx = i;
				}
			}
			return max_idx;
		}

		/// <summary>
		/// Mirrors get_max_idx but keeps the smallest value, returning the earliest index on ties
		/// and -1 when empty.
		/// </summary>
		public int get_min_idx ()
		{
			int min_value = -1;
			int min_idx = -1;
			for (int i = 0; i < cnt; i++) {
				int value = System.Convert.ToInt32 (values [i]);
				if (min_idx == -1) {
					min_idx = i;
					min_value = value;
				} else if (value < min_value) {
					min_value = value;
					min_idx = i;
				}
			}
			return min_idx;
		}
	}
}
