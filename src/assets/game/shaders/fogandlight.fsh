// IxviBex: vendored engine fogandlight.fsh
