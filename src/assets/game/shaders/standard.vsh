// IxviBex: vendored engine standard.vsh
