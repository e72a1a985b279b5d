/*
 * Keeps one c_texture per slot, created empty by on_create; on_size_change loads each slot from
 * mesh_<name>_<n>, and get_id_from_idx counts from 1, so index 1 reads slot 0.
 */
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
	/// <summary>
	/// The textures of a mesh, res/mesh_&lt;name&gt;_&lt;idx&gt;.png, counted from 1.
	/// </summary>
	public class c_mesh_textures
	{
		private c_texture[] textures;

		public void on_create(int _cnt)
		{
			textures = new c_texture[_cnt];
			for(int i = 0; i < _cnt; i++)
			{
				textures[i] = new c_texture();
			}
		}

		public void on_size_change(string _name)
		{
			for(int i = 0; i < textures.Length; i++)
			{
				textures[i].load("mesh_" + _name + "_" + (i + 1), false);
			}
		}

		/// <summary>
		/// Index 0, or one above the count given to on_create, is out of range.
		/// </summary>
		public Texture2D get_id_from_idx(int _idx)
		{
			return textures[_idx - 1].texture;
		}

		public void release()
		{
			for(int i = 0; i < textures.Length; i++)
			{
				textures[i].release();
			}
		}
	}
}
