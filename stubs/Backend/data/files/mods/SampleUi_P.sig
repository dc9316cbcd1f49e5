stand-in sig file for mod SampleUi
