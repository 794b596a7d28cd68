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
            // --tree=N prints the scene's objects (the names `click` takes) at frame N.
            var tree = args.FirstOrDefault(a => a.StartsWith("--tree="));
            if (tree != null) PlayerLoopHost.afterUpdate += () => { if (Time.frameCount == int.Parse(tree.Substring(7))) foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>(true)) if (t.parent == null) Dump(t, ""); };
            PlayerLoopHost.Run();
            return 0;
        }
        static void Dump(Transform t, string indent)
        {
            if (t.name.StartsWith("Tile ") || t.name.StartsWith("Shape")) return;
            Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (off)") + " [" + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
            foreach (Transform c in t) Dump(c, indent + "  ");
        }
    }
}
