// Stand-in for the phone: starts the app's launcher activity, then runs the commands read from standard
// input, one a line, printing the screen after each (DESIGN.md §3).
using System;
using DrateRix.Stubs;

Console.Write(Phone.Start());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0)
        continue;
    var screen = Phone.Run(line);
    if (screen == null)
        break;
    Console.Write(screen);
}
