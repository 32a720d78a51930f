// The start: builds the first scene (MainMenuV2) from the game's classes and plays it, one input line at a time.
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine($"Save folder: {Application.persistentDataPath}");
            var host = new MenuHost(Console.Out);
            host.Start();
            string line;
            while (!EngineLoop.QuitRequested && (line = Console.In.ReadLine()) != null) host.Input(line);
            host.Finish();
            return 0;
        }
    }
}
