// IxviBex: vendored engine instanced.fsh
uniform float wf_Intensity;
uniform float specularStrength;
