/*
 * Loads a jointed mesh from a binary file, poses its joints each frame and draws it with the
 * shared model and shadow renderers. load reads the joints and triangle vertices, uploads the
 * vertices to a vertex buffer and loads the animations; until then update and draw do nothing and
 * joint lookups return -1. update writes each joint's local matrix and then its full model matrix
 * into a caller-owned c_mesh_poses, so one loaded mesh can place many instances. draw and
 * draw_shadow render the whole buffer with the model matrix of one joint chosen at load time.
 * release frees the buffer and animation data so load can run again.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
namespace sollavel
{
  public class c_mesh_notskinned
  {
    c_mesh_textures textures = new c_mesh_textures();
    c_mesh_anis anis = new c_mesh_anis();
    string name = "";
    System.Collections.Generic.List<c_mesh_joint> joints = new System.Collections.Generic.List<c_mesh_joint>();
    /// <summary>
    /// Id of the joint whose model matrix positions the whole mesh in draw and draw_shadow: 2 when
    /// the file has exactly two joints, otherwise 1.
    /// </summary>
    int sub_joint_id = 1;
    private int face_cnt = 0;
    private int vertex_cnt = 0;
    public int joint_cnt = 0;
    /// <summary>
    /// Scratch copy of a pose matrix, used during update's walk up the parent chain.
    /// </summary>
    private Matrix4 t1_matrix = new Matrix4();
    /// <summary>
    /// CPU copies of the vertex data, kept only between reading the file and uploading it to
    /// vertex_buffer.
    /// </summary>
    private float[] vertex_arr = null;
    private float[] normal_arr = null;
    private float[] uv_arr = null;
    private bool is_mesh_loaded = false;
    c_functions functions = new c_functions();
    public VertexBuffer vertex_buffer;
    public void on_create(string _name, int _textures_cnt, int _ani_cnt)
    {
      name = _name;
      this.anis.on_create(_ani_cnt);
      this.textures.on_create(_textures_cnt);
      this.is_mesh_loaded = false;
    }
    public void update(long _time_difference, float _x, float _y, float _z, float _xx, float _yy, float _zz, int _ani_idx, float _frame, float _scale, c_mesh_poses _poses)
    {
      if (this.is_mesh_loaded)
      {
        // The root position is stored in the pose set so callers such as
        // c_bikes.check_enemies_collisions can read it later.
        _poses.root_x = _x;
        _poses.root_y = _y;
        _poses.root_z = _z;
        float x1, y1, z1, rx, ry, rz;
        //pose
        for (int j1 = 0; j1 < this.joint_cnt; j1++)
        {
          c_mesh_joint j = this.joints[j1];
          c_mesh_pose p = _poses.poses[j1];
          // root 
          if (j.parent == 0)
          {
            // A joint whose parent is 0 takes the caller's position and rotation; other joints
            // start at zero offset with the rotation stored in their pose, such as the wheel spin
            // c_bikes writes.
            x1 = _x;
            y1 = _y;
            z1 = _z;
            rx = _xx;
            ry = _yy;
            rz = _zz;
          }
          else
          {
            x1 = y1 = z1 = 0;
            rx = p.rx;
            ry = p.ry;
            rz = p.rz;
          }

          // Each joint's local matrix is rebuilt from identity on every call, so nothing builds up
          // across frames.
          p.t1_matrix = Matrix4.Identity;

          //translation
          float tx = this.anis.get_from_idx(_ani_idx).get(j.id, 1, _frame, x1);
          // Channels 1 to 3 are translation and 4 to 6 rotation; each lookup gets the joint id,
          // the frame and the base value chosen above. If all three results are zero, the
          // translation multiply is skipped.
          float ty = this.anis.get_from_idx(_ani_idx).get(j.id, 2, _frame, y1);
          float tz = this.anis.get_from_idx(_ani_idx).get(j.id, 3, _frame, z1);
          if (tx != 0 || ty != 0 || tz != 0)
          {

            p.t1_matrix *= Matrix4.Translation(tx, ty, tz);
          }

          //rotation
          float rotationx = this.anis.get_from_idx(_ani_idx).get(j.id, 4, _frame, rx);
          float rotationy = this.anis.get_from_idx(_ani_idx).get(j.id, 5, _frame, ry);
          float rotationz = this.anis.get_from_idx(_ani_idx).get(j.id, 6, _frame, rz);
          if (rotationx != 0 || rotationy != 0 || rotationz != 0)
          {
            // The joint rotates about its pivot (wx, wy, wz) scaled by _scale: translate to the
            // pivot, apply Z, Y and X rotations, then translate back. Angles are converted from
            // degrees to radians.
            p.t1_matrix *= Matrix4.Translation(j.wx * _scale, j.wy * _scale, j.wz * _scale);
            if (rotationz != 0)
            {
              p.t1_matrix *= Matrix4.RotationZ((float)(rotationz / 180f * System.Math.PI));
            }
            if (rotationy != 0)
            {
              p.t1_matrix *= Matrix4.RotationY((float)(rotationy / 180f * System.Math.PI));
            }
            if (rotationx != 0)
            {
              p.t1_matrix *= Matrix4.RotationX((float)(rotationx / 180f * System.Math.PI));
            }
            p.t1_matrix *= Matrix4.Translation(-j.wx * _scale, -j.wy * _scale, -j.wz * _scale);
          }
          // model_matrix starts as the local matrix; the second loop prefixes each ancestor's
          // matrix.
          p.model_matrix = p.t1_matrix;
        }
        //offset
        for (int i = 0; i < this.joint_cnt; i++)
        {
          c_mesh_joint j = this.joints[i];
          c_mesh_pose p = _poses.poses[i];


          // Walks up the parents and multiplies each ancestor's local t1_matrix on the left, so
          // for the chain A (root), B, C the result for C is A * B * C. The walk stops when a
          // parent id matches no loaded joint. It reads only the local matrices, which the first
          // loop must have built for all joints.
          c_mesh_joint parent_joint = j;
          while (true)
          {
            int parent_idx = this.get_joint_idx_from_id(parent_joint.parent);
            if (parent_idx == -1)
            {
              break;
            }
            else
            {
              parent_joint = this.joints[parent_idx];
              this.t1_matrix = p.model_matrix;
              p.model_matrix = _poses.poses[parent_idx].t1_matrix * this.t1_matrix;
            }
          }
        }
      }
    }
    /// <summary>
    /// Linear search by joint id that returns the list index, or -1 when the mesh is not loaded or
    /// no joint has that id.
    /// </summary>
    public int get_joint_idx_from_id(int _id)
    {
      if (this.is_mesh_loaded)
      {
        for (int i1 = 0; i1 < this.joint_cnt; i1++)
        {
          if (this.joints[i1].id == _id)
          {
            return i1;
          }
        }
      }
      return -1;
    }
    public void on_size_change()
    {
      this.textures.on_size_change(this.name);
    }
    /// <summary>
    /// Returns true only when the file could not be read; an already loaded mesh returns false
    /// without reading it again.
    /// </summary>
    public bool load()
    {
      if (!this.is_mesh_loaded)
      {
        this.joints.Clear();

        byte[] buffer = functions.read_bin("mesh_" + this.name);

        if (buffer == null)
        {
          return true;
        }

        // Parsing skips the first 6 bytes; the 4-byte joint count follows them.
        int idx = 6;
        this.joint_cnt = functions.get_int(buffer, idx);
        idx += 4;
        if (this.joint_cnt == 2)
        {
          this.sub_joint_id = 2;
        }
        else
        {
          this.sub_joint_id = 1;
        }

        for (int no = 0; no < this.joint_cnt; no++)
        {
          // Each joint record is 32 bytes: id, parent id, pivot wx/wy/wz, then tx/ty/tz.
          c_mesh_joint j = new c_mesh_joint();
          j.id = functions.get_int(buffer, idx);
          idx += 4;
          j.parent = functions.get_int(buffer, idx);
          idx += 4;
          j.wx = functions.get_float(buffer, idx);
          idx += 4;
          j.wy = functions.get_float(buffer, idx);
          idx += 4;
          j.wz = functions.get_float(buffer, idx);
          idx += 4;
          j.tx = functions.get_float(buffer, idx);
          idx += 4;
          j.ty = functions.get_float(buffer, idx);
          idx += 4;
          j.tz = functions.get_float(buffer, idx);
          idx += 4;
          this.joints.Add(j);
        }

        this.face_cnt = functions.get_int(buffer, idx);
        idx += 4;

        // Every face is a triangle of 3 vertices, and each vertex record is 32 bytes: position
        // (12), normal (12), uv (8). For example, 100 faces give 300 vertices and 9600 bytes.
        this.vertex_cnt = this.face_cnt * 3;
        this.vertex_arr = new float[this.vertex_cnt * 3];
        this.normal_arr = new float[this.vertex_cnt * 3];
        this.uv_arr = new float[this.vertex_cnt * 2];

        for (int no = 0; no < this.vertex_cnt; no++)
        {
          this.vertex_arr[no * 3 + 0] = functions.get_float(buffer, idx);
          this.vertex_arr[no * 3 + 1] = functions.get_float(buffer, idx + 4);
          this.vertex_arr[no * 3 + 2] = functions.get_float(buffer, idx + 8);
          idx += 12;
          this.normal_arr[no * 3 + 0] = functions.get_float(buffer, idx);
          this.normal_arr[no * 3 + 1] = functions.get_float(buffer, idx + 4);
          this.normal_arr[no * 3 + 2] = functions.get_float(buffer, idx + 8);
          idx += 12;
          this.uv_arr[no * 2 + 0] = functions.get_float(buffer, idx);
          this.uv_arr[no * 2 + 1] = functions.get_float(buffer, idx + 4);
          idx += 8;
        }
        // The buffer's stream order is position, uv, normal, unlike the file's position, normal,
        // uv; the SetVertices indices below follow the stream order.
        this.vertex_buffer = new VertexBuffer(this.vertex_cnt, new VertexFormat[]{
          VertexFormat.Float3,
          VertexFormat.Float2,
          VertexFormat.Float3
        }
        );

        this.vertex_buffer.SetVertices(0, this.vertex_arr);
        this.vertex_buffer.SetVertices(1, this.uv_arr);
        this.vertex_buffer.SetVertices(2, this.normal_arr);


        // The CPU copies are dropped once uploaded, so the vertex data now lives only in
        // vertex_buffer.
        this.vertex_arr = null;
        this.uv_arr = null;
        this.normal_arr = null;

        this.anis.load(this.name);
        // Set only after the buffer and the animations are loaded; it guards update, draw and
        // joint lookups.
        this.is_mesh_loaded = true;

        buffer = null;
      }
      return false;
    }
    public void draw(GraphicsContext _graphics, c_lights _lights, c_camera _camera_eye, int _texture_idx, Texture2D _shadow, c_road_theme _theme, c_mesh_poses _poses)
    {
      if (this.is_mesh_loaded)
      {
        // The whole vertex buffer is drawn with one joint's model matrix, so other joints do not
        // move vertices here. A mesh without that joint is not drawn.
        int joint_idx = this.get_joint_idx_from_id(this.sub_joint_id);
        if (joint_idx != -1)
        {

          // The renderer is global and shared by every mesh, so all of its state is set again on
          // each call, with loop_in first to select the shader and camera.
          global.renderer_model.loop_in(_graphics, _camera_eye);
          global.renderer_model.loop_set_opacity(1);
          global.renderer_model.loop_set_fog(_theme.fog_mul, _theme.fog_r, _theme.fog_g, _theme.fog_b);
          global.renderer_model.loop_set_render(_theme.min_diff, _theme.max_diff, _theme.spec_max);
          global.renderer_model.loop_set_model(_graphics, this.vertex_cnt, this.vertex_buffer);
          global.renderer_model.loop_set_textures(_graphics, this.textures.get_id_from_idx(_texture_idx), _shadow);
          global.renderer_model.loop_draw(_graphics, _poses.poses[joint_idx].model_matrix, _lights);
          global.renderer_model.loop_out();

        }
      }
    }
    public void draw_shadow(GraphicsContext _graphics, c_lights _lights, c_camera _camera_eye, int _texture_idx, c_road_theme _theme, c_mesh_poses _poses)
    {
      if (this.is_mesh_loaded)
      {
        int joint_idx = this.get_joint_idx_from_id(this.sub_joint_id);
        if (joint_idx != -1)
        {
          // The first light is passed as the camera, so the shadow pass renders the mesh from the
          // light's point of view.
          global.renderer_shadow.loop_in(_graphics, _lights.lights[0]);
          global.renderer_shadow.loop_set_model(_graphics, this.vertex_cnt, this.vertex_buffer);
          global.renderer_shadow.loop_draw(_graphics, _poses.poses[joint_idx].model_matrix);
          global.renderer_shadow.loop_out();
        }
      }
    }
    /// <summary>
    /// The vertex buffer is disposed; is_mesh_loaded is reset so the next load reads the file again.
    /// </summary>
    public void release()
    {
      if (this.vertex_buffer != null) this.vertex_buffer.Dispose();
      this.vertex_buffer = null;
      this.vertex_arr = null;
      this.normal_arr = null;
      this.uv_arr = null;
      this.textures.release();
      this.anis.release();
      this.joints.Clear();
      this.is_mesh_loaded = false;
    }
  }
}
