using System;

namespace RalsaNia {

	/// <summary>
	/// The properties and events are read-only for outside objects. Only the methods at the bottom
	/// let the outside world act on the controller.
	/// </summary>
	public interface IPlayerController {
		// Compare to state and receive changes like Jumped, etc
		PlayerStats Stats { get; }
		ControllerState State { get; }

		event Action<JumpType> Jumped;
		event Action<bool, float> GroundedChanged;
		event Action<bool, UnityEngine.Vector2> DashChanged;
		event Action<bool> WallGrabChanged;
		event Action<UnityEngine.Vector2> Repositioned;
		event Action<bool> ToggledPlayer;

		// Variables you can read for detection or debug (one-way)
		bool Active { get; }
		UnityEngine.Vector2 Up { get; }
		bool Crouching { get; }
		public UnityEngine.Vector2 Input { get; }
		public UnityEngine.Vector2 GroundNormal { get; }
		public UnityEngine.Vector2 Velocity { get; }
		public int WallDirection { get; }
		public bool ClimbingLadder { get; }

		// One-way methods only - no resulting behaviour
		// Can be called by outside world to force movement on this frame only (vector in units per second)
		void AddFrameForce(UnityEngine.Vector2 force, bool resetVelocity = false);

		// Try and keep this to a minimum
		void LoadState(ControllerState state);
		/// <summary>
		/// Velocity carries over to the new position unless resetVelocity is true.
		/// </summary>
		void RepositionImmediately(UnityEngine.Vector2 position, bool resetVelocity = false);
		void TogglePlayer(bool on);
	}
}
