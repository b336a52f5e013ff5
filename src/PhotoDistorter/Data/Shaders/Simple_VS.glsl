// Pass-through vertex shader. MainForm compiles it but links only the fragment shader, so the
// fixed-function pipeline transforms the vertices.
void main()
{
    gl_TexCoord[0] = gl_MultiTexCoord0;
    gl_FrontColor = gl_Color;
    gl_Position = ftransform();
}
