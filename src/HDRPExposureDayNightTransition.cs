/*
 * Blends the HDRP Exposure override on one Volume between a day setting and a night setting over
 * time. Awake finds the Exposure component in the Volume's profile and turns on the override flag
 * of every parameter the script writes. SetDay and SetNight go through StartTransition, which
 * stops any running transition and starts a coroutine. The coroutine records the current values,
 * picks day or night targets for the chosen mode, and blends toward them each frame through the
 * ease curve. ApplyTargets then writes the end values exactly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class HDRPExposureDayNightTransition : MonoBehaviour
{
    [Header("Volume")]
    [Tooltip("Drag your Global Volume here (the one affecting the camera).")]
    [SerializeField] private Volume volume;

    /// <summary>
    /// Fixed animates only compensation. Automatic also animates both adaptation speeds, and the
    /// limits too when useLimits is on.
    /// </summary>
    public enum ExposureModeChoice { UseFixedForDayAndNight, UseAutomaticWithAdaptation }

    [Header("Mode")]
    [SerializeField] private ExposureModeChoice mode = ExposureModeChoice.UseFixedForDayAndNight;

    [Header("Transitions")]
    [SerializeField] private float dayToNightSeconds = 0.6f;
    [SerializeField] private float nightToDaySeconds = 0.9f;
    /// <summary>
    /// Maps progress from 0 to 1 onto the blend factor. If it is null, progress is used as is.
    /// Mathf.Lerp clamps its factor, so curve values below 0 or above 1 stop at the start or target
    /// value.
    /// </summary>
    [SerializeField] private AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Fixed exposure (anti-flash)")]
    [SerializeField] private float dayCompensation = -0.5f;
    [SerializeField] private float nightCompensation = -2.0f;

    [Header("Automatic exposure (eye adaptation)")]
    [SerializeField] private bool useLimits = true;
    [SerializeField] private float dayLimitMin = -2f;
    [SerializeField] private float dayLimitMax =  2f;
    /// <summary>
    /// Has no initializer, so it is 0 unless set in the Inspector. With nightLimitMin at -6, the
    /// night range is -6 to 0.
    /// </summary>
    [SerializeField] private float nightLimitMax;
    [SerializeField] private float nightLimitMin = -6f;

    /// <summary>
    /// Up targets adaptationSpeedDarkToLight and Down targets adaptationSpeedLightToDark. They are
    /// read only in automatic mode.
    /// </summary>
    [SerializeField] private float dayAdaptUp = 0.35f;
    [SerializeField] private float dayAdaptDown = 1.2f;
    [SerializeField] private float nightAdaptUp = 0.25f;
    [SerializeField] private float nightAdaptDown = 1.0f;

    // optional small compensation in auto mode
    [SerializeField] private float autoDayCompensation = -0.3f;
    [SerializeField] private float autoNightCompensation = -1.8f;

    // HDRP refs
    private Exposure exposure;

    /// <summary>
    /// Holds the running transition so a new request can stop it. The new transition then starts
    /// from whatever partly blended values the old one left.
    /// </summary>
    private Coroutine routine;

    private void Awake()
    {
        if (volume == null)
        {
            Debug.LogWarning("HDRPExposureDayNightTransition: Volume not assigned.", this);
            return;
        }
        if (volume.profile == null)
        {
            Debug.LogError("HDRPExposureDayNightTransition: Volume has no profile.", this);
            return;
        }
        // On success this stores the override in exposure. On failure exposure stays null, and
        // StartTransition tries the lookup again.
        if (!volume.profile.TryGet(out exposure))
        {
            Debug.LogError("HDRPExposureDayNightTransition: Add an Exposure override to the Volume profile.", this);
            return;
        }

        // IMPORTANT: force override visible in inspector + runtime
        exposure.active = true;
        // A volume parameter whose overrideState is false is not applied in the volume blend, so
        // values written later would have no effect.
        exposure.compensation.overrideState = true;
        exposure.mode.overrideState = true;
        exposure.limitMin.overrideState = true;
        exposure.limitMax.overrideState = true;
        exposure.adaptationSpeedDarkToLight.overrideState = true;
        exposure.adaptationSpeedLightToDark.overrideState = true;
    }

    // Call this from your checkpoints
    public void SetDay()
    {
        StartTransition(false);
    }

    public void SetNight()
    {
        StartTransition(true);
    }

    private void StartTransition(bool toNight)
    {
        if (volume == null || volume.profile == null)
        {
            Debug.LogWarning("HDRPExposureDayNightTransition: Volume/Profile missing.", this);
            return;
        }

        // If exposure was missing at Awake but exists now, try again
        if (exposure == null && !volume.profile.TryGet(out exposure))
        {
            Debug.LogWarning("HDRPExposureDayNightTransition: Exposure override missing.", this);
            return;
        }

        // Only one transition runs at a time. Stopping the old one keeps two coroutines from
        // writing the same parameters.
        if (routine != null) StopCoroutine(routine);
        float dur = toNight ? dayToNightSeconds : nightToDaySeconds;
        routine = StartCoroutine(TransitionRoutine(toNight, Mathf.Max(0f, dur)));
    }

    private IEnumerator TransitionRoutine(bool toNight, float duration)
    {
        // Start values
        float startComp = exposure.compensation.value;

        // Limits and speeds are recorded even in fixed mode. There they only seed the targets,
        // which ApplyTargets never writes.
        float startMin = exposure.limitMin.value;
        float startMax = exposure.limitMax.value;

        float startUp = exposure.adaptationSpeedDarkToLight.value;
        float startDown = exposure.adaptationSpeedLightToDark.value;

        // Set mode
        exposure.mode.value = (mode == ExposureModeChoice.UseFixedForDayAndNight)
            ? ExposureMode.Fixed
            : ExposureMode.Automatic;

        // Targets
        float targetComp;
        // Targets start at the current values, so anything the mode does not drive ends where it
        // began.
        float targetMin = startMin;
        float targetMax = startMax;

        float targetUp = startUp;
        float targetDown = startDown;

        if (mode == ExposureModeChoice.UseFixedForDayAndNight)
        {
            targetComp = toNight ? nightCompensation : dayCompensation;

            // Fixed mode mostly uses compensation/fixed EV.
            // Keep limits untouched.
        }
        else
        {
            // Automatic adaptation:
            targetComp = toNight ? autoNightCompensation : autoDayCompensation;

            // With useLimits off, the limits keep their current values and are never written, in
            // the loop or in ApplyTargets.
            if (useLimits)
            {
                if (toNight)
                {
                    targetMin = nightLimitMin;
                    targetMax = nightLimitMax;
                }
                else
                {
                    targetMin = dayLimitMin;
                    targetMax = dayLimitMax;
                }
            }

            // Adaptation speeds change in automatic mode whether or not limits are used.
            targetUp   = toNight ? nightAdaptUp : dayAdaptUp;
            targetDown = toNight ? nightAdaptDown : dayAdaptDown;
        }

        // Instant changes
        if (duration <= 0f)
        {
            // With a zero duration, the end values are written in the same call and no frame is
            // yielded.
            ApplyTargets(targetComp, targetMin, targetMax, targetUp, targetDown);
            yield break;
        }

        // Smooth lerp
        float t = 0f;
        // Example: with a duration of 0.6 and frames of 0.25 s, t runs 0.25, 0.5, 0.75. The last
        // pass clamps a to 1, so the curve is read at its end before the loop exits.
        while (t < duration)
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / duration);
            float k = (ease != null) ? ease.Evaluate(a) : a;

            // Compensation is blended in both modes. Mode was already set once before the loop and
            // is not blended.
            exposure.compensation.value = Mathf.Lerp(startComp, targetComp, k);

            if (mode == ExposureModeChoice.UseAutomaticWithAdaptation)
            {
                if (useLimits)
                {
                    exposure.limitMin.value = Mathf.Lerp(startMin, targetMin, k);
                    exposure.limitMax.value = Mathf.Lerp(startMax, targetMax, k);
                }

                exposure.adaptationSpeedDarkToLight.value = Mathf.Lerp(startUp, targetUp, k);
                exposure.adaptationSpeedLightToDark.value = Mathf.Lerp(startDown, targetDown, k);
            }

            // Waits one frame, so each step advances by that frame's scaled deltaTime.
            yield return null;
        }

        // Writes the exact targets even when the ease curve does not end at 1.
        ApplyTargets(targetComp, targetMin, targetMax, targetUp, targetDown);
    }

    /// <summary>
    /// Writes the same set of parameters the loop writes for the current mode, so the final step
    /// matches the blended ones.
    /// </summary>
    private void ApplyTargets(float comp, float min, float max, float up, float down)
    {
        exposure.compensation.value = comp;

        if (mode == ExposureModeChoice.UseAutomaticWithAdaptation)
        {
            if (useLimits)
            {
                exposure.limitMin.value = min;
                exposure.limitMax.value = max;
            }

            exposure.adaptationSpeedDarkToLight.value = up;
            exposure.adaptationSpeedLightToDark.value = down;
        }
    }
}
