/*
 * Static read-only checks on game state, shared by the service and the patch methods.
 * IsGameplayReady is the base condition. CanLook and CanMove add window focus and either the
 * UI-pointer check or the free-movement state. TryGetPlayer returns the world camera only when
 * gameplay is ready and that camera is active.
 */
using LazyBearTechnology;
using UnityEngine;

namespace Alranix.FirstPerson
{
    internal static class GameBridge
    {
        public static bool TryGetPlayer(out PlayerController player, out Camera camera)
        {
            player = CurrentPlayer();
            camera = null;
            if (!IsGameplayReady(player))
                return false;

            CameraSystem cameras = CameraSystem.Instance;
            // MainCamera must exist even though WorldCamera is the camera returned.
            if (cameras == null || cameras.MainCamera == null)
                return false;

            camera = cameras.WorldCamera;
            // The out camera is already set when this returns false for an inactive camera, so
            // callers go by the return value.
            return camera != null && camera.gameObject.activeInHierarchy;
        }

        public static Vector3 Position(PlayerController player)
        {
            // Falls back to Vector3.zero when there is no player or body.
            return player != null && player.PhysicalBody != null
                ? player.PhysicalBody.transform.position
                : Vector3.zero;
        }

        public static bool IsGameplayReady(PlayerController player)
        {
            MainGame game = MainGame.Instance;
            // Requires that this is the game's current player, the state is GAME, the game is
            // unpaused with timeScale above zero, controls are enabled, and both the body and the
            // view exist and are active in the hierarchy.
            return game != null
                   && player != null
                   && player == MainGame.PlayerController
                   && game.gameState == MainGame.GameState.GAME
                   && !MainGame.IsGamePaused
                   && Time.timeScale > 0f
                   && player.IsControlsEnabled
                   && player.PhysicalBody != null
                   && player.View != null
                   && player.PhysicalBody.gameObject.activeInHierarchy
                   && player.View.gameObject.activeInHierarchy;
        }

        public static bool CanLook(PlayerController player)
        {
            return IsGameplayReady(player)
                   && Application.isFocused
                   && player.IsControlsEnabled
                   && !MouseAimHelper.IsPointerOverUI();
        }

        public static bool CanMove(PlayerController player)
        {
            return IsGameplayReady(player)
                   && Application.isFocused
                   && player.IsControlsEnabled
                   && player.Ssm != null
                   && player.Ssm.CurState is FreePlayerState;
        }

        internal static PlayerController CurrentPlayer()
        {
            MainGame game = MainGame.Instance;
            return game == null ? null : MainGame.PlayerController;
        }
    }
}
