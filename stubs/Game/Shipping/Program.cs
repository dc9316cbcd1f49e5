// Stand-in for the game process: its apphost is named DreadHunger-Win64-Shipping, so the program's
// Process.GetProcessesByName finds it, and MainModule.FileName is its place in the stand-in game folder
// (<game>/DreadHunger/Binaries/Win64/). It does nothing but wait until it is killed.
Console.WriteLine($"game stand-in running (pid {Environment.ProcessId})");
Thread.Sleep(Timeout.Infinite);
