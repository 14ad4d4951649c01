// Pixel shader of BrightnessContrastGammaEffect. It does what UITool.changeColor does to a
// bitmap: each colour channel times Contrast plus (Brightness - 1), alpha times Gamma; at 1, 1, 1
// the image stays as it is.
//
// No HLSL compiler runs where this library is built, so ImageShader.fxc holds the ps_2_0 bytecode
// of the listing below, assembled by hand from the Direct3D 9 shader code format; each line's
// tokens are little-endian DWORDs in the file, in this order. A pixel shader 2.0 instruction may
// read only one constant register, so Brightness - 1 is made in r1 first.
//
//   ps_2_0                          FFFF0200
//   def c3, -1, 1, 0, 0             05000051 A00F0003 BF800000 3F800000 00000000 00000000
//   dcl t0.xy                       0200001F 80000000 B0030000
//   dcl_2d s0                       0200001F 90000000 A00F0800
//   texld r0, t0, s0                03000042 800F0000 B0E40000 A0E40800
//   mov r1, c0                      02000001 800F0001 A0E40000   r1 = Brightness
//   mad r1.x, r1.x, c3.y, c3.x      04000004 80010001 80000001 A0550003 A0000003
//                                                                r1.x = Brightness - 1
//   mad r2.xyz, r0, c1.x, r1.x      04000004 80070002 80E40000 A0000001 80000001
//                                                                rgb * Contrast + r1.x
//   mul r2.w, r0.w, c2.x            03000005 80080002 80FF0000 A0000002   a * Gamma
//   mov oC0, r2                     02000001 800F0800 80E40002
//   end                             0000FFFF

sampler2D input : register(s0);
float brightness : register(c0);
float contrast : register(c1);
float gamma : register(c2);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 color = tex2D(input, uv);
	color.rgb = color.rgb * contrast + (brightness - 1);
	color.a = color.a * gamma;
	return color;
}
