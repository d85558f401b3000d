using System;
using UnityEngine;

namespace VoiceChanger
{
    /// <summary>
    /// The start: builds the scene named by the first argument (portaudio, unity, loopback,
    /// capture) and runs it in the player, which takes user input from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "portaudio";
            if (!Scenes.Build(scene))
            {
                Console.Error.WriteLine("Unknown scene " + scene + "; the scenes are portaudio, unity, loopback and capture.");
                return 1;
            }

            Player.Run(Console.In);
            return 0;
        }
    }
}
