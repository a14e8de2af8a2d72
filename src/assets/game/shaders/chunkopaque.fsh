// IxviBex: vendored engine chunkopaque.fsh
uniform float tl_Strength;
uniform float ox_Strength;
uniform float wf_Intensity;
uniform float specularStrength;
uniform int sm_debugBakedBlock;
