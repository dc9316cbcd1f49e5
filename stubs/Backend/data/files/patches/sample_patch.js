// stand-in patch script (served by stubs/Backend); does nothing
