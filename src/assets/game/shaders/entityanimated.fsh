// IxviBex: vendored engine entityanimated.fsh
