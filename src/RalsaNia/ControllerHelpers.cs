/*
 * Declares the contracts and plain data types a 2D character controller shares: interfaces for
 * moving bodies, objects driven by update ticks and speed modifiers, plus structs for controller
 * state, collider sizing and one frame's input. The structs hold fields only, with no logic.
 */
using System;
using UnityEngine;

namespace RalsaNia {
	public interface IPhysicsMover {
		bool UsesBounding { get; }

		[Tooltip("The player requires grounding on the platform at least once before the grounding effector takes effect")]
		bool RequireGrounding { get; }
		Vector2 FramePositionDelta { get; }
		Vector2 FramePosition { get; }

		Vector2 Velocity { get; }
		Vector2 TakeOffVelocity { get; }
	}

	public interface IPhysicsObject {
		void TickFixedUpdate(float delta);
		void TickUpdate(float delta, float time);
	}

	/// <summary>
	/// InAir and OnGround are separate flags, so one modifier can apply in either, both or neither.
	/// </summary>
	public interface ISpeedModifier {
		bool InAir { get; }
		bool OnGround { get; }
		Vector2 Modifier { get; }
	}

	/// <summary>
	/// IPlayerController exposes this as State and accepts it in LoadState.
	/// </summary>
	public struct ControllerState {
		public Vector2 Position;
		public float Rotation;
		public Vector2 Velocity;
		public bool Grounded;
	}

	public struct GeneratedCharacterSize {
			public float Height;
			public float Width;

			public float StepHeight;
			public float RayInset;

			public Vector2 StandingColliderSize;
			public Vector2 StandingColliderCenter;

			public Vector2 CrouchColliderSize;
			public float CrouchingHeight;
			public Vector2 CrouchingColliderCenter;
	}

	public struct FrameInput {
		public Vector2 Move;
		public bool JumpDown;
		public bool JumpHeld;
		public bool DashDown;
	}

	public enum JumpType { Jump, Coyote, AirJump, WallJump }

	[Serializable]
	public enum PositionCorrectionMode { Velocity, Immediate }
}
