/*
 * Tracks integer hit points for a player object and runs a death-then-respawn sequence when they
 * reach zero. TakeDamage and Heal change currentHP, and both do nothing while dead. When HP
 * reaches 0, Die shows a death object, disables the listed behaviours, freezes the Rigidbody and
 * fires an animator trigger. It then starts DeathThenRespawn, which waits, restores the saved
 * physics state, moves the player through RespawnInternal, re-enables the behaviours and clears
 * isDead. ForceRespawnNow cancels the wait and runs the same restore-and-move steps at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Health : MonoBehaviour
{
    [Header("HP (Integers)")]
    [SerializeField] private int maxHP = 100;
    [SerializeField] private int currentHP = 100;

    [Header("What respawns (IMPORTANT)")]
    [Tooltip("Drag your PLAYER ROOT here (mesh + rigidbody + colliders + movement scripts).")]
    [SerializeField] private Transform playerRoot;

    [Header("Respawn Point")]
    [SerializeField] private Transform respawnPoint;

    [Header("Options")]
    [SerializeField] private bool refillHPOnRespawn = true;

    [Header("Safe Respawn Tuning")]
    [SerializeField] private float spawnUpOffset = 0.5f;     // raise spawn a bit
    [SerializeField] private float groundClearance = 0.51f;   // lift so capsule bottom isn't inside floor
    /// <summary>
    /// The ray starts at the raised spawn position. If no non-trigger collider lies within this
    /// distance below it, that raised position is used as is.
    /// </summary>
    [SerializeField] private float groundSnapDistance = 5f;  // raycast length to find floor
    [SerializeField] private bool keepCurrentFacing = true;  // keep player facing direction after respawn

    [Header("Death Animation")]
    [Tooltip("Animator that plays the death animation. If null, we try deathAnimationObject, else playerRoot.")]
    [SerializeField] private Animator animator;
    /// <summary>
    /// An empty name skips the animator trigger, but the death sequence still runs.
    /// </summary>
    [SerializeField] private string deathTriggerName = "Die";
    /// <summary>
    /// Seconds between Die and respawn, counted in scaled game time. Negative values count as 0.
    /// </summary>
    [SerializeField] private float deathAnimDuration = 0.7f;

    [Header("Disable movement on death")]
    [Tooltip("Assign your movement scripts here (Player3D2DMovement, BetterJump3D, etc). Disabled while dead.")]
    [SerializeField] private MonoBehaviour[] disableWhileDead;

    [Header("Enable this object on death")]
    [Tooltip("This object will be enabled when you die (curtain/game over animation object).")]
    [SerializeField] private GameObject deathAnimationObject;

    [Tooltip("If true, deathAnimationObject will be disabled after respawn.")]
    [SerializeField] private bool hideDeathObjectOnRespawn = true;

    private Rigidbody rb3D;
    private CharacterController characterController;

    /// <summary>
    /// Blocks damage, healing and a second Die from the moment of death until the respawn steps
    /// finish.
    /// </summary>
    private bool isDead = false;
    private Coroutine deathRoutine;

    /// <summary>
    /// Whether the root had a Rigidbody at Awake. Later code checks this flag instead of testing
    /// rb3D.
    /// </summary>
    private bool rbHad = false;
    /// <summary>
    /// Physics state that Die saves before freezing the body and that both respawn paths restore.
    /// </summary>
    private bool savedIsKinematic = false;
    private RigidbodyConstraints savedConstraints;

    public int MaxHP => maxHP;
    public int CurrentHP => currentHP;

    private void Awake()
    {
        // Always operate on the player root
        if (playerRoot == null)
        {
            playerRoot = transform; // fallback
            Debug.LogWarning("Health: playerRoot not assigned. Using this transform.");
        }

        rb3D = playerRoot.GetComponent<Rigidbody>();
        characterController = playerRoot.GetComponent<CharacterController>();
        // Only the Rigidbody and CharacterController on playerRoot itself are found, not those on
        // its children.
        rbHad = (rb3D != null);

        if (rbHad)
        {
            savedIsKinematic = rb3D.isKinematic;
            savedConstraints = rb3D.constraints;
        }

        // animator: deathAnimationObject first, else playerRoot
        if (animator == null)
        {
            // Searches the death object's hierarchy first, then the player's. An Animator assigned
            // in the Inspector skips both searches.
            if (deathAnimationObject != null)
                animator = deathAnimationObject.GetComponentInChildren<Animator>();

            if (animator == null)
                animator = playerRoot.GetComponentInChildren<Animator>();
        }

        // Example: with maxHP 100, a currentHP of 150 becomes 100. A negative value becomes 0,
        // which does not call Die.
        currentHP = Mathf.Clamp(currentHP, 0, maxHP);

        // Hides the death object at start, when it will also be hidden after respawn.
        if (deathAnimationObject != null && hideDeathObjectOnRespawn)
            deathAnimationObject.SetActive(false);
    }

    public void SetRespawnPoint(Transform newPoint)
    {
        respawnPoint = newPoint;
    }

    public void TakeDamage(int amount)
    {
        // Zero and negative amounts are ignored, so damage can never raise HP.
        if (amount <= 0) return;
        if (isDead) return;

        currentHP -= amount;

        // Example: 30 HP hit for 50 drops to -20, is set to 0, and Die runs.
        if (currentHP <= 0)
        {
            currentHP = 0;
            Die();
        }
    }

    public void Heal(int amount)
    {
        if (amount <= 0) return;
        if (isDead) return;

        // Caps at maxHP. Example: 90 healed by 25 becomes 100.
        currentHP = Mathf.Min(maxHP, currentHP + amount);
    }

    private void Die()
    {
        if (isDead) return;
        isDead = true;

        // show death animation object immediately
        if (deathAnimationObject != null)
            deathAnimationObject.SetActive(true);

        // disable movement scripts
        if (disableWhileDead != null)
        {
            for (int i = 0; i < disableWhileDead.Length; i++)
                if (disableWhileDead[i] != null) disableWhileDead[i].enabled = false;
        }

        // stop rigidbody + freeze and kinematic so we don't fall through while waiting
        if (rbHad)
        {
            // cache current state in case something changed it
            savedIsKinematic = rb3D.isKinematic;
            savedConstraints = rb3D.constraints;

            rb3D.linearVelocity = Vector3.zero;
            rb3D.angularVelocity = Vector3.zero;

            // Kinematic with FreezeAll holds the body in place while the death animation plays.
            rb3D.isKinematic = true;
            rb3D.constraints = RigidbodyConstraints.FreezeAll;
        }

        // play animation trigger
        if (animator != null && !string.IsNullOrEmpty(deathTriggerName))
        {
            // Resetting first clears a trigger that may still be pending, so only this call fires
            // it.
            animator.ResetTrigger(deathTriggerName);
            animator.SetTrigger(deathTriggerName);
        }

        // Only one death sequence runs at a time.
        if (deathRoutine != null) StopCoroutine(deathRoutine);
        deathRoutine = StartCoroutine(DeathThenRespawn());
    }

    private System.Collections.IEnumerator DeathThenRespawn()
    {
        yield return new WaitForSeconds(Mathf.Max(0f, deathAnimDuration));

        // IMPORTANT:
        // restore physics unfreeze BEFORE respawning
        if (rbHad)
        {
            // Physics is restored before the move, so the Rigidbody block in RespawnInternal acts
            // on a non-frozen body.
            rb3D.isKinematic = savedIsKinematic;
            rb3D.constraints = savedConstraints;

            rb3D.linearVelocity = Vector3.zero;
            rb3D.angularVelocity = Vector3.zero;
        }

        RespawnInternal();

        // re-enable movement scripts
        if (disableWhileDead != null)
        {
            for (int i = 0; i < disableWhileDead.Length; i++)
                if (disableWhileDead[i] != null) disableWhileDead[i].enabled = true;
        }

        // hide death animation object
        if (deathAnimationObject != null && hideDeathObjectOnRespawn)
            deathAnimationObject.SetActive(false);

        // Cleared last, so hits taken during the respawn steps are still ignored.
        isDead = false;
    }

    private void RespawnInternal()
    {
        // HP is refilled before the respawn-point check, so a player revived in place also gets HP
        // back. With refilling off, HP stays 0, and the next positive damage calls Die again.
        if (refillHPOnRespawn)
            currentHP = maxHP;

        // With no respawn point the player is revived in place.
        if (respawnPoint == null)
        {
            Debug.LogWarning("Health: No respawnPoint set. Touch a checkpoint or assign one.");
            return;
        }

        // Start above respawn point
        Vector3 targetPos = respawnPoint.position + Vector3.up * spawnUpOffset;

        // Snap to ground (raycast down)
        RaycastHit hit;
        // The ray hits all layers except triggers. Example: a point at y 0 over a floor at y 0
        // starts the ray at 0.5, hits at 0, and places the root at 0.51.
        if (Physics.Raycast(targetPos, Vector3.down, out hit, groundSnapDistance, ~0, QueryTriggerInteraction.Ignore))
        {
            targetPos = hit.point + Vector3.up * groundClearance;
        }

        // Facing
        float yaw = keepCurrentFacing ? playerRoot.rotation.eulerAngles.y : 0f;
        // Keeps only yaw, so any pitch or roll the body had is cleared.
        Quaternion targetRot = Quaternion.Euler(0f, yaw, 0f);

        // CharacterController support (recommended for 3D2D)
        if (characterController != null)
        {
            // While a CharacterController is enabled, it overrides changes to the transform.
            // Turning it off around the move lets the teleport stick. Returning here skips the
            // Rigidbody steps.
            characterController.enabled = false;
            playerRoot.SetPositionAndRotation(targetPos, targetRot);
            characterController.enabled = true;
            return;
        }

        // Rigidbody support (for non-CharacterController players)
        playerRoot.SetPositionAndRotation(targetPos, targetRot);

        if (rbHad)
        {
            // Sets the body's own pose as well, so the next physics step starts from the new
            // position and rotation.
            rb3D.position = targetPos;
            rb3D.rotation = targetRot;

            rb3D.linearVelocity = Vector3.zero;
            rb3D.angularVelocity = Vector3.zero;

            // Wake up physics so it doesn't stay "sleeping"
            rb3D.Sleep();
            // Wakes the body right after putting it to sleep, so it takes part in the next step.
            rb3D.WakeUp();
        }

        // Pushes the transform changes to the physics scene now, so queries this frame see the new
        // position.
        Physics.SyncTransforms();
    }

    // Optional helper: call this if you want to respawn immediately (no animation wait)
    public void ForceRespawnNow()
    {
        // Cancels a pending death wait. The values restored next are the ones Die or Awake saved.
        if (deathRoutine != null) StopCoroutine(deathRoutine);

        // restore physics first
        if (rbHad)
        {
            rb3D.isKinematic = savedIsKinematic;
            rb3D.constraints = savedConstraints;

            rb3D.linearVelocity = Vector3.zero;
            rb3D.angularVelocity = Vector3.zero;
        }

        // Unlike DeathThenRespawn, this clears isDead before moving the player.
        isDead = false;
        RespawnInternal();

        if (disableWhileDead != null)
        {
            for (int i = 0; i < disableWhileDead.Length; i++)
                if (disableWhileDead[i] != null) disableWhileDead[i].enabled = true;
        }

        if (deathAnimationObject != null && hideDeathObjectOnRespawn)
            deathAnimationObject.SetActive(false);
    }
}
