// IxviBex: vendored engine chunkopaque.vsh
