namespace sollavel
{
	/// <summary>
	/// One joint of a mesh as the mesh files hold it: its id, its parent's id (0 for a root), its pivot
	/// (w) and its offset (t).
	/// </summary>
	public class c_mesh_joint
	{
		public int id;
		public int parent;

		public float wx;
		public float wy;
		public float wz;

		public float tx;
		public float ty;
		public float tz;
	}
}
