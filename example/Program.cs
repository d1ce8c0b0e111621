// The start: loads the plugin into the stand-in game and runs one typed command a line, each
// followed by a frame, until the input ends or the game quits.
using System.Globalization;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
using Game game = new Game(args.Length > 0 ? args[0] : "English");
string line;
while (!UnityEngine.Application.quitRequested && (line = System.Console.ReadLine()) != null)
{
    // Piped commands are echoed, so the output reads as a session.
    if (System.Console.IsInputRedirected) System.Console.WriteLine("> " + line);
    game.Run(line);
}
