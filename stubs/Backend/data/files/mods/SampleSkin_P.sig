stand-in sig file for mod SampleSkin
