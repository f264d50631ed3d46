// Stand-in for Graveyard Keeper 2's player: PlayerController (its FixedUpdate runs the state machine's state),
// its view with the facing and sprites, FreePlayerState moving the body by LazyInput.GetDirection(), and
// LazyInput reading the Horizontal and Vertical axes.
using System.Runtime.CompilerServices;
using LazyBearTechnology;
using UnityEngine;

public sealed class PlayerController : MonoBehaviour
{
    public PlayerView View;
    public Transform PhysicalBody;
    public bool IsControlsEnabled;
    public SimpleStateMachine Ssm;

    private void FixedUpdate()
    {
        if (this.Ssm != null && this.Ssm.CurState != null)
            this.Ssm.CurState.FixedUpdate();
    }
}

namespace LazyBearTechnology
{
    public sealed class PlayerView : MonoBehaviour
    {
        public Vector2 Facing;

        public Vector2 GetAnimationDirection() => this.Facing;
    }

    public sealed class SimpleStateMachine
    {
        public PlayerState CurState;
    }

    public abstract class PlayerState
    {
        public abstract void FixedUpdate();
    }

    public sealed class FreePlayerState : PlayerState
    {
        private const float Speed = 3f;
        private readonly PlayerController player;

        public FreePlayerState(PlayerController owner)
        {
            this.player = owner;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FixedUpdate()
        {
            Vector2 direction = LazyInput.GetDirection();
            this.player.PhysicalBody.position += new Vector3(direction.x, 0f, direction.y) * (Speed * Time.deltaTime);
        }
    }

    public static class LazyInput
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetDirection() => new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
    }
}
