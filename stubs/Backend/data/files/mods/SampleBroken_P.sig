stand-in sig file for mod SampleBroken
