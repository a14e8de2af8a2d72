// IxviBex: vendored engine fogandlight.vsh
