/*
 * Hooks a Harmony prefix onto ChunkManager's parameterless TryProcessChunkVisibility so the
 * supplied camera callback runs just before each call, but only while the enabled check returns
 * true. Only one instance may be attached at a time. The static active field is how the static
 * prefix reaches it, and Dispose clears that field and removes every patch under this Harmony id.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace Alranix.FirstPerson
{
    internal sealed class NativeVisibilityBridge : IDisposable
    {
        private const string PatchIdentifier = "alranix.graveyardkeeper2.firstperson.visibility";
        /// <summary>
        /// Shared with the static prefix and set only after patching succeeds, so a failed
        /// constructor never leaves a half-built bridge reachable.
        /// </summary>
        private static NativeVisibilityBridge active;

        private readonly Func<bool> enabled;
        private readonly Action prepareCamera;
        private readonly Harmony harmony;
        /// <summary>
        /// Reentry guard: if the camera callback leads back into the patched method, the nested
        /// prefix returns at once instead of recursing.
        /// </summary>
        private bool preparing;
        private bool disposed;

        public NativeVisibilityBridge(Func<bool> isEnabled, Action prepareCamera)
        {
            if (isEnabled == null || prepareCamera == null)
                throw new ArgumentNullException("First-person visibility requires view state and camera providers.");
            if (active != null)
                throw new InvalidOperationException("First-person visibility is already attached.");

            this.enabled = isEnabled;
            this.prepareCamera = prepareCamera;
            this.harmony = new Harmony(PatchIdentifier);

            try
            {
                MethodInfo target = AccessTools.Method(typeof(ChunkManager), "TryProcessChunkVisibility", Type.EmptyTypes);
                if (target == null)
                    throw new MissingMethodException(typeof(ChunkManager).FullName, "TryProcessChunkVisibility");

                this.harmony.Patch(
                    target,
                    prefix: new HarmonyMethod(typeof(NativeVisibilityBridge), "PrepareCamera"));

                active = this;
            }
            catch
            {
                // Removes any patch applied under this id before rethrowing, so a failed attach
                // leaves the target unpatched.
                this.harmony.UnpatchSelf();
                throw;
            }
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            if (ReferenceEquals(active, this))
                active = null;
            this.harmony.UnpatchSelf();
        }

        [HarmonyPriority(Priority.First)]
        private static void PrepareCamera()
        {
            NativeVisibilityBridge bridge = active;
            if (bridge == null || bridge.disposed || bridge.preparing || !bridge.enabled())
                return;

            bridge.preparing = true;
            try
            {
                bridge.prepareCamera();
            }
            finally
            {
                bridge.preparing = false;
            }
        }
    }
}
