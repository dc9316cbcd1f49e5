// Stand-in for the join helper "dhc" (dhc.exe + dhc.dll in the program's folder, served in dhc.zip by stubs/Backend).
// Reads "ip:port" from standard input and prints one code, without a newline, as UtilityTools.JoinGame reads it:
// 0 = bad format, 1 = the game (a DreadHunger-Win64-Shipping process) is not running, 4 = handed to the game.
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

var input = Console.ReadLine()?.Trim() ?? "";
var match = Regex.Match(input, @"^(\d{1,3}(?:\.\d{1,3}){3}):(\d{1,5})$");
string code;
if (!match.Success || !IPAddress.TryParse(match.Groups[1].Value, out _) || int.Parse(match.Groups[2].Value) is < 1 or > 65535)
    code = "0";
else if (Process.GetProcessesByName("DreadHunger-Win64-Shipping").Length == 0)
    code = "1";
else
    code = "4";
Console.Write(code);
