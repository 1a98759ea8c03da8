using UnityEngine;

public class StickToPlayer_XOnlyFixedYZ : MonoBehaviour
{
    [SerializeField] private string playerTag = "Player";

    [Header("Locked by default")]
    [SerializeField] private bool lockY = true;
    [SerializeField] private bool lockZ = true;

    [Header("Follow Control")]
    [Tooltip("If false, the object stops following the player until re-enabled.")]
    [SerializeField] private bool followEnabled = true;

    private Transform player;
    private float xOffset;
    private float fixedY;
    private float fixedZ;

    void Awake()
    {
        // Record from scene placement
        fixedY = transform.position.y;
        fixedZ = transform.position.z;
    }

    void Start()
    {
        // Lookup runs in Start, after scene Awake calls; if no player exists, the component
        // disables itself.
        GameObject p = GameObject.FindGameObjectWithTag(playerTag);
        if (p == null)
        {
            Debug.LogError($"No object with tag '{playerTag}' found.");
            enabled = false;
            return;
        }

        player = p.transform;

        // Keep X offset relative to player
        xOffset = transform.position.x - player.position.x;

        // Re-record Y/Z in case something changed at runtime
        fixedY = transform.position.y;
        fixedZ = transform.position.z;
    }

    /// <summary>
    /// Runs after Update so the player's movement this frame is already applied.
    /// </summary>
    void LateUpdate()
    {
        // While disabled the object stays put; re-enabling snaps it back to the stored offset.
        if (!followEnabled) return;
        if (player == null) return;

        float x = player.position.x + xOffset;
        // Unlocked axes keep whatever position this transform already has, so other scripts may
        // move them.
        float y = lockY ? fixedY : transform.position.y;
        float z = lockZ ? fixedZ : transform.position.z;

        transform.position = new Vector3(x, y, z);
    }

    // Optional external control
    public void SetFollowEnabled(bool enabled)
    {
        followEnabled = enabled;
    }

    public bool GetFollowEnabled()
    {
        return followEnabled;
    }

    // Call this if you move the platform (not player) at runtime and want to re-lock it in its new spot
    public void RecomputeOffset()
    {
        if (player == null) return;

        // Resets the offset and the locked height and depth to the current placement.
        xOffset = transform.position.x - player.position.x;
        fixedY = transform.position.y;
        fixedZ = transform.position.z;
    }
}
