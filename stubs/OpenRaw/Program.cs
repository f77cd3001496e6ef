// Stand-in for openraw.exe, the studio's program that the game's Evralin logo starts: it only reports that it was started.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        string line = DateTime.Now.ToString("s") + " openraw.exe stand-in started";
        Console.WriteLine(line);
        File.AppendAllText("openraw.log", line + Environment.NewLine);
    }
}
