/*
 * Binds the plugin's BepInEx config entries. Enabled and MouseLook are read only once, when the
 * service initializes; the other entries are read through Value each time they are used. The range
 * validators make BepInEx keep numeric values inside the given bounds, while HorizonColor has no
 * validator and relies on the fallback in the view.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Alranix.FirstPerson
{
    internal sealed class ViewSettings
    {
        public readonly ConfigEntry<bool> Enabled;
        public readonly ConfigEntry<float> FieldOfView;
        public readonly ConfigEntry<float> EyeHeight;
        public readonly ConfigEntry<float> MouseSensitivity;
        public readonly ConfigEntry<bool> MouseLook;
        public readonly ConfigEntry<string> HorizonColor;
        public readonly ConfigEntry<KeyboardShortcut> ToggleViewKey;
        public readonly ConfigEntry<float> ViewDistance;

        public ViewSettings(ConfigFile config)
        {
            this.Enabled = config.Bind(
                "General",
                "Enabled",
                true,
                "Enable the first-person view on startup during free gameplay.");
            // Applied directly to Camera.fieldOfView, in degrees.
            this.FieldOfView = config.Bind(
                "View",
                "FieldOfView",
                70f,
                new ConfigDescription("Vertical field of view.", new AcceptableValueRange<float>(45f, 100f)));
            // Used as the far clip plane of the first-person camera.
            this.ViewDistance = config.Bind(
                "View",
                "ViewDistance",
                50f,
                new ConfigDescription(
                    "First-person draw distance in world units.",
                    new AcceptableValueRange<float>(15f, 120f)));
            // Added to the physical body's position along world up.
            this.EyeHeight = config.Bind(
                "View",
                "EyeHeight",
                0.8f,
                new ConfigDescription(
                    "Camera height above the physical player position.",
                    new AcceptableValueRange<float>(0.2f, 2.5f)));
            // Parsed with ColorUtility.TryParseHtmlString; a failed parse uses a built-in color
            // equal to this default.
            this.HorizonColor = config.Bind(
                "View",
                "HorizonColor",
                "#364356",
                "Solid horizon color in hexadecimal RGB notation.");
            // Multiplies the raw mouse axis each frame, e.g. 2 × an axis of 3 adds 6° of yaw.
            this.MouseSensitivity = config.Bind(
                "Controls",
                "MouseSensitivity",
                2f,
                new ConfigDescription(
                    "Mouse look sensitivity.",
                    new AcceptableValueRange<float>(0.1f, 8f)));
            // Only sets the initial state; F7 flips it at runtime without writing back to the
            // config.
            this.MouseLook = config.Bind(
                "Controls",
                "MouseLook",
                true,
                "Capture the mouse during free gameplay. F7 releases or captures it.");
            // Checked only while gameplay is ready and the window has focus.
            this.ToggleViewKey = config.Bind(
                "Controls",
                "ToggleViewKey",
                new KeyboardShortcut(KeyCode.Insert),
                "Toggle first-person and the original view. Default: Insert.");
        }
    }
}
