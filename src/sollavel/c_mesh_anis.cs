using System;
using System.Collections.Generic;

namespace sollavel
{
	/// <summary>
	/// The animations of a mesh, res/ani_&lt;name&gt;_&lt;idx&gt;.txt, counted from 1.
	/// </summary>
	public class c_mesh_anis
	{
		private c_mesh_ani[] anis;

		public void on_create(int _cnt)
		{
			anis = new c_mesh_ani[_cnt];
			for(int i = 0; i < _cnt; i++)
			{
				anis[i] = new c_mesh_ani();
			}
		}

		public void load(string _name)
		{
			for(int i = 0; i < anis.Length; i++)
			{
				anis[i].load("ani_" + _name + "_" + (i + 1));
			}
		}

		public c_mesh_ani get_from_idx(int _idx)
		{
			return anis[_idx - 1];
		}

		public void release()
		{
			for(int i = 0; i < anis.Length; i++)
			{
				anis[i].release();
			}
		}
	}

	/// <summary>
	/// One animation: keys "k &lt;joint id&gt; &lt;channel&gt; &lt;frame&gt; &lt;value&gt;", channels 1..6 being tx, ty,
	/// tz, rx, ry, rz.
	/// </summary>
	public class c_mesh_ani
	{
		private List<int> joint_ids = new List<int>();
		private List<int> channels = new List<int>();
		private List<float> frames = new List<float>();
		private List<float> values = new List<float>();

		public void load(string _name)
		{
			release();

			c_raw_reader cr = new c_raw_reader();
			cr.read(_name);
			foreach(var src in cr.lines)
			{
				string[] chunks = src.Trim().Split(' ');
				if(chunks.Length == 5 && chunks[0].Equals("k"))
				{
					joint_ids.Add(Convert.ToInt32(chunks[1]));
					channels.Add(Convert.ToInt32(chunks[2]));
					frames.Add(Convert.ToSingle(chunks[3]));
					values.Add(Convert.ToSingle(chunks[4]));
				}
			}
			cr.release();
		}

		/// <summary>
		/// The joint's channel at a frame, linear between the keys around it and held before the first
		/// and after the last; _default where the joint and channel have no key.
		/// </summary>
		public float get(int _joint_id, int _channel, float _frame, float _default)
		{
			int before = -1;
			int after = -1;
			for(int i = 0; i < frames.Count; i++)
			{
				if(joint_ids[i] != _joint_id || channels[i] != _channel) { continue; }

				if(frames[i] <= _frame && (before == -1 || frames[i] > frames[before])) { before = i; }
				if(frames[i] >= _frame && (after == -1 || frames[i] < frames[after])) { after = i; }
			}

			if(before == -1 && after == -1) { return _default; }
			if(before == -1) { return values[after]; }
			if(after == -1 || frames[after] == frames[before]) { return values[before]; }

			float ratio = (_frame - frames[before]) / (frames[after] - frames[before]);
			return values[before] + (values[after] - values[before]) * ratio;
		}

		public void release()
		{
			joint_ids.Clear();
			channels.Clear();
			frames.Clear();
			values.Clear();
		}
	}
}
