// The start: does the host's part of the engine. It builds the scene (Scene.Build), feeds standard input to the input
// stand-in (one line a frame) and runs the frame loop until Application.Quit.
using System;
using System.Linq;
using DalvaRen;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>--profile: game library (VRUIController, flat); --novr: NOVRUIController; else the desktop front end.
        /// --r=PATH (desktop) and -id=GUID (library) are read by the front ends themselves.</summary>
        public static int Main(string[] args)
        {
            var mode = args.Contains("--profile") ? Mode.Profile : args.Contains("--novr") ? Mode.NoVR : Mode.Rom;
            Input.reader = Console.In;
            int last = -1;
            PlayerLoopHost.afterUpdate += () =>
            {
                if (Time.frameCount % 60 != 0 || Engine.Ins == null || Engine.Ins.frameCounter == last) return;
                last = Engine.Ins.frameCounter;
                Console.WriteLine($"frame {Time.frameCount}: NES frame {last}");
            };
            Scene.Build(mode);
            PlayerLoopHost.Run();
            return 0;
        }
    }
}
