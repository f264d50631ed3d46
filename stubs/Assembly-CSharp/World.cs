// Stand-in for Graveyard Keeper 2's game systems: LazySingleton<T>, MainGame, CameraSystem (an orthographic
// world camera that its LateUpdate keeps above the player), ChunkManager (chunks shown within the world camera's
// far clip, culled in its LateUpdate after the camera system's) and MouseAimHelper (UI flag and aim from the
// screen centre to the mouse).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LazyBearTechnology;
using UnityEngine;

[DefaultExecutionOrder(100)]
public sealed class ChunkManager : LazySingleton<ChunkManager>
{
    public readonly List<GameObject> Chunks = new List<GameObject>();
    public bool IsActive;

    public void ForceProcessVisibility()
    {
        this.TryProcessChunkVisibility();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryProcessChunkVisibility()
    {
        CameraSystem cameras = CameraSystem.Instance;
        if (!this.IsActive || cameras == null || cameras.WorldCamera == null)
            return false;

        Camera camera = cameras.WorldCamera;
        foreach (GameObject chunk in this.Chunks)
        {
            float distance = (chunk.transform.position - camera.transform.position).sqrMagnitude;
            chunk.SetActive(distance <= camera.farClipPlane * camera.farClipPlane);
        }
        return true;
    }

    private void LateUpdate()
    {
        this.TryProcessChunkVisibility();
    }
}

namespace LazyBearTechnology
{
    public abstract class LazySingleton<T> : MonoBehaviour where T : LazySingleton<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
                return instance;
            }
        }
    }

    public sealed class MainGame : LazySingleton<MainGame>
    {
        public static PlayerController PlayerController;
        public static bool IsGamePaused;
        public GameState gameState;

        public enum GameState
        {
            LOADING,
            GAME
        }
    }

    public sealed class CameraSystem : LazySingleton<CameraSystem>
    {
        public Camera MainCamera;
        public Camera WorldCamera;

        private void LateUpdate()
        {
            PlayerController player = MainGame.PlayerController;
            if (player != null && player.PhysicalBody != null)
                this.transform.position = player.PhysicalBody.position;
        }
    }

    public static class MouseAimHelper
    {
        public static bool PointerOverUI;

        public static bool IsPointerOverUI() => PointerOverUI;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetAimDirection(Vector3 origin, out Vector2 direction)
        {
            Vector3 mouse = Input.mousePosition;
            direction = new Vector2(mouse.x - Screen.width * 0.5f, mouse.y - Screen.height * 0.5f).normalized;
            return direction.sqrMagnitude > 0f;
        }
    }
}
