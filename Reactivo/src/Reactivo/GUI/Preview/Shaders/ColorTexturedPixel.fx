// Pixel shader for the preview quads: the texture in t0 tinted by the vertex colour, then brightness and contrast from ConstantBuffers.PerFrame in b1.
cbuffer PerFrame : register(b1)
{
    float brightness;
    float contrast;
    float2 padding0;
};

Texture2D texture0 : register(t0);
SamplerState sampler0 : register(s0);

struct PSInput
{
    float4 position : SV_POSITION;
    float2 tex : TEXCOORD0;
    float4 color : COLOR;
};

float4 main(PSInput input) : SV_TARGET
{
    float4 color = texture0.Sample(sampler0, input.tex) * input.color;
    color.rgb = color.rgb * contrast + brightness;
    return color;
}
