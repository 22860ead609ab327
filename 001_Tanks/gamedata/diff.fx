// Diffuse lighting with one directional light, for tiles and vehicles.
float4x4 World;
float4x4 View;
float4x4 Projection;
float4 k_d;
float4 k_a;
float4 lightDir;
texture tex;

sampler texSampler = sampler_state
{
    Texture = <tex>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
};

struct VS_OUTPUT
{
    float4 Pos : POSITION;
    float2 Tex : TEXCOORD0;
    float4 Diff : COLOR0;
};

VS_OUTPUT VS(float4 Pos : POSITION, float3 Normal : NORMAL, float2 Tex : TEXCOORD0)
{
    VS_OUTPUT Out;
    Out.Pos = mul(mul(mul(Pos, World), View), Projection);
    float3 n = normalize(mul(Normal, (float3x3)World));
    Out.Diff = k_a * 0.3 + k_d * max(0, dot(n, normalize(lightDir.xyz)));
    Out.Tex = Tex;
    return Out;
}

float4 PS(VS_OUTPUT In) : COLOR
{
    return tex2D(texSampler, In.Tex) * In.Diff;
}

technique Diffuse2
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS();
    }
}
