// The start: builds the scene and starts it as Unity would, then plays the commands typed on standard
// input, one a line ("click NAME", "slide V" with V from 0 to 1), printing the screen after the first
// frame and after each command. The game's log goes to standard error.
using System;
using System.Globalization;

var scene = new Scene();
scene.Start();
Console.WriteLine(scene.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.StartsWith("click "))
    {
        scene.Click(line.Substring(6).Trim());
    }
    else if (line.StartsWith("slide "))
    {
        scene.Slide(float.Parse(line.Substring(6), CultureInfo.InvariantCulture));
    }
    Console.WriteLine();
    Console.WriteLine("> " + line);
    Console.WriteLine(scene.Screen());
}
