#version 130
// aktiv 1: the layer's texture; -1: the vertex colour (grid lines, handles, picking pass).
uniform int aktiv;
uniform int selected;
uniform sampler2D layer_texture;
uniform float alpha;
uniform int invert;
uniform float edges;
// the picked texture coordinate, and the magic lens around it (radius in image pixels)
uniform float mouse_x;
uniform float mouse_y;
uniform float magic_lens_radius;
uniform float magic_lens_alpha;

void main()
{
    if (aktiv == -1)
    {
        gl_FragColor = gl_Color;
        return;
    }

    vec2 uv = gl_TexCoord[0].st;
    vec4 color = texture2D(layer_texture, uv);
    if (invert == -1)
        color.rgb = vec3(1.0) - color.rgb;

    float a = alpha;
    // soft fade to transparent at the border, edges * 10 % of the image wide
    if (edges > 0.0)
    {
        float border = min(min(uv.x, 1.0 - uv.x), min(uv.y, 1.0 - uv.y));
        a *= smoothstep(0.0, edges * 0.1, border);
    }

    if (magic_lens_radius > 0.0)
    {
        vec2 size = vec2(textureSize(layer_texture, 0));
        if (distance(uv * size, vec2(mouse_x, mouse_y) * size) > magic_lens_radius)
            discard;
        a = magic_lens_alpha;
    }

    gl_FragColor = vec4(color.rgb, color.a * a);
}
