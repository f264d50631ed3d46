using System;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;

namespace Alranix.FirstPerson
{
    /// <summary>
    /// Patches the game's input code with Harmony so that, while the first-person view is active,
    /// movement input follows the camera yaw and aim follows the view direction. Only one instance
    /// may exist at a time. It registers itself in the static active field, which the static patch
    /// methods read. Rotation applies only inside FreePlayerState.FixedUpdate: its prefix raises
    /// scope and its finalizer lowers it, so GetDirection calls made elsewhere are left untouched.
    /// </summary>
    internal sealed class NativeMovementBridge : IDisposable
    {
        /// <summary>
        /// UnpatchSelf removes only the patches registered under this id.
        /// </summary>
        private const string PatchIdentifier = "alranix.graveyardkeeper2.firstperson.input";
        /// <summary>
        /// Set only after all three patches succeed; the patch methods do nothing while it is null.
        /// </summary>
        private static NativeMovementBridge active;

        private readonly Func<bool> enabled;
        private readonly Func<float> yaw;
        private readonly Harmony harmony;
        /// <summary>
        /// Number of opted-in FixedUpdate calls in progress; nonzero only during them.
        /// </summary>
        private int scope;
        private bool disposed;

        public NativeMovementBridge(Func<bool> isEnabled, Func<float> currentYaw)
        {
            if (isEnabled == null || currentYaw == null)
                throw new ArgumentNullException("First-person input requires view state and yaw providers.");
            // A second instance would share the static slot and double-patch the same methods.
            if (active != null)
                throw new InvalidOperationException("First-person input is already attached.");

            this.enabled = isEnabled;
            this.yaw = currentYaw;
            this.harmony = new Harmony(PatchIdentifier);

            try
            {
                this.harmony.Patch(
                    AccessTools.Method(typeof(FreePlayerState), "FixedUpdate"),
                    prefix: new HarmonyMethod(typeof(NativeMovementBridge), "BeginMovement"),
                    finalizer: new HarmonyMethod(typeof(NativeMovementBridge), "EndMovement"));
                this.harmony.Patch(
                    AccessTools.Method(typeof(LazyInput), "GetDirection"),
                    postfix: new HarmonyMethod(typeof(NativeMovementBridge), "RotateMovement"));
                this.harmony.Patch(
                    AccessTools.Method(typeof(MouseAimHelper), "TryGetAimDirection"),
                    prefix: new HarmonyMethod(typeof(NativeMovementBridge), "ReadAim"));
                active = this;
            }
            catch
            {
                // Removes the patches applied before the failure; active stays unset.
                this.harmony.UnpatchSelf();
                throw;
            }
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            this.scope = 0;
            // Clears the slot only if this instance holds it.
            if (ReferenceEquals(active, this))
                active = null;
            this.harmony.UnpatchSelf();
        }

        /// <summary>
        /// Harmony injects the patched instance and passes __state on to the finalizer of the same
        /// call. The call counts only when the state running is the player's current state.
        /// </summary>
        private static void BeginMovement(FreePlayerState __instance, out NativeMovementBridge __state)
        {
            __state = null;
            NativeMovementBridge bridge = active;
            PlayerController player = GameBridge.CurrentPlayer();
            if (bridge == null
                || bridge.disposed
                || !bridge.enabled()
                || !GameBridge.CanMove(player)
                || !ReferenceEquals(player.Ssm.CurState, __instance))
            {
                return;
            }

            bridge.scope++;
            __state = bridge;
        }

        /// <summary>
        /// The finalizer runs even when FixedUpdate throws, and returning __exception rethrows it
        /// unchanged. Math.Max keeps scope at zero or above, e.g. after Dispose reset it during a
        /// call.
        /// </summary>
        private static Exception EndMovement(Exception __exception, NativeMovementBridge __state)
        {
            if (__state != null)
                __state.scope = Math.Max(0, __state.scope - 1);
            return __exception;
        }

        /// <summary>
        /// The result is turned clockwise by yaw. At yaw 90°, sin = 1 and cos = 0, so forward input
        /// (0,1) becomes (1,0), the direction the camera faces at that yaw.
        /// </summary>
        private static void RotateMovement(ref Vector2 __result)
        {
            NativeMovementBridge bridge = active;
            if (bridge == null
                || bridge.disposed
                || bridge.scope == 0
                || !bridge.enabled()
                || !GameBridge.CanMove(GameBridge.CurrentPlayer()))
            {
                return;
            }

            float angle = bridge.yaw() * Mathf.Deg2Rad;
            // A non-finite yaw leaves the input as the game produced it.
            if (float.IsNaN(angle) || float.IsInfinity(angle))
                return;

            float sine = Mathf.Sin(angle);
            float cosine = Mathf.Cos(angle);
            __result = new Vector2(
                cosine * __result.x + sine * __result.y,
                -sine * __result.x + cosine * __result.y);
        }

        /// <summary>
        /// __0 and __1 are the original's first and second arguments. The prefix intercepts only
        /// when __0 lies within 0.01 units of the player (squared 0.0001). It then writes the aim,
        /// sets the result to true and returns false to skip the original. For example, yaw 45°
        /// gives (0.707, 0.884), which normalizes to about (0.625, 0.781).
        /// </summary>
        private static bool ReadAim(Vector3 __0, ref Vector2 __1, ref bool __result)
        {
            NativeMovementBridge bridge = active;
            PlayerController player = GameBridge.CurrentPlayer();
            if (bridge == null
                || bridge.disposed
                || !bridge.enabled()
                || !GameBridge.CanLook(player)
                || (__0 - GameBridge.Position(player)).sqrMagnitude > 0.0001f)
            {
                return true;
            }

            float angle = bridge.yaw() * Mathf.Deg2Rad;
            if (float.IsNaN(angle) || float.IsInfinity(angle))
                return true;

            __1 = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle) * 1.25f).normalized;
            __result = true;
            return false;
        }
    }
}
