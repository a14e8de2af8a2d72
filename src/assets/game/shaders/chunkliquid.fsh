// IxviBex: vendored engine chunkliquid.fsh
uniform float specularStrength;
