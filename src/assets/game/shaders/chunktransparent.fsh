// IxviBex: vendored engine chunktransparent.fsh
uniform float wf_Intensity;
uniform int dl_count;
