// Stand-in for the Steam client: a process named "steam" whose executable has config/loginusers.vdf beside it
// (made-up accounts), as UtilityTools.GetSteamIdList reads them. It does nothing but wait until it is killed.
Console.WriteLine($"steam stand-in running (pid {Environment.ProcessId})");
Thread.Sleep(Timeout.Infinite);
