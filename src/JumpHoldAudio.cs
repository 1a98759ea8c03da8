using UnityEngine;

/// <summary>
/// Loops a clip while jump stays held in the air, but only when the press started the hold.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class JumpHoldAudio : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip holdClip;
    [Range(0f, 1f)]
    [SerializeField] private float volume = 1.0f;

    [Header("Input")]
    [Tooltip("Input Manager button name (default Jump = Space).")]
    [SerializeField] private string jumpButtonName = "Jump";

    [Header("Ground Check (3D)")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private float groundCheckRadius = 0.2f;
    [SerializeField] private LayerMask groundLayer;

    /// <summary>
    /// Armed only by a fresh press, so holding jump while walking off a ledge stays silent.
    /// </summary>
    private bool armedByPress = false;
    private bool playing = false;

    private void Awake()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            Debug.LogError("[JumpHoldAudio] Missing AudioSource. Add one and assign it.", this);
            enabled = false;
            return;
        }

        // These are important for "hold loop" behavior
        audioSource.playOnAwake = false;
        audioSource.loop = true;
    }

    private void Update()
    {
        bool pressedThisFrame = Input.GetButtonDown(jumpButtonName);
        bool heldNow = Input.GetButton(jumpButtonName);
        bool grounded = IsGrounded();

        // Press requirement
        if (pressedThisFrame)
            armedByPress = true;

        // Stop immediately if not holding
        if (!heldNow)
        {
            // Releasing the button disarms, so a later hold needs a new press.
            armedByPress = false;
            StopHold();
            return;
        }

        // If grounded, no jump audio
        if (grounded)
        {
            // Landing after a played hold disarms too; a bounce back into the air with the button
            // still held stays silent. The press itself may come while still grounded.
            if (playing) armedByPress = false;
            StopHold();
            return;
        }

        // If in air AND armed, start (or keep) looping
        if (!grounded && armedByPress && !playing)
        {
            StartHold();
            playing = true;
        }

        // Safety: if it's supposed to be playing (in air+armed+held), ensure it's actually playing
        if (!grounded && armedByPress && playing && holdClip != null && !audioSource.isPlaying)
        {
            // This happens if the flag stayed playing=true but AudioSource was interrupted for any reason
            StartHold();
        }
    }

    private void StartHold()
    {
        if (holdClip == null) return;

        if (audioSource.clip != holdClip)
            audioSource.clip = holdClip;

        audioSource.volume = volume;

        // Start from beginning when press triggers
        audioSource.time = 0f;

        audioSource.Play();
    }

    private void StopHold()
    {
        // Early return makes repeated calls each frame cheap when nothing is playing.
        if (!playing && !audioSource.isPlaying)
            return;

        playing = false;

        if (audioSource.isPlaying)
            audioSource.Stop();
    }

    /// <summary>
    /// Falls back to the object's own position when no groundCheck is assigned; an empty
    /// groundLayer mask never reports ground.
    /// </summary>
    private bool IsGrounded()
    {
        return Physics.CheckSphere(
            groundCheck != null ? groundCheck.position : transform.position,
            groundCheckRadius,
            groundLayer,
            QueryTriggerInteraction.Ignore
        );
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 pos = groundCheck != null ? groundCheck.position : transform.position;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(pos, groundCheckRadius);
    }
}
