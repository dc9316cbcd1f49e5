stand-in sig file for mod SampleWeapon
