// IxviBex: vendored engine entityanimated.vsh
