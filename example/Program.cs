// The start: runs the scene at a fixed 1/60 s a frame, without sleeping, and reads one button
// click a line from standard input; after each it prints what the screen shows.
using System;
using System.Globalization;

const float FrameTime = 1f / 60f;

var scene = new GameScene();
UnityEngine.Engine.RunFrame(FrameTime);
Console.WriteLine(scene.Show());

string line;
while (!UnityEngine.Engine.QuitRequested && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.Length > 0 ? words[0] : "")
    {
        case "newgame": scene.UI.OpenNewGame(); break;
        case "menu": scene.UI.OpenMainMenu(); break;
        case "start": scene.UI.StartGame(); break;
        case "demo": scene.UI.StartGame(true); break;
        case "tutorial": scene.UI.StartTutorial(); break;
        case "quit": scene.UI.Quit(); break;
        case "wait" when words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
            for (int frame = 0; frame < Math.Round(seconds / FrameTime) && !UnityEngine.Engine.QuitRequested; frame++)
            {
                UnityEngine.Engine.RunFrame(FrameTime);
            }
            break;
        default:
            Console.WriteLine("commands: newgame, menu, start, demo, tutorial, quit, wait S");
            continue;
    }
    if (!UnityEngine.Engine.QuitRequested)
    {
        Console.WriteLine("> " + line);
        Console.WriteLine(scene.Show());
    }
}
