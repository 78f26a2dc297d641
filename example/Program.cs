// The start: scene 0, its frames, and a command a line turned into a player's input (see README).
using UnityEngine;

var game = new Game();
game.Begin();
Console.WriteLine(game.Screen());
for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
    if (game.Run(line)) Console.WriteLine(game.Screen());
