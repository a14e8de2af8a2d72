// IxviBex: vendored engine standard.fsh
uniform int rp_count;
uniform int cs_on;
uniform float wf_Intensity;
