/*
 * Animates a mesh by skinning it on the CPU and hands the result to shared renderers, alongside
 * small sound and music wrappers. load reads the binary file named after the mesh into joint
 * records and per-vertex position, weight, normal and uv arrays, then creates a vertex buffer and
 * loads the animations. Each update builds a local matrix per joint from animation channels,
 * chains it with its ancestors' matrices, blends every vertex and normal by its joint weights, and
 * uploads the result. draw and draw_shadow then render that buffer. Call on_create before load;
 * release lets load run again.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
	/// <summary>
	/// Until load succeeds, update, draw and draw_shadow do nothing and get_joint_idx_from_id
	/// returns -1.
	/// </summary>
	public class c_mesh_skinned
	{
		//data
		private int face_cnt;
		private int vertex_cnt;//3*face_cnt
		//vertex
		public int joint_cnt = 0;
		private float[] vertex_arr;//x,y,z
		/// <summary>
		/// Rebuilt in full from vertex_arr by every update call, with the same x,y,z layout and
		/// length.
		/// </summary>
		private float[] skinned_vertex_arr;
		private float[] normal_arr;//x,y,z
		private float[] skinned_normal_arr;
		private float[] uv_arr;//u,v
		/// <summary>
		/// Grouped by vertex: joint j's weight for vertex v sits at v*joint_cnt+j, so with 4 joints
		/// vertex 2, joint 1 is index 9.
		/// </summary>
		private float[] weight_arr; //w for each joint
		
		//status
		private bool is_mesh_loaded = false;
		//out data
		public VertexBuffer vertex_buffer;

		//sub-class
		private c_mesh_textures textures = new c_mesh_textures();
		private c_mesh_anis anis = new c_mesh_anis();

		//internal
		private string name="";
		/// <summary>
		/// joints[i] and poses[i] belong together; load adds them in pairs, so both lists share
		/// order and length.
		/// </summary>
		private List<c_mesh_joint> joints = new List<c_mesh_joint>();
		private List<c_mesh_pose> poses = new List<c_mesh_pose>();
		/// <summary>
		/// Used by update only as a temporary copy of a pose's model matrix before a parent's
		/// matrix is applied to it.
		/// </summary>
		private Matrix4 t1_matrix = Matrix4.Identity;//joint transform matrix
		/// <summary>
		/// World translation passed to both renderers; load resets it to identity and update sets
		/// it from the position whenever a joint's parent id is 0.
		/// </summary>
		private Matrix4 root_matrix = Matrix4.Identity;
	
		//for load functions
		private c_functions functions = new c_functions();

		/// <summary>
		/// Must run before load: it stores the name that load and on_size_change use, and sizes the
		/// texture and animation holders.
		/// </summary>
		public void on_create(string _name,int _textures_cnt,int _ani_cnt){
			name = _name;
			anis.on_create(_ani_cnt);
			textures.on_create(_textures_cnt);
			is_mesh_loaded=false;
		}
		
		/// <summary>
		/// _ani_idx and _frame pick the animation sample; _scale scales only the joint pivot
		/// points, not the vertices.
		/// </summary>
		public void update(long _time_difference,float _x,float _y,float _z, float _xx,float _yy,float _zz,int _ani_idx,float _frame,float _scale){
			if(is_mesh_loaded){
				//for joint
				for(int joint_idx = 0;joint_idx<joint_cnt;joint_idx++){
					c_mesh_joint joint = joints[joint_idx];
					c_mesh_pose pose = poses[joint_idx];

	                float tx, ty, tz, rx, ry, rz;
					// A joint whose parent id is 0 sets root_matrix; in both branches translation
					// defaults are 0 and rotation defaults are the pose's stored angles.
					if (joint.parent == 0) {
						root_matrix	= Matrix4.Translation(_x, _y, _z);
						tx = 0.0f;
						ty = 0.0f;
						tz = 0.0f;
						rx = pose.rx;
						ry = pose.ry;
						rz = pose.rz;
					} else {
						rx = pose.rx;
						ry = pose.ry;
						rz = pose.rz;
						tx = 0.0f;
						ty = 0.0f;
						tz = 0.0f;
					}
					// Rebuilt from identity on every call so no transform carries over from the
					// previous frame.
					pose.t1_matrix = Matrix4.Identity;
					//position T
					float tx1 = anis.get_from_idx (_ani_idx).get (joint.id, 1, _frame, tx);
					float ty1 = anis.get_from_idx (_ani_idx).get (joint.id, 2, _frame, ty);
					float tz1 = anis.get_from_idx (_ani_idx).get (joint.id, 3, _frame, tz);
					// Skipped when all three are 0, leaving identity, which is the same result a
					// zero translation would give.
					if (tx1 != 0.0f || ty1 != 0.0f || tz1 != 0.0f) {
						pose.t1_matrix = pose.t1_matrix*Matrix4.Translation(tx1, ty1, tz1);
					}
					//rotate R
					float rx1 = anis.get_from_idx (_ani_idx).get (joint.id, 4, _frame, rx);
					float ry1 = anis.get_from_idx (_ani_idx).get (joint.id, 5, _frame, ry);
					float rz1 = anis.get_from_idx (_ani_idx).get (joint.id, 6, _frame, rz);
					// The rotations are bracketed by a move to the scaled pivot (wx, wy, wz) and
					// back, so the joint turns about that point rather than the origin. Angles are
					// degrees: 90 becomes 90/180*pi, about 1.5708 radians.
					if (rx1 != 0.0f || ry1 != 0.0f || rz1 != 0.0f) {
	                    pose.t1_matrix = pose.t1_matrix * 
							Matrix4.Translation(joint.wx*_scale, joint.wy*_scale, joint.wz*_scale);
						//but we rotate axes in order (Z,Y,X) 
						if (rz1 != 0.0f)
                        	pose.t1_matrix = pose.t1_matrix * Matrix4.RotationZ((float)(rz1 / 180.0f * Math.PI));
						if (ry1 != 0.0f)
	                        pose.t1_matrix = pose.t1_matrix * Matrix4.RotationY((float)(ry1 / 180.0f * Math.PI));
						if (rx1 != 0.0f)
	                        pose.t1_matrix = pose.t1_matrix * Matrix4.RotationX((float)(rx1 / 180.0f * Math.PI));
						pose.t1_matrix = pose.t1_matrix * 
							Matrix4.Translation(-joint.wx*_scale, -joint.wy*_scale, -joint.wz*_scale);
	                }
					// model_matrix starts as the joint's own local matrix; the next loop adds its
					// ancestors.
					pose.model_matrix = pose.t1_matrix;
				}//joint_idx
				//for joints Tj*p
				for(int joint_idx=0;joint_idx<joint_cnt;joint_idx++){
					c_mesh_joint joint = joints[joint_idx];
					c_mesh_pose pose = poses[joint_idx];

					// Climbs the chain by parent id until an id matches no joint (-1), applying
					// each ancestor's local t1_matrix. For a chain C, B, A this gives C the
					// product A.t1*B.t1*C.t1. Using local rather than finished matrices makes the
					// result independent of list order; parent ids must not form a cycle or this
					// loop never ends.
					c_mesh_joint parent_joint=joint;
					while(true){
						int parent_idx = get_joint_idx_from_id(parent_joint.parent);
						if(parent_idx==-1)break;
						parent_joint = joints[parent_idx];
						t1_matrix = pose.model_matrix;
						pose.model_matrix= poses[parent_idx].t1_matrix*t1_matrix;
					}
				}//joint_idx
				//for vertices multiply by T(I)
				for(int vertex_idx=0;vertex_idx<vertex_cnt;vertex_idx++){
					// Zeroed first because each joint's contribution is added on top.
					skinned_vertex_arr[vertex_idx*3]=skinned_vertex_arr[vertex_idx*3+1]=skinned_vertex_arr[vertex_idx*3+2]=0;
					skinned_normal_arr[vertex_idx*3]=skinned_normal_arr[vertex_idx*3+1]=skinned_normal_arr[vertex_idx*3+2]=0;

					for (int joint_idx=0;joint_idx<joint_cnt;joint_idx++) {
						int w_pos = vertex_idx*joint_cnt+joint_idx;
						c_mesh_pose pose = poses[joint_idx];

						// Weights of 0.01 or less are skipped. The rest are used as stored, so a
						// vertex keeps its size only if its weights sum to about 1.
						if(weight_arr[w_pos]>0.01f){
							// Treats the vertex as a row vector (x, y, z, 1) times model_matrix,
							// so M41..M43 add the translation; with an identity matrix and weight
							// 0.5 this adds half the original x.
							skinned_vertex_arr[vertex_idx*3]   += (pose.model_matrix.M11*vertex_arr[vertex_idx*3]+
															 pose.model_matrix.M21*vertex_arr[vertex_idx*3+1]+
															 pose.model_matrix.M31*vertex_arr[vertex_idx*3+2]+
															 pose.model_matrix.M41 )* weight_arr[w_pos];
							skinned_vertex_arr[vertex_idx*3+1] += (pose.model_matrix.M12*vertex_arr[vertex_idx*3]+
															 pose.model_matrix.M22*vertex_arr[vertex_idx*3+1]+
															 pose.model_matrix.M32*vertex_arr[vertex_idx*3+2]+
															 pose.model_matrix.M42 )* weight_arr[w_pos];
							skinned_vertex_arr[vertex_idx*3+2] += (pose.model_matrix.M13*vertex_arr[vertex_idx*3]+
															 pose.model_matrix.M23*vertex_arr[vertex_idx*3+1]+
															 pose.model_matrix.M33*vertex_arr[vertex_idx*3+2]+
															 pose.model_matrix.M43 )* weight_arr[w_pos];
							// Normals go through the same matrix without its M41..M43 translation
							// row: only the joint's rotation turns them.
							skinned_normal_arr[vertex_idx*3]   += (pose.model_matrix.M11*normal_arr[vertex_idx*3]+
															 pose.model_matrix.M21*normal_arr[vertex_idx*3+1]+
															 pose.model_matrix.M31*normal_arr[vertex_idx*3+2] )* weight_arr[w_pos];
							skinned_normal_arr[vertex_idx*3+1] += (pose.model_matrix.M12*normal_arr[vertex_idx*3]+
															 pose.model_matrix.M22*normal_arr[vertex_idx*3+1]+
															 pose.model_matrix.M32*normal_arr[vertex_idx*3+2] )* weight_arr[w_pos];
							skinned_normal_arr[vertex_idx*3+2] += (pose.model_matrix.M13*normal_arr[vertex_idx*3]+
															 pose.model_matrix.M23*normal_arr[vertex_idx*3+1]+
															 pose.model_matrix.M33*normal_arr[vertex_idx*3+2] )* weight_arr[w_pos];
						}
					}//joint_idx
				}//vertex_idx
				// Stream indices follow the format order set in load: 0 position, 1 uv, 2 normal.
				vertex_buffer.SetVertices(0, skinned_vertex_arr);
				vertex_buffer.SetVertices(1, uv_arr);
				vertex_buffer.SetVertices(2, skinned_normal_arr);
			}//is_mesh_loaded
		}//update

		/// <summary>
		/// Linear search; the -1 for an unknown id or an unloaded mesh is what ends the parent walk
		/// in update.
		/// </summary>
		public int get_joint_idx_from_id(int _id){
			if(is_mesh_loaded){
				for(int idx=0;idx<joint_cnt;idx++){
						if(joints[idx].id==_id){
							return idx;			
						}
				}		
			}
			return -1;
		}

		/// <summary>
		/// Passes the mesh name stored by on_create to the texture holder.
		/// </summary>
		public void on_size_change(){
			textures.on_size_change(name);
		}

		/// <summary>
		/// Returns true only when read_bin gives null, leaving the mesh unloaded; returns false
		/// after a successful read or when already loaded, so repeated calls do no work.
		/// </summary>
		public bool load(){
			if(is_mesh_loaded==false){
				//reset
				root_matrix = Matrix4.Identity;
				joints.Clear();
				poses.Clear();

				//read archive
				byte[] buffer = functions.read_bin("mesh_"+name);
				if(buffer==null){		
					return true;
				}
				// Reading begins at byte 6; the first six bytes are not read.
				int pos = 6;
				//joint=32B
				joint_cnt = functions.get_int(buffer,pos);pos+=4;
				for(int idx=0;idx<joint_cnt;idx++){
					c_mesh_joint joint = new c_mesh_joint();
					joint.id = functions.get_int(buffer,pos);pos+=4;
					joint.parent = functions.get_int(buffer,pos);pos+=4;
					joint.wx = functions.get_float(buffer,pos);pos+=4;
					joint.wy = functions.get_float(buffer,pos);pos+=4;
					joint.wz = functions.get_float(buffer,pos);pos+=4;
					joint.tx = functions.get_float(buffer,pos);pos+=4;
					joint.ty = functions.get_float(buffer,pos);pos+=4;
					joint.tz = functions.get_float(buffer,pos);pos+=4;
					joints.Add(joint);
					c_mesh_pose pose = new c_mesh_pose();
             		// Rest angles start at 0; update passes them as the rotation defaults to the
             		// animation lookup.
             		pose.rx = pose.ry = pose.rz =0; 
					poses.Add(pose);
				}
				//face
				face_cnt = functions.get_int(buffer,pos);pos+=4;
				vertex_cnt = face_cnt*3;

				vertex_arr = new float[vertex_cnt*3];
				skinned_vertex_arr = new float[vertex_cnt*3];
				normal_arr = new float[vertex_cnt*3];
				skinned_normal_arr = new float[vertex_cnt*3];
				weight_arr = new float[vertex_cnt*joint_cnt];
				uv_arr = new float[vertex_cnt*2];
				
				// Each vertex record is 32 + 4*joint_cnt bytes (position 12, weights, normal 12,
				// uv 8), so 52 bytes with 5 joints.
				for(int vertex_idx=0;vertex_idx<vertex_cnt;vertex_idx++){
					//vertex position = 12 bytes
					vertex_arr[vertex_idx*3] = functions.get_float(buffer,pos);
					vertex_arr[vertex_idx*3+1] = functions.get_float(buffer,pos+4);
					vertex_arr[vertex_idx*3+2] = functions.get_float(buffer,pos+8);
					pos+=12;
					//vertex bone weight = joint_cnt*4 bytes
					for(int joint_idx = 0;joint_idx<joint_cnt;joint_idx++){
						weight_arr[vertex_idx*joint_cnt+joint_idx] = functions.get_float(buffer,pos);
						pos+=4;
					}
					//vertex normal = 12 bytes
					normal_arr[vertex_idx*3] = functions.get_float(buffer,pos);
					normal_arr[vertex_idx*3+1] = functions.get_float(buffer,pos+4);
					normal_arr[vertex_idx*3+2] = functions.get_float(buffer,pos+8);
					pos+=12;
					//vertex uv = 8 bytes
					uv_arr[vertex_idx*2] = functions.get_float(buffer,pos);
					uv_arr[vertex_idx*2+1] = functions.get_float(buffer,pos+4);
					pos+=8;
				}
				// The buffer is not filled here; the first update call uploads its data.
				vertex_buffer = new VertexBuffer(vertex_cnt, 
					new VertexFormat[] {VertexFormat.Float3, VertexFormat.Float2, VertexFormat.Float3});
				// Animations load under the same name, and only after that is the mesh marked
				// loaded.
				anis.load (name);
				is_mesh_loaded = true;
				buffer = null;
			}//is_mesh_loaded
			return false;
		}//load

		/// <summary>
		/// Uses root_matrix as the world matrix because joint motion is already in the vertex
		/// buffer from update; the loop_in through loop_out calls run in this order on the shared
		/// renderer.
		/// </summary>
		public void draw(GraphicsContext _graphics, c_lights _lights,
			c_camera _camera_eye, int _texture_idx, Texture2D _shadow, c_road_theme _theme){
			if(is_mesh_loaded){
				global.renderer_model.loop_in(_graphics, _camera_eye);
				global.renderer_model.loop_set_opacity(1.0f);
                global.renderer_model.loop_set_fog(_theme.fog_mul, _theme.fog_r, _theme.fog_g, _theme.fog_b);
				global.renderer_model.loop_set_render(_theme.min_diff, _theme.max_diff, _theme.spec_max);
				global.renderer_model.loop_set_model(_graphics, vertex_cnt, vertex_buffer);
				// _texture_idx picks one of the textures sized in on_create.
				global.renderer_model.loop_set_textures(_graphics, textures.get_id_from_idx (_texture_idx), _shadow);
				global.renderer_model.loop_draw(_graphics, root_matrix, _lights);
				global.renderer_model.loop_out();
			}
		}

		/// <summary>
		/// Renders from lights[0] alone, with the same skinned buffer and root_matrix as draw.
		/// </summary>
		public void draw_shadow(GraphicsContext _graphics, c_lights _lights,
			c_camera _camera_eye, int _texture_idx, c_road_theme _theme){
			if(is_mesh_loaded){
				global.renderer_shadow.loop_in(_graphics, _lights.lights[0]);
				global.renderer_shadow.loop_set_model(_graphics, vertex_cnt, vertex_buffer);
				global.renderer_shadow.loop_draw(_graphics, root_matrix);
				global.renderer_shadow.loop_out();
			}
		}

		/// <summary>
		/// The vertex buffer is disposed; clearing is_mesh_loaded lets a later load read the file again.
		/// </summary>
		public void release(){
			// joint_cnt, poses and weight_arr are kept; load resets or reallocates each before
			// use.
			if(vertex_buffer!=null)vertex_buffer.Dispose();
			vertex_buffer=null;
			vertex_arr =null;
			normal_arr =null;
			uv_arr = null;
			skinned_vertex_arr =null;
			skinned_normal_arr =null;
			textures.release();
			anis.release();
			joints.Clear();
			is_mesh_loaded=false;
		}
	}//c_mesh_skinned

	/// <summary>
	/// Wraps one WAV file from /Application/sound and its player; on_create must run before any
	/// other call.
	/// </summary>
	public class c_sfx
	{
		private Sce.PlayStation.Core.Audio.Sound sound;
		private Sce.PlayStation.Core.Audio.SoundPlayer sound_player;
		/// <summary>
		/// Last rate applied, so rate can skip changes of 0.01 or less.
		/// </summary>
		float old_rate;
		
		public void on_create(string _name){
			sound = new Sce.PlayStation.Core.Audio.Sound("/Application/sound/"+_name+".wav");
			sound_player = sound.CreatePlayer();
		}
		
		public void play(){		
			sound_player.Play();
		}

		/// <summary>
		/// Volume and rate are set before looping starts, and the rate is recorded for later rate
		/// calls.
		/// </summary>
		public void loop(float _volume,float _rate){
			sound_player.Volume = _volume;
			sound_player.PlaybackRate = _rate;
			sound_player.Loop = true;
			sound_player.Play();
			old_rate = _rate;
		}

		//optimization not needed because only one loop per time
		public void rate(float _rate){
			// Compares magnitudes, so a sign change of equal size is not applied. From 1.00, a new
			// 1.005 is skipped and a new 1.02 is applied.
			if(Math.Abs(Math.Abs(old_rate)-Math.Abs(_rate))>0.01f){
				sound_player.PlaybackRate = _rate;  
				old_rate = _rate;
			}
		}

		public void stop(){
			sound_player.Stop();  
		}

		/// <summary>
		/// The player is disposed before the sound it was created from.
		/// </summary>
		public void release(){
            sound_player.Dispose();
            sound.Dispose();
        }
	}//c_sfx

	/// <summary>
	/// Wraps one MP3 background track whose player loops.
	/// </summary>
	public class c_music
	{
		private Sce.PlayStation.Core.Audio.Bgm bgm;
        private Sce.PlayStation.Core.Audio.BgmPlayer bgmPlayer;
		
		public void on_create(string _name){
			bgm = new Sce.PlayStation.Core.Audio.Bgm("/Application/sound/"+_name+".mp3");
			bgmPlayer = bgm.CreatePlayer();
			bgmPlayer.Loop = true;
		}
		
		public void play_audio(){
			// Each control call is skipped when the saved music_mode reads 0; 1 is passed as get's
			// default.
			if(global.global_save.get("music_mode",1)==0)return;
			bgmPlayer.Play();
		}
		
		public void pause_audio(){
			if(global.global_save.get("music_mode",1)==0)return;
			bgmPlayer.Pause();
		}

		public void resume_audio(){
			if(global.global_save.get("music_mode",1)==0)return;
			bgmPlayer.Resume();
		}

		public void stop_audio(){
			if(global.global_save.get("music_mode",1)==0)return;
			bgmPlayer.Stop();
		}

		/// <summary>
		/// Disposal is not gated by music_mode, unlike the control calls.
		/// </summary>
		public void release(){
            bgmPlayer.Dispose();
            bgm.Dispose();
        }
	}//c_music
}
