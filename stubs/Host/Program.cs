// The start: does BepInEx's and the game's part (see Scenery), then reads commands from standard input and
// prints one state line read from the world after each.
using System;
using System.Globalization;
using System.Linq;
using LazyBearTechnology;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    internal static class Program
    {
        private static void Main()
        {
            Scenery.Build();
            GameObject manager = Scenery.LoadPlugin();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "frames":
                        // Frames advance only when this command asks for them, one Engine.Frame
                        // call per frame, whereas a Unity player runs its frame loop on its own
                        // without being driven.
                        for (int frame = int.Parse(words[1]); frame > 0; frame--)
                            Engine.Frame();
                        break;
                    case "key":
                        Engine.Press(Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "mouse":
                        Engine.MoveMouse(Number(words[1]), Number(words[2]));
                        break;
                    case "walk":
                        Engine.SetAxes(Number(words[1]), Number(words[2]));
                        break;
                    case "aim":
                        Vector2 aim;
                        bool aimed = MouseAimHelper.TryGetAimDirection(MainGame.PlayerController.PhysicalBody.position, out aim);
                        Console.WriteLine("aim " + (aimed ? aim.ToString() : "none"));
                        break;
                    case "pause":
                    case "resume":
                        MainGame.IsGamePaused = words[0] == "pause";
                        break;
                    case "ui":
                        MouseAimHelper.PointerOverUI = words[1] == "on";
                        break;
                    case "scene":
                        Scenery.Build();
                        break;
                    case "quit":
                        Object.Destroy(manager);
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        continue;
                }

                Console.WriteLine(State());
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static string State()
        {
            Camera camera = CameraSystem.Instance.WorldCamera;
            PlayerController player = MainGame.PlayerController;
            Color colour = camera.backgroundColor;
            // GUI.Drawn, read here for the crosshair field, is a member of this stub's GUI with no
            // counterpart in Unity's GUI class, which keeps no record of what was drawn.
            return string.Format(
                CultureInfo.InvariantCulture,
                "camera {0} forward {1} {2} fov {3} clip {4}..{5} {6} #{7:X2}{8:X2}{9:X2} | player {10} hidden {11}"
                + " | cursor {12} visible {13} | crosshair {14} | chunks {15} | upright {16}",
                camera.transform.position,
                camera.transform.forward,
                camera.orthographic ? "orthographic" : "perspective",
                camera.fieldOfView,
                camera.nearClipPlane,
                camera.farClipPlane,
                camera.clearFlags,
                (int)Math.Round(colour.r * 255f),
                (int)Math.Round(colour.g * 255f),
                (int)Math.Round(colour.b * 255f),
                player.PhysicalBody.position,
                player.View.GetComponentsInChildren<Renderer>(true).All(item => item.forceRenderingOff),
                Cursor.lockState,
                Cursor.visible,
                GUI.Drawn.Contains("+"),
                string.Join(",", LazySingleton<ChunkManager>.Instance.Chunks.Where(item => item.activeInHierarchy).Select(item => item.name)),
                string.Join(",", Resources.FindObjectsOfTypeAll<SpriteRenderer>()
                    .Where(item => item.sharedMaterial.GetFloat("_ForceVertical") == 1f && item.sharedMaterial.IsKeywordEnabled("FORCE_VERTICAL"))
                    .Select(item => item.name)));
        }
    }
}
