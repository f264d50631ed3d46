/*
 * Turns the game's world camera into a first-person camera while gameplay is ready and the view is
 * toggled on, and restores the native view otherwise. Initialize must run first. It reads the
 * settings, creates the sprite world and installs the movement and visibility bridges, which read
 * this component's active state and yaw through callbacks. Each frame, Update handles the toggle
 * keys, rebuilds the FirstPersonView when the player or camera changes and adds mouse input to yaw
 * and pitch. LateUpdate then applies the view to the camera and synchronises the sprite world. An
 * exception in these steps goes to Fail, which restores the native view and stops all further
 * processing.
 */
using System;
using BepInEx.Logging;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.FirstPerson
{
    /// <summary>
    /// Order 32000 makes Update and LateUpdate run after scripts with lower or default order, so
    /// camera changes made here come after theirs in the same frame.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    internal sealed class FirstPersonService : MonoBehaviour
    {
        private ViewSettings settings;
        private ManualLogSource log;
        private NativeMovementBridge movement;
        private NativeVisibilityBridge visibility;
        private SpriteWorld world;
        private FirstPersonView view;
        private PlayerController player;
        private Camera camera;
        /// <summary>
        /// False until Initialize succeeds, and again after Fail or Shutdown; Update and LateUpdate
        /// do nothing while it is false.
        /// </summary>
        private bool running;
        /// <summary>
        /// Set from config at Initialize, then flipped by the toggle key.
        /// </summary>
        private bool enabledView;
        /// <summary>
        /// Set from config at Initialize, then flipped by F7.
        /// </summary>
        private bool lookEnabled;
        /// <summary>
        /// True only while this component has locked the cursor; the two fields below hold the
        /// cursor state to restore when it lets go.
        /// </summary>
        private bool ownsCursor;
        private CursorLockMode originalCursorLock;
        private bool originalCursorVisible;
        /// <summary>
        /// Degrees, kept in [0, 360) by Mathf.Repeat.
        /// </summary>
        private float yaw;
        /// <summary>
        /// Degrees, clamped to [-70, 70].
        /// </summary>
        private float pitch;

        internal bool IsActive => this.view != null && this.running;

        internal float Yaw => this.yaw;

        internal float Pitch => this.pitch;

        internal int ConvertedCount => this.world == null ? 0 : this.world.ConvertedCount;

        public void Initialize(ViewSettings configuration, ManualLogSource logger)
        {
            try
            {
                this.settings = configuration;
                this.log = logger;
                this.enabledView = this.settings.Enabled.Value;
                this.lookEnabled = this.settings.MouseLook.Value;
                this.world = new SpriteWorld();
                // The bridges get callbacks rather than values, so each call they make sees the
                // current active state and yaw.
                this.movement = new NativeMovementBridge(
                    () => this.IsActive,
                    () => this.yaw);
                this.visibility = new NativeVisibilityBridge(
                    () => this.IsActive && GameBridge.IsGameplayReady(this.player),
                    this.PrepareVisibility);
                SceneManager.sceneLoaded += this.OnSceneLoaded;
                this.running = true;
            }
            catch
            {
                // Undoes whatever was set up before the failure, e.g. removes the movement patches
                // and clears their static slot if the visibility bridge throws, then rethrows.
                this.Shutdown();
                throw;
            }
        }

        private void Update()
        {
            if (!this.running)
                return;

            try
            {
                PlayerController current;
                Camera camera;
                bool ready = GameBridge.TryGetPlayer(out current, out camera) && GameBridge.IsGameplayReady(current);
                // Toggles are ignored while gameplay isn't ready or the window is unfocused, so
                // key presses in menus do not flip them.
                if (ready && Application.isFocused && this.settings.ToggleViewKey.Value.IsDown())
                    this.enabledView = !this.enabledView;

                if (ready && Application.isFocused && Input.GetKeyDown(KeyCode.F7))
                    this.lookEnabled = !this.lookEnabled;

                // The toggle flags survive here; only the camera changes are torn down until
                // gameplay is ready and the view is on again.
                if (!ready || !this.enabledView)
                {
                    this.ReleaseView();
                    return;
                }

                // Rebuilds when the player changed, no view exists, or the view belongs to another
                // camera or was disposed.
                if (this.player != current || this.view == null || !this.view.Matches(camera))
                {
                    // Releasing first restores the camera before the new FirstPersonView snapshots
                    // it, so the snapshot holds the native settings and not first-person ones.
                    this.ReleaseView();
                    this.player = current;
                    this.camera = camera;
                    Vector2 aim = current.View.GetAnimationDirection();
                    // Atan2(x, y) measures from +y toward +x: aim (0,1) gives 0°, aim (1,0) gives
                    // 90°. A near-zero aim falls back to 0°.
                    this.yaw = aim.sqrMagnitude > 0.001f ? Mathf.Atan2(aim.x, aim.y) * Mathf.Rad2Deg : 0f;
                    this.pitch = 0f;
                    this.view = new FirstPersonView(camera);
                }

                bool captureCursor = this.lookEnabled && Application.isFocused && GameBridge.CanLook(this.player);
                this.SetCursorCapture(captureCursor);
                if (captureCursor)
                {
                    this.yaw = Mathf.Repeat(
                        this.yaw + Input.GetAxisRaw("Mouse X") * this.settings.MouseSensitivity.Value,
                        360f);
                    // Mouse Y is subtracted because a positive X rotation in Quaternion.Euler
                    // tilts the camera down, so moving the mouse up looks up.
                    this.pitch = Mathf.Clamp(
                        this.pitch - Input.GetAxisRaw("Mouse Y") * this.settings.MouseSensitivity.Value,
                        -70f,
                        70f);
                }
            }
            catch (Exception error)
            {
                this.Fail(error);
            }
        }

        private void LateUpdate()
        {
            if (!this.running || this.view == null)
                return;

            try
            {
                // Gameplay readiness is checked again here, so a state change after Update still
                // releases the view before the camera is moved.
                if (!GameBridge.IsGameplayReady(this.player))
                {
                    this.ReleaseView();
                    return;
                }

                // The camera is positioned first, so the sprite world synchronises against this
                // frame's camera pose.
                this.view.Apply(this.player, this.yaw, this.pitch, this.settings);
                this.world.Synchronize(this.camera, this.player);
                this.SetCursorCapture(this.lookEnabled && Application.isFocused && GameBridge.CanLook(this.player));
            }
            catch (Exception error)
            {
                this.Fail(error);
            }
        }

        private void OnGUI()
        {
            if (!this.IsActive || !GameBridge.CanLook(this.player))
                return;

            // The 20×20 label sits 4 px left of screen centre so the "+" glyph lands near the
            // middle, e.g. at (956, 530) on a 1920×1080 screen.
            const float size = 20f;
            GUI.Label(
                new Rect(Screen.width * 0.5f - 4f, Screen.height * 0.5f - size * 0.5f, size, size),
                "+");
        }

        /// <summary>
        /// Callback for the visibility bridge. It only reapplies the camera pose and projection,
        /// not the renderer hiding, and routes errors to Fail.
        /// </summary>
        private void PrepareVisibility()
        {
            try
            {
                if (this.view != null)
                    this.view.PrepareCamera(this.player, this.yaw, this.pitch, this.settings);
            }
            catch (Exception error)
            {
                this.Fail(error);
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            this.ReleaseView();
            if (this.world != null)
                this.world.Refresh();
        }

        /// <summary>
        /// The original cursor state is captured only on the first capture, so repeated calls while
        /// locked don't overwrite it with the locked state; releasing restores it only if it was
        /// captured.
        /// </summary>
        private void SetCursorCapture(bool capture)
        {
            if (capture)
            {
                if (!this.ownsCursor)
                {
                    this.originalCursorLock = Cursor.lockState;
                    this.originalCursorVisible = Cursor.visible;
                    this.ownsCursor = true;
                }

                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                return;
            }

            if (this.ownsCursor)
            {
                Cursor.lockState = this.originalCursorLock;
                Cursor.visible = this.originalCursorVisible;
                this.ownsCursor = false;
            }
        }

        /// <summary>
        /// Each step checks for null, so this can run repeatedly and on a partly built state.
        /// </summary>
        private void ReleaseView()
        {
            this.SetCursorCapture(false);
            if (this.view != null)
            {
                this.view.Dispose();
                this.view = null;
            }

            if (this.world != null)
                this.world.Refresh();

            this.player = null;
            this.camera = null;
        }

        /// <summary>
        /// Leaves the scene subscription and sprite world in place but clears running, which stops
        /// Update and LateUpdate, and disposes both bridges so the game patches are removed.
        /// </summary>
        private void Fail(Exception error)
        {
            this.ReleaseView();
            this.running = false;
            if (this.visibility != null)
            {
                this.visibility.Dispose();
                this.visibility = null;
            }
            if (this.movement != null)
            {
                this.movement.Dispose();
                this.movement = null;
            }

            this.log.LogError("First-person rendering stopped and the native view was restored: " + error);
        }

        /// <summary>
        /// Works on a partly initialised component, as the Initialize catch needs, because each
        /// disposal checks for null first.
        /// </summary>
        public void Shutdown()
        {
            this.running = false;
            SceneManager.sceneLoaded -= this.OnSceneLoaded;
            this.ReleaseView();
            if (this.visibility != null)
            {
                this.visibility.Dispose();
                this.visibility = null;
            }
            if (this.movement != null)
            {
                this.movement.Dispose();
                this.movement = null;
            }
            if (this.world != null)
            {
                this.world.Dispose();
                this.world = null;
            }
        }

        /// <summary>
        /// Destruction of the component undoes everything through the same path as an explicit
        /// shutdown.
        /// </summary>
        private void OnDestroy()
        {
            this.Shutdown();
        }
    }
}
