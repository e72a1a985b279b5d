/*
 * Holds the shadow shader and draws a mesh's triangles with only a projection-view-model matrix.
 * gfx must run once first; c_mesh_notskinned.draw_shadow then calls loop_in with a light's camera,
 * loop_set_model and loop_draw.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
  public class c_renderer_shadow
  {
    c_camera camera_eye;

    static ShaderProgram shaderProgram;
    int vcnt;

    Matrix4 modelviewprojection_matrix = new Matrix4();

    public void gfx()
    {
      shaderProgram = new ShaderProgram("/Application/shaders/shadow.cgx");
      shaderProgram.SetUniformBinding(0, "modelviewprojection_matrix");
    }

    public void loop_in(GraphicsContext _graphics, c_camera _camera_eye)
    {
      _graphics.SetShaderProgram(shaderProgram);
      this.camera_eye = _camera_eye;
    }

    public void loop_set_model(GraphicsContext _graphics, int _vcnt, VertexBuffer _vertex_buffer)
    {
      _graphics.SetVertexBuffer(0, _vertex_buffer);
      this.vcnt = _vcnt;
    }
    public void loop_draw(GraphicsContext _graphics, Matrix4 _model)
    {
      // The camera given to loop_in, which is the light in draw_shadow, supplies the projection
      // and view.
      this.modelviewprojection_matrix = this.camera_eye.projection_matrix * this.camera_eye.view_matrix * _model;
      shaderProgram.SetUniformValue(0, ref this.modelviewprojection_matrix);
      _graphics.DrawArrays(DrawMode.Triangles, 0, this.vcnt);
    }
    public void loop_out()
    {


    }
  }

}
