// IxviBex: vendored engine chunktopsoil.vsh
