// dotnet run --project player [-- SceneName]: typed commands from stdin, one a line (see GameRunner.Execute).
using System;
using Player;

var piped = Console.IsInputRedirected;
using var game = GameRunner.Start(args.Length > 0 ? args[0] : "Startup");
string line;
while (!game.Quit && (line = Console.ReadLine()) != null)
{
    if (piped) Console.WriteLine("> " + line);
    var output = game.Execute(line);
    if (output.Length > 0) Console.WriteLine(output);
}
// The run ends as a built game's process does, even while a thread still waits (the sign-in listener on its port).
Environment.Exit(0);
