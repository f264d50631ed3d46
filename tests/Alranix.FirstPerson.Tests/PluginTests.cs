using System;
using System.IO;
using System.Linq;
using BepInEx;
using Host;
using LazyBearTechnology;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alranix.FirstPerson.Tests
{
    // Each test builds the host's scene, loads Plugin as the host does and drives frames through the engine stand-in.
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// The colour the tests expect when no valid HorizonColor setting exists. It is both the
        /// default and the fallback for text that does not parse, with alpha 1, and it is compared
        /// exactly.
        /// </summary>
        private static readonly Color Horizon = new Color(54f / 255f, 67f / 255f, 86f / 255f, 1f);
        /// <summary>
        /// A fresh folder for each test instance, so each plugin writes and reads its own settings
        /// file. Dispose deletes it, which throws if it is missing, so every test must load the
        /// plugin at least once.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "alranix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The manager object from the last Load; destroying it is how a test unloads the plugin.
        /// </summary>
        private GameObject manager;

        /// <summary>
        /// xUnit builds a new instance for each test, so the config path is set and the scene
        /// rebuilt before any Load. The plugin reads its settings from that path when it loads.
        /// </summary>
        public PluginTests()
        {
            Paths.ConfigPath = this.folder;
            Scenery.Build();
        }

        /// <summary>
        /// Looked up on every use rather than stored, so after Scenery.Build these give the new
        /// scene's objects.
        /// </summary>
        private static Camera Camera => CameraSystem.Instance.WorldCamera;

        private static PlayerController Player => MainGame.PlayerController;

        /// <summary>
        /// Single throws on zero or several services, so each use also checks that exactly one
        /// exists.
        /// </summary>
        private static FirstPersonService Service => Resources.FindObjectsOfTypeAll<FirstPersonService>().Single();

        private string SettingsPath => Path.Combine(this.folder, Plugin.Identifier + ".cfg");

        public void Dispose()
        {
            // Input axes and the UI flag are static and would otherwise carry into the next test.
            this.Unload();
            Engine.SetAxes(0f, 0f);
            MouseAimHelper.PointerOverUI = false;
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void SettingsAreWrittenReadAndClampedAndUnloadingRestores()
        {
            this.Load();
            // Loading with no file makes the plugin write its defaults in BepInEx's layout:
            // description, default and range lines, each ending in \n.
            string text = File.ReadAllText(this.SettingsPath);
            Assert.Contains("## Vertical field of view.\n# Default value: 70\n# Acceptable value range: From 45 to 100\nFieldOfView = 70", text);
            Assert.Contains("ToggleViewKey = Insert", text);
            this.Unload();

            // 300 is above the 100 maximum and must be clamped. The EyeHeight replacement needs
            // the exact default text, or Replace changes nothing and the position check fails.
            File.WriteAllText(this.SettingsPath, text.Replace("FieldOfView = 70", "FieldOfView = 300").Replace("EyeHeight = 0.8", "EyeHeight = 1.5"));
            this.Load();
            Frames(1);
            Assert.Equal(100f, Camera.fieldOfView);
            // The eye height is added to the body at (2, 0, 3), giving (2, 1.5, 3).
            AssertNear(new Vector3(2f, 1.5f, 3f), Camera.transform.position);

            this.Unload();
            // Checked with no frame in between, so destroying the manager gives the game's
            // orthographic view back at once.
            Assert.True(Camera.orthographic);
            Engine.SetAxes(0f, 1f);
            Frames(30);
            // With the plugin gone, Vertical 1 walks along world +z again, and 1.5 units in 30
            // frames take z from 3 to 4.5.
            AssertNear(new Vector3(2f, 0f, 4.5f), Player.PhysicalBody.position);
        }

        [Fact]
        public void ViewTakesThePlayersEyesAndHoldsAgainstTheGamesCamera()
        {
            // The chunk manager is inactive, so its own LateUpdate culling never runs here.
            LazySingleton<ChunkManager>.Instance.gameObject.SetActive(false);
            this.Load();
            Frames(1);
            Engine.SetAxes(1f, 0f);
            // Facing (1, 0) starts the view at yaw 90, looking along +x. Sideways walking must
            // leave that forward in place while the camera follows the body at the default 0.8 eye
            // height.
            Frames(10);
            Assert.False(Camera.orthographic);
            AssertNear(Player.PhysicalBody.position + new Vector3(0f, 0.8f, 0f), Camera.transform.position);
            AssertNear(new Vector3(1f, 0f, 0f), Camera.transform.forward);
            Assert.Equal(70f, Camera.fieldOfView);
            Assert.Equal(0.035f, Camera.nearClipPlane);
            Assert.Equal(50f, Camera.farClipPlane);
            Assert.Equal(CameraClearFlags.SolidColor, Camera.clearFlags);
            Assert.Equal(Horizon, Camera.backgroundColor);
            // The player's own renderers are hidden through forceRenderingOff; passing true also
            // takes inactive children.
            Assert.All(Player.View.GetComponentsInChildren<Renderer>(true), item => Assert.True(item.forceRenderingOff));
        }

        [Fact]
        public void HorizonColourIsReadOrFallsBack()
        {
            // Load with text writes a partial settings file before the plugin reads it; #FF0000
            // must give pure red with alpha 1.
            this.Load("[View]\nHorizonColor = #FF0000");
            Frames(1);
            Assert.Equal(new Color(1f, 0f, 0f, 1f), Camera.backgroundColor);
            this.Unload();
            // Text that does not parse as a colour must fall back to Horizon rather than break the
            // load.
            this.Load("[View]\nHorizonColor = nonsense");
            Frames(1);
            Assert.Equal(Horizon, Camera.backgroundColor);
        }

        [Fact]
        public void ToggleKeyPauseAndSceneLoadGiveTheGamesViewBack()
        {
            // The game's camera values are kept before loading so the toggle can be checked
            // exactly. The 60 and 0.3 below are the camera's own defaults, because Scenery never
            // sets them.
            Camera camera = Camera;
            Vector3 position = camera.transform.localPosition;
            Quaternion rotation = camera.transform.localRotation;
            Color colour = camera.backgroundColor;
            this.Load();
            Frames(1);
            // Insert is the default ToggleViewKey written to the settings file.
            Engine.Press(KeyCode.Insert);
            Frames(1);
            Assert.True(camera.orthographic);
            Assert.Equal(60f, camera.fieldOfView);
            Assert.Equal(0.3f, camera.nearClipPlane);
            Assert.Equal(200f, camera.farClipPlane);
            Assert.Equal(CameraClearFlags.Depth, camera.clearFlags);
            Assert.Equal(colour, camera.backgroundColor);
            Assert.Equal(position, camera.transform.localPosition);
            Assert.Equal(rotation, camera.transform.localRotation);
            Assert.All(Player.View.GetComponentsInChildren<Renderer>(true), item => Assert.False(item.forceRenderingOff));

            Engine.Press(KeyCode.Insert);
            Frames(1);
            Assert.False(camera.orthographic);
            // Pausing hands the view back for as long as IsGamePaused is set, and the frame after
            // resuming takes it again.
            MainGame.IsGamePaused = true;
            Frames(1);
            Assert.True(camera.orthographic);
            MainGame.IsGamePaused = false;
            Frames(1);
            Assert.False(camera.orthographic);

            // A rebuilt scene drops the plugin's state at once, and the next frame takes the new
            // camera. The Camera property reads that new camera, not the local kept above.
            Scenery.Build();
            Assert.False(Service.IsActive);
            Frames(1);
            Assert.True(Service.IsActive);
            Assert.False(Camera.orthographic);
        }

        [Fact]
        public void MouseTurnsTheViewAndF7GivesTheCursorBack()
        {
            this.Load();
            Frames(1);
            // Taking the view locks and hides the cursor and draws a + crosshair.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
            Assert.Contains("+", GUI.Drawn);
            Engine.MoveMouse(10f, 5f);
            Frames(1);
            // 10 units right turn yaw from 90 to 110, and 5 up turn pitch from 0 to -10, since a
            // negative x rotation looks up.
            Assert.Equal(110f, Service.Yaw, 3);
            Assert.Equal(-10f, Service.Pitch, 3);
            AssertNear(Quaternion.Euler(-10f, 110f, 0f) * Vector3.forward, Camera.transform.forward);

            // F7 frees the cursor and stops mouse turning, so a further move leaves yaw at 110.
            Engine.Press(KeyCode.F7);
            Frames(1);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Engine.MoveMouse(10f, 0f);
            Frames(1);
            Assert.Equal(110f, Service.Yaw, 3);
        }

        [Fact]
        public void PitchIsClampedAndYawWrapped()
        {
            this.Load();
            Frames(1);
            // 150 units turn yaw by 300 to 390, which wraps to 30. 50 units up would give pitch
            // -100, which is clamped to -70.
            Engine.MoveMouse(150f, 50f);
            Frames(1);
            Assert.Equal(30f, Service.Yaw, 3);
            Assert.Equal(-70f, Service.Pitch, 3);
        }

        [Fact]
        public void NothingIsCapturedOverTheInterface()
        {
            this.Load();
            // The flag is set before the first frame, so the cursor is never locked, no crosshair
            // is drawn and yaw keeps its starting 90.
            MouseAimHelper.PointerOverUI = true;
            Frames(1);
            Engine.MoveMouse(10f, 0f);
            Frames(1);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.Empty(GUI.Drawn);
            Assert.Equal(90f, Service.Yaw, 3);
        }

        [Fact]
        public void WalkingForwardFollowsTheView()
        {
            this.Load();
            Frames(1);
            Engine.SetAxes(0f, 1f);
            Frames(30);
            // At yaw 90, Vertical 1 walks along +x instead of +z, and the same 1.5 units in 30
            // frames take x from 2 to 3.5.
            AssertNear(new Vector3(3.5f, 0f, 3f), Player.PhysicalBody.position);
        }

        [Fact]
        public void AimFromThePlayerFollowsTheView()
        {
            this.Load();
            Frames(1);
            // 45 units turn yaw from 90 to 180, facing -z, so the aim from the player's body must
            // be (0, -1).
            Engine.MoveMouse(45f, 0f);
            Frames(1);
            Vector2 aim;
            Assert.True(MouseAimHelper.TryGetAimDirection(Player.PhysicalBody.position, out aim));
            Assert.Equal(0f, aim.x, 3);
            Assert.Equal(-1f, aim.y, 3);
        }

        [Fact]
        public void InputAndAimOutsideTheirScopeAreTheGames()
        {
            Vector3 origin = new Vector3(9f, 0f, 9f);
            Vector2 before;
            // The game's answer is taken before loading, for a point that is not the player's
            // body.
            bool aimedBefore = MouseAimHelper.TryGetAimDirection(origin, out before);
            this.Load();
            Frames(1);
            Engine.SetAxes(0f, 1f);
            // Read directly, outside the player state's FixedUpdate, the direction must stay the
            // raw axes.
            Assert.Equal(new Vector2(0f, 1f), LazyInput.GetDirection());
            Vector2 after;
            Assert.Equal(aimedBefore, MouseAimHelper.TryGetAimDirection(origin, out after));
            Assert.Equal(before, after);
        }

        [Fact]
        public void ChunkCullingUsesTheFirstPersonCamera()
        {
            ChunkManager chunks = LazySingleton<ChunkManager>.Instance;
            chunks.gameObject.SetActive(false);
            this.Load();
            Frames(1);
            // With the ChunkManager inactive, the plugin drives culling with a far clip of 50
            // (2500 squared) from the eye at (2, 0.8, 3). The near chunk is 85.64 away squared and
            // the far one about 11454.
            Assert.True(chunks.Chunks[0].activeInHierarchy);
            Assert.False(chunks.Chunks[1].activeInHierarchy);
            Camera.farClipPlane = 200f;
            // Against 200 (40000 squared) the stub's own loop would show the far chunk. Staying
            // hidden means this call still culls at the first-person range.
            chunks.TryProcessChunkVisibility();
            Assert.False(chunks.Chunks[1].activeInHierarchy);
        }

        [Fact]
        public void UprightSpritesAreConvertedAndRestored()
        {
            SpriteRenderer[] sprites = { Sprite("Gravestone"), Sprite("Tree") };
            Material original = sprites[0].sharedMaterial;
            this.Load();
            Frames(1);
            Assert.All(sprites, item => Assert.True(Upright(item)));
            // Each converted sprite gets its own material copy, while the shared original keeps
            // _ForceVertical at 0.
            Assert.NotSame(original, sprites[0].sharedMaterial);
            Assert.Equal(0f, original.GetFloat("_ForceVertical"));
            Material copy = sprites[1].sharedMaterial;
            Object.Destroy(sprites[1].gameObject);
            // Within 121 frames the destroyed tree's copy must itself be destroyed and dropped
            // from the count; == null is Unity's check for a destroyed object.
            Frames(121);
            Assert.True(copy == null);
            Assert.Equal(1, Service.ConvertedCount);
            Engine.Press(KeyCode.Insert);
            Frames(1);
            // Leaving the view puts the original shared material back.
            Assert.Same(original, sprites[0].sharedMaterial);
        }

        [Fact]
        public void SpritesOutsideTheRulesAreLeftAlone()
        {
            this.Load();
            Frames(1);
            // In Scenery, each of these carries one trait the conversion skips. The traits are a
            // ground_ sprite name, a flat rotation, layer 5, a Canvas parent, another shader, a
            // spot 200 units out, or being part of the player's view.
            foreach (string name in new[] { "Grass", "Rug", "Icon", "Sign", "Lamp", "Tower", "Player Body", "Player Head" })
                Assert.False(Upright(Sprite(name)), name);
            Assert.Equal(2, Service.ConvertedCount);
        }

        private static void Frames(int count)
        {
            for (int frame = 0; frame < count; frame++)
                Engine.Frame();
        }

        /// <summary>
        /// Single fails on a missing or repeated name, so sprite names must stay unique in the
        /// scene.
        /// </summary>
        private static SpriteRenderer Sprite(string name) =>
            Resources.FindObjectsOfTypeAll<SpriteRenderer>().Single(item => item.name == name);

        /// <summary>
        /// Both the float and the keyword must be set for a sprite to count as upright.
        /// </summary>
        private static bool Upright(SpriteRenderer renderer) =>
            renderer.sharedMaterial.GetFloat("_ForceVertical") == 1f && renderer.sharedMaterial.IsKeywordEnabled("FORCE_VERTICAL");

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // A squared distance under 1E-04 means within 0.01 units.
            Assert.True((expected - actual).sqrMagnitude < 1E-04f, "expected " + expected + ", was " + actual);
        }

        private void Load(string settings = null)
        {
            if (settings != null)
            {
                // The text is written before the manager exists, so the plugin reads it instead of
                // writing defaults. The folder must be created here because nothing has saved into
                // it yet.
                Directory.CreateDirectory(this.folder);
                File.WriteAllText(this.SettingsPath, settings);
            }
            this.manager = Scenery.LoadPlugin();
        }

        private void Unload()
        {
            // Skipped when no plugin was ever loaded.
            if (this.manager != null)
                Object.Destroy(this.manager);
        }
    }
}
