// IxviBex: vendored engine final.fsh
uniform sampler2D sm_bloomTex;
uniform sampler2D vfScatterTex;
uniform int cg_enabled;
uniform float lf_Intensity;
