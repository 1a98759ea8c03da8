/*
 * Deals integer damage over time to a tagged player standing inside this trigger while a light is
 * judged to be blocked from them, and can slide the trigger towards the point where the light is
 * blocked. Each enter or stay callback resolves the player's Health, runs the shadow test (a
 * brightness proxy plus a raycast from the light), optionally repositions the zone, then ticks
 * damage against a per-Health timer. Two dictionaries keyed by Health hold the shared state: when
 * the next tick is due and when the target was last seen lit. Exit clears both for that Health.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class ShadowDamageZone3D : MonoBehaviour
{
    [Header("Light Source (the light that creates the shadow)")]
    [SerializeField] private Light sourceLight;

    [Header("Target Filter")]
    [SerializeField] private string playerTag = "Player";

    [Header("Damage (Integer Ticks)")]
    [SerializeField] private int damagePerTick = 1;
    [SerializeField] private float secondsPerTick = 0.5f;

    [Header("Light Threshold")]
    [Tooltip("If light proxy is BELOW this, we consider the player 'in shadow' (when not requiring occlusion).")]
    [SerializeField] private float lightThreshold = 0.2f;
    [Tooltip("Used to normalize light intensity into a stable proxy.")]
    [SerializeField] private float intensityNormalization = 5f;

    [Header("Occlusion (Shadow test)")]
    [Tooltip("Layers that can block the light (walls, props, platforms...).")]
    [SerializeField] private LayerMask occluderLayers = ~0;
    [Tooltip("If true, 'shadow' requires an occluder hit. If false, shadow also happens when light is weak/far.")]
    [SerializeField] private bool requireOcclusionToCountAsShadow = true;
    [Tooltip("Small offset upward to avoid ray hitting tiny floor edges / own collider too easily.")]
    [SerializeField] private float playerRayOffsetUp = 0.05f;

    [Header("Anti-flicker (NEW)")]
    [Tooltip("When the player becomes lit (shadow removed), push the next tick forward by this many seconds.\n" +
             "This prevents 'shadow flicker' from still damaging you.")]
    [SerializeField] private float litGraceSeconds = 0.25f;
    [Tooltip("If true, we do NOT deal an immediate tick when entering shadow if we were just lit a moment ago.")]
    [SerializeField] private bool blockImmediateTickAfterLit = true;

    [Header("Dynamic Hitbox Reposition (NEW)")]
    [Tooltip("If shadow is caused by an occluder, move THIS trigger object to the blocker hit point (like 'shadow hotspot').")]
    [SerializeField] private bool repositionZoneWhenOccluded = true;

    [Tooltip("If true, when not occluded, zone returns to its initial position.")]
    [SerializeField] private bool returnToStartWhenNotOccluded = true;

    [Tooltip("How quickly the zone follows the blocker point. Higher = snappier.")]
    [SerializeField] private float repositionLerpSpeed = 20f;

    [Tooltip("Offset along blocker normal to avoid embedding in the collider.")]
    [SerializeField] private float blockerNormalOffset = 0.05f;

    [Tooltip("Extra offset from blocker towards the player (so the zone sits slightly in the shadow side).")]
    [SerializeField] private float towardPlayerOffset = 0.15f;

    [Header("Debug")]
    [SerializeField] private bool logState = false;

    /// <summary>
    /// Time at or after which the next damage tick may land, keyed by Health so several colliders
    /// on one player share a single pace.
    /// </summary>
    private readonly Dictionary<Health, float> nextTickTime = new Dictionary<Health, float>();
    /// <summary>
    /// Last time each Health was seen lit; read by CanDoImmediateTick to hold back an entry tick
    /// right after light.
    /// </summary>
    private readonly Dictionary<Health, float> lastLitTime = new Dictionary<Health, float>();

    /// <summary>
    /// Captured in Awake; the repositioning code moves the zone back to this world position.
    /// </summary>
    private Vector3 initialZonePos;

    private void Reset()
    {
        // Trigger callbacks only fire for trigger colliders, so the collider is made a trigger
        // when the component is added or reset in the editor.
        GetComponent<Collider>().isTrigger = true;
    }

    private void Awake()
    {
        initialZonePos = transform.position;

        if (sourceLight == null)
        {
            // Falls back to a Light on this object or one of its parents when none is assigned.
            sourceLight = GetComponentInParent<Light>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        // Looking in parents lets any child collider of the player map to the same Health.
        Health hp = other.GetComponentInParent<Health>();
        if (hp == null) return;

        bool shadow = IsInShadow(other.transform, out RaycastHit occluderHit, out bool occluded);

        // If occluded, move the zone to the blocker hit point (approx edge line / shadow boundary)
        if (repositionZoneWhenOccluded)
        {
            UpdateZoneReposition(other.transform.position, occluded, occluderHit);
        }

        // Another collider of the same Health already inside keeps the shared timer's pace.
        if (shadow && CanDoImmediateTick(hp) && (!nextTickTime.TryGetValue(hp, out float next) || Time.time >= next))
        {
            hp.TakeDamage(Mathf.Max(1, damagePerTick));
        }

        // The timer is rearmed even when no damage was dealt, so with secondsPerTick 0.5 an entry
        // at time 10 makes the next tick due at 10.5.
        nextTickTime[hp] = Time.time + Mathf.Max(0.01f, secondsPerTick);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        Health hp = other.GetComponentInParent<Health>();
        if (hp == null) return;

        // Dropping both entries means a later entry starts with no timer and no lit history, so it
        // can tick immediately.
        nextTickTime.Remove(hp);
        lastLitTime.Remove(hp);

        if (returnToStartWhenNotOccluded)
        {
            // Snaps straight back, unlike the smoothed return used while inside.
            transform.position = initialZonePos;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag(playerTag)) return;

        Health hp = other.GetComponentInParent<Health>();
        if (hp == null) return;

        bool shadow = IsInShadow(other.transform, out RaycastHit occluderHit, out bool occluded);

        // Keep zone aligned while player/blocker moves
        if (repositionZoneWhenOccluded)
        {
            UpdateZoneReposition(other.transform.position, occluded, occluderHit);
        }

        if (logState)
        {
            Debug.Log($"[ShadowDamageZone3D] shadow={shadow} occluded={occluded}");
        }

        // Zero or negative secondsPerTick is clamped to 0.01 seconds.
        float period = Mathf.Max(0.01f, secondsPerTick);

        // Every lit frame refreshes the lit time and pushes the tick out. With grace 0.25, being
        // lit at 3.0 sets the tick to 3.25, so shadow again at 3.1 waits until 3.25. With grace 0
        // the old timer stays and a due tick can land on the first shadow frame.
        if (!shadow)
        {
            // Mark as "lit" so we can prevent immediate tick-after-light
            lastLitTime[hp] = Time.time;

            // Optional: add a little anti-flicker delay before damage resumes
            if (litGraceSeconds > 0f)
            {
                nextTickTime[hp] = Time.time + litGraceSeconds;
            }
            return;
        }

        // With no timer yet, the first shadow frame only arms it, so damage starts one period
        // later.
        if (!nextTickTime.TryGetValue(hp, out float t))
        {
            nextTickTime[hp] = Time.time + period;
            return;
        }

        if (Time.time >= t)
        {
            // At least 1 damage is dealt even if damagePerTick is zero or negative.
            hp.TakeDamage(Mathf.Max(1, damagePerTick));
            nextTickTime[hp] = Time.time + period;
        }
    }

    private bool CanDoImmediateTick(Health hp)
    {
        // The lit time only counts as recent while no more than litGraceSeconds have passed. With
        // grace 0.25, lit at 5.0 and re-entering at 5.2 gives 0.2, which is not above 0.25, so no
        // entry tick.
        if (!blockImmediateTickAfterLit) return true;

        // If we were recently lit, we postpone immediate tick a bit.
        if (!lastLitTime.TryGetValue(hp, out float t)) return true;

        return (Time.time - t) > litGraceSeconds;
    }

    private bool IsInShadow(Transform target, out RaycastHit occluderHit, out bool occluded)
    {
        occluderHit = default;
        occluded = false;

        // No light or a disabled light counts as shadow, and occluded stays false, so the zone
        // drifts back towards its start.
        if (sourceLight == null || !sourceLight.enabled) return true;

        // The ray aims at a point slightly above the target's pivot.
        Vector3 targetPos = target.position + Vector3.up * playerRayOffsetUp;

        // 1) Light weakness test
        float proxy = ComputeProxy(sourceLight, targetPos);
        // Worked example for ComputeProxy: range 10, distance 5, intensity 5, normalization 5
        // gives 0.5 squared times 1 = 0.25, which is not below the 0.2 threshold, so not weak.
        bool weak = proxy < lightThreshold;

        // 2) Occlusion test: getting occluder info regardless of "requireOcclusion..."
        occluded = TryGetOccluderHit(sourceLight, targetPos, out occluderHit);

        // In this mode the weakness result is computed but only occlusion decides.
        if (requireOcclusionToCountAsShadow) return occluded;

        return weak || occluded;
    }

    private bool TryGetOccluderHit(Light l, Vector3 targetPos, out RaycastHit hit)
    {
        hit = default;

        Vector3 origin = l.transform.position;
        Vector3 dir = (targetPos - origin);
        float dist = dir.magnitude;

        // A target sitting on the light's position cannot be tested, so it counts as not occluded.
        if (dist <= 0.0001f) return false;
        dir /= dist;

        // The ray stops at the player or at the light's range, whichever is nearer. Blockers
        // behind the player or out of range never count. Trigger colliders, including this zone,
        // and the player's own tagged colliders are ignored.
        float maxDist = Mathf.Min(dist, Mathf.Max(0.001f, l.range));

        // Hit FIRST blocker along ray origin->player
        if (Physics.Raycast(origin, dir, out hit, maxDist, occluderLayers, QueryTriggerInteraction.Ignore) && !hit.collider.CompareTag(playerTag))
        {
            // Blocker is before player => player is shadowed
            return true;
        }

        return false;
    }

    private float ComputeProxy(Light l, Vector3 point)
    {
        float distance = Vector3.Distance(l.transform.position, point);
        // Clamping range avoids a division by zero for a light with zero range.
        float range = Mathf.Max(0.001f, l.range);

        if (distance >= range) return 0f;

        float rangeFactor = Mathf.Clamp01(1f - (distance / range));
        float rangeFactor2 = rangeFactor * rangeFactor;

        // Intensity is scaled by the normalization value and clamped to 0..10, so very bright
        // lights cannot dominate without limit.
        float intensityFactor = Mathf.Clamp(l.intensity / Mathf.Max(0.001f, intensityNormalization), 0f, 10f);

        return rangeFactor2 * intensityFactor;
    }

    private void UpdateZoneReposition(Vector3 playerPos, bool occluded, RaycastHit hit)
    {
        if (!occluded)
        {
            if (returnToStartWhenNotOccluded)
            {
                // Move back to original position smoothly
                float k = 1f - Mathf.Exp(-repositionLerpSpeed * Time.deltaTime);
                transform.position = Vector3.Lerp(transform.position, initialZonePos, k);
            }
            return;
        }

        // Move to blocker hit point, pushed slightly towards the player side
        Vector3 toPlayerFromBlocker = (playerPos - hit.point).normalized;

        // The target sits just off the blocker surface along its normal, nudged towards the
        // player. If the player is exactly at the hit point, the normalized direction is zero and
        // only the normal offset applies.
        Vector3 desired =
            hit.point +
            hit.normal * blockerNormalOffset +
            toPlayerFromBlocker * Mathf.Max(0f, towardPlayerOffset);

        float t = 1f - Mathf.Exp(-repositionLerpSpeed * Time.deltaTime);
        transform.position = Vector3.Lerp(transform.position, desired, t);
    }
}
