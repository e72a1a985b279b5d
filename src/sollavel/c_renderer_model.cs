/*
 * Holds the shader for lit, fogged, textured models and the calls that draw one mesh with it.
 * Callers run gfx once, then for each mesh call loop_in, the loop_set_* methods and loop_draw, as
 * c_mesh_notskinned.draw does. The shader program is static, so all instances share it, while the
 * camera, vertex count and render flag belong to each instance and persist between calls.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
  public class c_renderer_model
  {
    c_camera camera_eye;

    static ShaderProgram shaderProgram;
    int vcnt;

    Matrix4 model_matrix = new Matrix4();
    Matrix4 modelviewprojection_matrix = new Matrix4();
    Matrix4 light_mvp_matrix = new Matrix4();
    Matrix4 modelview_matrix = new Matrix4();
    bool is_need_render = true;
    public void gfx()
    {
      shaderProgram = new ShaderProgram("/Application/shaders/model.cgx");
      // Binding slots 0 to 12 are the indices used by every SetUniformValue call below;
      // renumbering one side without the other breaks the uniforms.
      shaderProgram.SetUniformBinding(0, "min_diff");
      shaderProgram.SetUniformBinding(1, "max_diff");
      shaderProgram.SetUniformBinding(2, "spec_max");
      shaderProgram.SetUniformBinding(3, "opacity");
      shaderProgram.SetUniformBinding(4, "fog_mul");
      shaderProgram.SetUniformBinding(5, "fog_r");
      shaderProgram.SetUniformBinding(6, "fog_g");
      shaderProgram.SetUniformBinding(7, "fog_b");
      shaderProgram.SetUniformBinding(8, "light_mvp_matrix_1");
      shaderProgram.SetUniformBinding(9, "in_light_1");
      shaderProgram.SetUniformBinding(10, "view_matrix");
      shaderProgram.SetUniformBinding(11, "modelview_matrix");
      shaderProgram.SetUniformBinding(12, "modelviewprojection_matrix");
    }



    public void loop_in(GraphicsContext _graphics, c_camera _camera_eye)
    {
      _graphics.SetShaderProgram(shaderProgram);
      this.camera_eye = _camera_eye;
    }
    public void loop_set_textures(GraphicsContext _graphics, Texture2D _texture_1, Texture2D _texture_shadow)
    {
      _graphics.SetTexture(0, _texture_1);
      _graphics.SetTexture(1, _texture_shadow);
    }
    public void loop_set_render(float _min, float _max, float _spec)
    {
      shaderProgram.SetUniformValue(0, _min);
      shaderProgram.SetUniformValue(1, _max);
      shaderProgram.SetUniformValue(2, _spec);
    }
    /// <summary>
    /// Clamps opacity to [0, 1], so 1.4 becomes 1. A negative value becomes 0 and also turns off
    /// drawing in loop_draw until the next call with a non-negative value; exactly 0 still draws.
    /// </summary>
    public void loop_set_opacity(float _opacity)
    {
      if (_opacity > 1)
      {
        _opacity = 1;
      }
      if (_opacity < 0)
      {
        _opacity = 0;
        this.is_need_render = false;
      }
      else
      {
        this.is_need_render = true;
      }
      shaderProgram.SetUniformValue(3, _opacity);
    }
    public void loop_set_fog(float _fog_mul, float _fog_r, float _fog_g, float _fog_b)
    {
      shaderProgram.SetUniformValue(4, _fog_mul);
      shaderProgram.SetUniformValue(5, _fog_r);
      shaderProgram.SetUniformValue(6, _fog_g);
      shaderProgram.SetUniformValue(7, _fog_b);
    }
    public void loop_set_model(GraphicsContext _graphics, int _vcnt, VertexBuffer _vertex_buffer)
    {
      _graphics.SetVertexBuffer(0, _vertex_buffer);
      this.vcnt = _vcnt;
    }
    public void loop_draw(GraphicsContext _graphics, Matrix4 _model, c_lights _lights)
    {
      if (!this.is_need_render) return;

      // Products run projection * view * model. Only the first light's matrices and eye position
      // are sent to the shader.
      this.modelviewprojection_matrix = this.camera_eye.projection_matrix * this.camera_eye.view_matrix * _model;
      this.modelview_matrix = this.camera_eye.view_matrix * _model;

      this.light_mvp_matrix = _lights.lights[0].projection_matrix * _lights.lights[0].view_matrix * _model;
      shaderProgram.SetUniformValue(8, ref light_mvp_matrix);
      shaderProgram.SetUniformValue(9, ref _lights.lights[0].eye);
      shaderProgram.SetUniformValue(10, ref this.camera_eye.view_matrix);
      shaderProgram.SetUniformValue(11, ref this.modelview_matrix);
      shaderProgram.SetUniformValue(12, ref this.modelviewprojection_matrix);
      // vcnt comes from the latest loop_set_model call, which must therefore come first.
      _graphics.DrawArrays(DrawMode.Triangles, 0, this.vcnt);
    }
    public void loop_out()
    {


    }
  }

}
