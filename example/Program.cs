// Plays the atom scene, reading one command a line until the input ends or "quit".
using System;

AtomScene scene = new AtomScene();
Console.WriteLine(scene.Show());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine(scene.Run(line));
}
