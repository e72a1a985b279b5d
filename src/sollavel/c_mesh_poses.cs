using Sce.PlayStation.Core;

namespace sollavel
{
	/// <summary>
	/// The pose of one joint: its own rotation in degrees, its local matrix and its matrix in the model.
	/// </summary>
	public class c_mesh_pose
	{
		public float rx;
		public float ry;
		public float rz;

		public Matrix4 t1_matrix = Matrix4.Identity;
		public Matrix4 model_matrix = Matrix4.Identity;
	}

	/// <summary>
	/// The poses of one mesh instance, one per joint, and where its root was placed last.
	/// </summary>
	public class c_mesh_poses
	{
		public c_mesh_pose[] poses;

		public float root_x;
		public float root_y;
		public float root_z;

		public void on_create(int _cnt)
		{
			poses = new c_mesh_pose[_cnt];
			for(int i = 0; i < _cnt; i++)
			{
				poses[i] = new c_mesh_pose();
			}
		}

		public void release()
		{
			poses = null;
		}
	}
}
