/*
 * Damages objects with the player tag and a Health component while a light-strength estimate at
 * their position is at or above a threshold, in whole-number amounts spaced by a fixed interval.
 * The enter, stay and exit callbacks share a dictionary of next tick times, one per Health. Enter
 * may hit at once, stay hits once the stored time has passed, and exit drops the entry. While a
 * target stays inside, the zone can also ease toward the point where a ray from the light to the
 * target strikes a blocker, and ease back to its start position otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class LightDamageZone3D : MonoBehaviour
{
    [Header("Target Filter")]
    [SerializeField] private string playerTag = "Player";

    [Header("Light Source")]
    [SerializeField] private Light sourceLight;

    [Header("Damage (Integer Ticks)")]
    [SerializeField] private int damagePerTick = 1;
    [SerializeField] private float secondsPerTick = 0.5f;

    [Header("Light Threshold")]
    [SerializeField] private float lightThreshold = 0.2f;
    [SerializeField] private float intensityNormalization = 5f;

    // =========================
    // DYNAMIC HITBOX
    // =========================
    [Header("Dynamic Hitbox Reposition (NEW)")]
    [Tooltip("If the light is blocked, move THIS trigger object to the blocker hit point (like 'where the light hits').")]
    [SerializeField] private bool repositionZoneWhenOccluded = true;

    [Tooltip("Layers that can block the light.")]
    [SerializeField] private LayerMask occluderLayers = ~0;

    [Tooltip("Offset along hit normal when snapping to blocker (prevents z-fighting / embedding).")]
    [SerializeField] private float blockerSnapOffset = 0.05f;

    [Tooltip("How quickly the zone follows the blocker point. Higher = snappier.")]
    [SerializeField] private float repositionLerpSpeed = 20f;

    [Tooltip("If true, when not occluded, zone returns to its initial position.")]
    [SerializeField] private bool returnToStartWhenNotOccluded = true;

    [Header("Debug")]
    [SerializeField] private bool logProxy = false;

    /// <summary>
    /// Keyed by Health rather than by collider, so several colliders on one target share a single
    /// timer.
    /// </summary>
    private readonly Dictionary<Health, float> nextTickTime = new Dictionary<Health, float>();
    /// <summary>
    /// Captured in Awake before any move. Both exit and the unoccluded branch of
    /// UpdateZoneReposition return the zone here.
    /// </summary>
    private Vector3 initialZonePos;

    private void Reset()
    {
        // The OnTrigger callbacks below fire only when this collider is a trigger.
        GetComponent<Collider>().isTrigger = true;
    }

    private void Awake()
    {
        initialZonePos = transform.position;

        if (sourceLight == null)
        {
            // If no Light is found here or in a parent, ComputeProxy returns 0 and the zone never
            // deals damage.
            sourceLight = GetComponentInParent<Light>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        Health health = other.GetComponentInParent<Health>();
        if (health == null)
            return;

        float proxy = ComputeProxy(sourceLight, other.transform.position);
        // Another collider of the same Health already inside keeps the shared timer's pace.
        if (proxy >= lightThreshold && (!nextTickTime.TryGetValue(health, out float nextTime) || Time.time >= nextTime))
        {
            // A damagePerTick of zero or less still deals 1.
            health.TakeDamage(Mathf.Max(1, damagePerTick));
        }

        // Set even when no damage was dealt, so OnTriggerStay waits a full interval. The 0.01
        // floor stops a zero or negative secondsPerTick from ticking every frame.
        nextTickTime[health] = Time.time + Mathf.Max(0.01f, secondsPerTick);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        Health health = other.GetComponentInParent<Health>();
        if (health == null)
            return;

        // With no entry left, a later enter counts as fresh and can hit immediately.
        nextTickTime.Remove(health);

        // Return zone when player leaves
        if (returnToStartWhenNotOccluded)
        {
            // Snaps at once, unlike the eased movement in UpdateZoneReposition.
            transform.position = initialZonePos;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        Health health = other.GetComponentInParent<Health>();
        if (health == null)
            return;

        // Dynamic zone placement
        if (repositionZoneWhenOccluded)
        {
            UpdateZoneReposition(other.transform.position);
        }

        // Uses the target's position, not the zone's, so moving the zone does not change the
        // result.
        float proxy = ComputeProxy(sourceLight, other.transform.position);

        if (logProxy)
        {
            Debug.Log($"[LightDamageZone3D] proxy={proxy:F3} threshold={lightThreshold:F3}");
        }

        if (proxy < lightThreshold)
            return;

        float interval = Mathf.Max(0.01f, secondsPerTick);

        // With no stored time, the timer starts and this frame deals no damage.
        if (!nextTickTime.TryGetValue(health, out float nextTime))
        {
            nextTickTime[health] = Time.time + interval;
            return;
        }

        // Example: secondsPerTick 0.5 and entry at 2.0 store 2.5. The first stay frame at or after
        // 2.5 hits and stores that frame's time plus 0.5.
        if (Time.time >= nextTime)
        {
            health.TakeDamage(Mathf.Max(1, damagePerTick));
            nextTickTime[health] = Time.time + interval;
        }
    }

    private void UpdateZoneReposition(Vector3 playerPos)
    {
        if (sourceLight == null || !sourceLight.enabled)
            return;

        Vector3 lightPos = sourceLight.transform.position;
        Vector3 dir = playerPos - lightPos;

        float dist = dir.magnitude;
        if (dist <= 0.0001f) return;

        dir /= dist;

        // Detection distance for blockers (limit to light range)
        float maxDist = Mathf.Min(dist, Mathf.Max(0.001f, sourceLight.range));

        // Trigger colliders are skipped, and a hit on a player-tagged collider counts as
        // unblocked.
        if (Physics.Raycast(lightPos, dir, out RaycastHit hit, maxDist, occluderLayers, QueryTriggerInteraction.Ignore) && !hit.collider.CompareTag(playerTag))
        {
            // Blocker found, move trigger zone to blocker hit point
            Vector3 targetPos = hit.point + hit.normal * blockerSnapOffset;

            // Exponential easing that does not depend on frame rate. With speed 20 and deltaTime
            // 0.02, t = 1 − e^−0.4 ≈ 0.33.
            float t = 1f - Mathf.Exp(-repositionLerpSpeed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, targetPos, t);
        }
        else if (returnToStartWhenNotOccluded)
        {
            // No blockers found, return zone to start
            float t = 1f - Mathf.Exp(-repositionLerpSpeed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, initialZonePos, t);
        }
    }

    private float ComputeProxy(Light l, Vector3 point)
    {
        if (l == null || !l.enabled)
            return 0f;

        float dist = Vector3.Distance(l.transform.position, point);

        float range = Mathf.Max(0.001f, l.range);
        if (dist >= range)
            return 0f;

        // Quadratic falloff times the intensity ratio. Example: range 10 and distance 5 give a =
        // 0.5 and falloff 0.25. Intensity 5 over normalization 5 gives 1, so the proxy is 0.25,
        // which passes the default threshold of 0.2.
        float a = Mathf.Clamp01(1f - (dist / range));
        float falloff = a * a;

        // The intensity ratio is clamped to the range 0 to 10.
        float intAdj = Mathf.Clamp(l.intensity / Mathf.Max(0.001f, intensityNormalization), 0f, 10f);

        return falloff * intAdj;
    }
}
