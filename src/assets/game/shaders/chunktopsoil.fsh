// IxviBex: vendored engine chunktopsoil.fsh
uniform float ox_Strength;
uniform float wf_Intensity;
uniform float specularStrength;
uniform int sm_debugBakedBlock;
