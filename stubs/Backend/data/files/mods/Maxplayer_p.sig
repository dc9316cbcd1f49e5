stand-in sig file for mod Maxplayer
