// IxviBex: vendored engine final.vsh
