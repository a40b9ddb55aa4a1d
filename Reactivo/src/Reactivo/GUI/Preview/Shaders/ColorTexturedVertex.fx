// Vertex shader for the preview quads: ColorTextureVertex in (POSITION float4, TEXCOORD float2, COLOR uint with bytes R,G,B,A), transformed by the world-view-projection matrix in b0.
cbuffer PerObject : register(b0)
{
    float4x4 worldViewProjection;
};

struct VSInput
{
    float4 position : POSITION;
    float2 tex : TEXCOORD0;
    uint color : COLOR;
};

struct PSInput
{
    float4 position : SV_POSITION;
    float2 tex : TEXCOORD0;
    float4 color : COLOR;
};

PSInput main(VSInput input)
{
    PSInput output;
    output.position = mul(input.position, worldViewProjection);
    output.tex = input.tex;
    output.color = float4(input.color & 0xFF, (input.color >> 8) & 0xFF, (input.color >> 16) & 0xFF, input.color >> 24) / 255.0;
    return output;
}
