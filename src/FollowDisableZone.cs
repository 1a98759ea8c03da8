/*
 * A trigger zone that turns following on or off for a list of followers when a collider tagged
 * playerTag enters or leaves. With disableWhileInside, following stops on entry and resumes on
 * exit; otherwise it is the reverse.
 */
using UnityEngine;

public class FollowDisableZone : MonoBehaviour
{
    [Header("Objects that follow the player (your StickToPlayer script)")]
    [SerializeField] private StickToPlayer_XOnlyFixedYZ[] followers;

    [SerializeField] private string playerTag = "Player";

    [Header("Behavior")]
    [Tooltip("If true: stop following while inside zone, resume on exit.")]
    [SerializeField] private bool disableWhileInside = true;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It marks the collider
    /// as a trigger so the enter and exit callbacks fire.
    /// </summary>
    private void Reset()
    {
        var col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;
        ApplyInside(true);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;
        ApplyInside(false);
    }

    private void ApplyInside(bool inside)
    {
        // Example: with disableWhileInside true, entering gives inside true and shouldFollow
        // false.
        bool shouldFollow = disableWhileInside ? !inside : inside;

        if (followers != null)
        {
            foreach (var f in followers)
            {
                if (f == null) continue;
                f.SetFollowEnabled(shouldFollow);
            }
        }
    }
}
