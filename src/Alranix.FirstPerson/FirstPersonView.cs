/*
 * Snapshots one camera's projection, clear settings and local transform, turns it into a
 * perspective camera at the player's eye, and hides the player's renderers. Dispose puts all of it
 * back. The view must be built before any changes are made to the camera, so the snapshot holds
 * the native state. PrepareCamera only poses and configures the camera, while Apply also hides
 * renderers. After Dispose every method does nothing and Matches returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.FirstPerson
{
    internal sealed class FirstPersonView : IDisposable
    {
        private readonly Camera camera;
        private readonly Vector3 localPosition;
        private readonly Quaternion localRotation;
        private readonly bool orthographic;
        private readonly float fieldOfView;
        private readonly float nearClip;
        private readonly float farClip;
        private readonly CameraClearFlags clearFlags;
        private readonly Color backgroundColor;
        /// <summary>
        /// Maps each hidden renderer to its forceRenderingOff value from before it was first
        /// hidden. Later Apply calls keep that first value, so Dispose restores the original and
        /// not true.
        /// </summary>
        private readonly Dictionary<Renderer, bool> playerVisibility = new Dictionary<Renderer, bool>();
        private bool disposed;

        public FirstPersonView(Camera source)
        {
            this.camera = source;
            this.localPosition = source.transform.localPosition;
            this.localRotation = source.transform.localRotation;
            this.orthographic = source.orthographic;
            this.fieldOfView = source.fieldOfView;
            this.nearClip = source.nearClipPlane;
            this.farClip = source.farClipPlane;
            this.clearFlags = source.clearFlags;
            this.backgroundColor = source.backgroundColor;
        }

        public bool Matches(Camera source)
        {
            return !this.disposed && this.camera == source;
        }

        public void PrepareCamera(PlayerController player, float yaw, float pitch, ViewSettings settings)
        {
            if (this.disposed || this.camera == null)
                return;

            Color horizon;
            // An unparsable HorizonColor falls back to the same RGB as the config default,
            // #364356.
            if (!ColorUtility.TryParseHtmlString(settings.HorizonColor.Value, out horizon))
                horizon = new Color(54f / 255f, 67f / 255f, 86f / 255f, 1f);

            this.camera.orthographic = false;
            // Clears any custom projection matrix so Unity derives the projection from the field
            // of view and clip planes set below.
            this.camera.ResetProjectionMatrix();
            this.camera.fieldOfView = settings.FieldOfView.Value;
            this.camera.nearClipPlane = 0.035f;
            this.camera.farClipPlane = settings.ViewDistance.Value;
            this.camera.clearFlags = CameraClearFlags.SolidColor;
            this.camera.backgroundColor = horizon;
            // Sets the world-space pose, with yaw about Y, pitch about X and no roll. Dispose
            // restores the local pose, which puts the camera back relative to its parent.
            this.camera.transform.SetPositionAndRotation(
                GameBridge.Position(player) + Vector3.up * settings.EyeHeight.Value,
                Quaternion.Euler(pitch, yaw, 0f));
        }

        public void Apply(PlayerController player, float yaw, float pitch, ViewSettings settings)
        {
            this.PrepareCamera(player, yaw, pitch, settings);
            if (this.disposed || this.camera == null || player.View == null)
                return;

            // Passing true includes inactive children, so renderers that activate later are
            // already hidden.
            Renderer[] renderers = player.View.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;

                if (!this.playerVisibility.ContainsKey(renderer))
                    this.playerVisibility.Add(renderer, renderer.forceRenderingOff);
                renderer.forceRenderingOff = true;
            }
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;

            // Renderers destroyed since then compare equal to null in Unity and are skipped.
            foreach (KeyValuePair<Renderer, bool> item in this.playerVisibility)
            {
                if (item.Key != null)
                    item.Key.forceRenderingOff = item.Value;
            }
            this.playerVisibility.Clear();

            // Renderers are restored even when the camera itself has been destroyed.
            if (this.camera == null)
                return;

            this.camera.orthographic = this.orthographic;
            this.camera.ResetProjectionMatrix();
            this.camera.fieldOfView = this.fieldOfView;
            this.camera.nearClipPlane = this.nearClip;
            this.camera.farClipPlane = this.farClip;
            this.camera.clearFlags = this.clearFlags;
            this.camera.backgroundColor = this.backgroundColor;
            this.camera.transform.localPosition = this.localPosition;
            this.camera.transform.localRotation = this.localRotation;
        }
    }
}
