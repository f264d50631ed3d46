/*
 * Switches upright world sprites near the camera onto private material copies that force vertical
 * rendering, and restores the originals on teardown. Each Synchronize call asks the chunk manager
 * to refresh visibility at most every 0.2 seconds of unscaled time, rescans sprite renderers at
 * most every 2 seconds, and then resyncs every tracked surface. Refresh and Dispose hand the
 * originals back and destroy the copies, and Refresh zeroes both timers so the next Synchronize
 * runs both steps at once.
 */
using System;
using System.Collections.Generic;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Alranix.FirstPerson
{
    internal sealed class SpriteWorld : IDisposable
    {
        private readonly Dictionary<SpriteRenderer, Surface> surfaces = new Dictionary<SpriteRenderer, Surface>();
        private float nextDiscovery;
        private float nextVisibility;
        private bool disposed;

        public int ConvertedCount => this.surfaces.Count;

        public void Synchronize(Camera view, PlayerController player)
        {
            if (this.disposed || view == null || player == null)
                return;

            if (Time.unscaledTime >= this.nextVisibility)
            {
                ChunkManager chunks = LazySingleton<ChunkManager>.Instance;
                if (chunks != null && chunks.IsActive)
                    chunks.ForceProcessVisibility();
                this.nextVisibility = Time.unscaledTime + 0.2f;
            }

            if (Time.unscaledTime >= this.nextDiscovery)
            {
                this.Discover(view, player);
                this.nextDiscovery = Time.unscaledTime + 2f;
            }

            foreach (Surface surface in this.surfaces.Values)
                surface.Synchronize();
        }

        public void Refresh()
        {
            foreach (Surface surface in this.surfaces.Values)
                surface.Dispose();
            this.surfaces.Clear();
            this.nextDiscovery = 0f;
            this.nextVisibility = 0f;
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            this.Refresh();
        }

        private void Discover(Camera view, PlayerController player)
        {
            // Scan radius is the far clip plane clamped to 40–150. For example, a farClipPlane of
            // 1000 gives 150 and a limit of 22500, which is compared against squared distances to
            // avoid a square root.
            float distance = Mathf.Min(150f, Mathf.Max(40f, view.farClipPlane));
            float limit = distance * distance;
            Transform playerView = player.View == null ? null : player.View.transform;
            SpriteRenderer[] renderers = Resources.FindObjectsOfTypeAll<SpriteRenderer>();
            // Destroyed renderers compare equal to null under Unity's equality. They are collected
            // first because removing keys while enumerating the dictionary would throw.
            List<SpriteRenderer> lost = new List<SpriteRenderer>();
            foreach (SpriteRenderer renderer in this.surfaces.Keys)
            {
                if (renderer == null)
                    lost.Add(renderer);
            }
            foreach (SpriteRenderer renderer in lost)
                this.surfaces.Remove(renderer);

            foreach (SpriteRenderer renderer in renderers)
            {
                if (renderer == null || this.surfaces.ContainsKey(renderer))
                    continue;
                Scene scene = renderer.gameObject.scene;
                if (!scene.IsValid())
                    continue;
                // Skips unloaded scenes, inactive objects, Unity's built-in UI layer 5 and empty
                // sprites. The player's own view hierarchy and anything under a Canvas are
                // excluded next.
                if (!scene.isLoaded
                    || !renderer.gameObject.activeInHierarchy
                    || renderer.gameObject.layer == 5
                    || renderer.sprite == null)
                {
                    continue;
                }
                if (playerView != null && renderer.transform.IsChildOf(playerView))
                    continue;
                if (renderer.GetComponentInParent<Canvas>() != null)
                    continue;

                float squaredDistance = (renderer.transform.position - view.transform.position).sqrMagnitude;
                if (squaredDistance > limit)
                    continue;

                Material material = renderer.sharedMaterial;
                // Only materials using the Custom/3D Sprite shader that expose _ForceVertical can
                // be switched, and Surface repeats this test whenever the material changes.
                if (material == null || material.shader == null || material.shader.name != "Custom/3D Sprite" || !material.HasProperty("_ForceVertical"))
                    continue;

                // The absolute dot product of forward with world up is 0 for a standing sprite and
                // 1 for a flat one. Above 0.75, within about 41 degrees of flat, the sprite is
                // skipped, as are sprites whose names contain ground-like words.
                float horizontality = Mathf.Abs(Vector3.Dot(renderer.transform.forward, Vector3.up));
                if (horizontality > 0.75f || IsGround(renderer.sprite.name))
                    continue;

                this.surfaces.Add(renderer, new Surface(renderer));
            }
        }

        private static bool IsGround(string name)
        {
            string value = name.ToLowerInvariant();
            return value.Contains("floor")
                   || value.Contains("ground")
                   || value.Contains("shadow")
                   || value.Contains("decal")
                   || value.Contains("terrain")
                   || value.Contains("road")
                   || value.Contains("water");
        }

        private sealed class Surface : IDisposable
        {
            private readonly SpriteRenderer renderer;
            /// <summary>
            /// original is the material found before the copy was installed and is what Dispose
            /// restores. owned is the copy this Surface made and must destroy.
            /// </summary>
            private Material original;
            private Material owned;

            public Surface(SpriteRenderer source)
            {
                this.renderer = source;
                this.Synchronize();
            }

            public void Synchronize()
            {
                if (this.renderer == null)
                {
                    this.Dispose();
                    return;
                }

                Material current = this.renderer.sharedMaterial;
                // The renderer still holds the copy, so only the flag and keyword are reasserted.
                // When both values are null, this branch is also taken and does nothing.
                if (current == this.owned)
                {
                    if (this.owned != null)
                    {
                        this.owned.SetFloat("_ForceVertical", 1f);
                        this.owned.EnableKeyword("FORCE_VERTICAL");
                    }
                    return;
                }

                // Other code replaced the material, so the old copy is dropped and the new
                // material becomes the one to restore.
                if (this.owned != null)
                    Object.Destroy(this.owned);
                this.owned = null;
                this.original = current;

                if (current == null
                    || current.shader == null
                    || current.shader.name != "Custom/3D Sprite"
                    || !current.HasProperty("_ForceVertical"))
                {
                    return;
                }

                // Copies the shared material instead of editing it, so other renderers that share
                // it keep their look. DontSave keeps the copy out of saved scenes.
                this.owned = new Material(current);
                this.owned.name = "Alranix First Person Sprite";
                this.owned.hideFlags = HideFlags.DontSave;
                this.owned.SetFloat("_ForceVertical", 1f);
                this.owned.EnableKeyword("FORCE_VERTICAL");
                this.renderer.sharedMaterial = this.owned;
            }

            public void Dispose()
            {
                // Restores the original only if the renderer still shows the copy, so a material
                // that other code set afterwards is left in place.
                if (this.renderer != null && this.renderer.sharedMaterial == this.owned)
                    this.renderer.sharedMaterial = this.original;
                if (this.owned != null)
                    Object.Destroy(this.owned);
                this.owned = null;
                this.original = null;
            }
        }
    }
}
