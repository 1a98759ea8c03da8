/*
 * Switches a scene between day and night on a key press and applies the new state to a set of
 * lights, an optional exposure controller, and objects that rotate, fade or turn on and off. Awake
 * records each light's day values and each rotation target's starting orientation, then puts faded
 * and toggled objects into their day state. TryToggle flips the shared isNight flag first, and
 * every Apply method then reads that flag. Each smooth change keeps a handle to its coroutine and
 * stops it before starting a new one. A toggle during a transition therefore continues from the
 * current values rather than jumping.
 */
using System.Collections.Generic;
using UnityEngine;

public class DayNightLightToggle : MonoBehaviour
{
    // ---------------------- INPUT ----------------------
    [Header("Input")]
    [SerializeField] private KeyCode toggleKey = KeyCode.E;

    // ---------------------- SPAM PROTECTION ----------------------
    [Header("Toggle Cooldown")]
    [SerializeField] private float toggleCooldown = 0.5f;
    /// <summary>
    /// Cleared by ToggleCooldownRoutine for toggleCooldown seconds after each accepted toggle. Key
    /// presses in that window are dropped, not queued.
    /// </summary>
    private bool canToggle = true;

    // ---------------------- LIGHTS ----------------------
    [Header("Lights to control (add as many as you want)")]
    [SerializeField] private List<Light> lights = new List<Light>();

    [Header("Optional: HDRP Exposure transitions (eye adaptation control)")]
    [Tooltip("Assign HDRPExposureDayNightTransition here if you use HDRP and want exposure transitions.")]
    [SerializeField] private HDRPExposureDayNightTransition exposureController;

    [Header("Night mode target settings")]
    [SerializeField] private float nightTemperatureKelvin = 12000f;
    /// <summary>
    /// An absolute value written to every light at night, not a scale of the captured day
    /// intensity. dayIntensityMultiplier does not affect it.
    /// </summary>
    [SerializeField] private float nightIntensity = 0.3f;

    [Header("Light transition (anti-flashbang)")]
    [Tooltip("Seconds to transition when switching to DAY (restoring captured day values). 0 = instant.")]
    [SerializeField] private float dayTransitionSeconds = 0.35f;

    [Tooltip("Seconds to transition when switching to NIGHT. 0 = instant.")]
    [SerializeField] private float nightTransitionSeconds = 0.35f;

    [Tooltip("Easing curve for light transitions. (0..1 -> 0..1).")]
    [SerializeField] private AnimationCurve lightEase = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Day brightness control (helps reduce 'super bright' day)")]
    [Tooltip("Multiplies restored DAY intensities. 0.5 = half as bright.")]
    [SerializeField] private float dayIntensityMultiplier = 1f; // set e.g. 0.3f if day is super bright
    [Tooltip("Clamps restored DAY intensities to this max (useful in HDRP physical units).")]
    [SerializeField] private float dayMaxIntensity = 999999f;

    [Header("Behavior")]
    [SerializeField] private bool forceUseColorTemperature = true;
    /// <summary>
    /// When false, switching to day keeps whatever the lights show at night. The instant path
    /// returns early, and the smooth path targets the current values.
    /// </summary>
    [SerializeField] private bool restoreDayValuesOnToggleBack = true;
    [SerializeField] private bool logToggle = true;

    /// <summary>
    /// Filled only in Awake from the lights list as it is then. A light added to the list later has
    /// no entry and is left unchanged when switching to day.
    /// </summary>
    private readonly Dictionary<Light, DayLightState> dayLightStates = new Dictionary<Light, DayLightState>();
    /// <summary>
    /// Only one light transition runs at a time for all lights. A new toggle stops it, and the next
    /// transition starts from the mid-transition values.
    /// </summary>
    private Coroutine lightRoutine;

    /// <summary>
    /// Snapshot of the three light properties that night mode overwrites, so day can put them back.
    /// </summary>
    private struct DayLightState
    {
        public bool useColorTemperature;
        public float colorTemperature;
        public float intensity;
    }

    // ---------------------- ROTATION OBJECTS ----------------------
    [Header("Objects to rotate on toggle")]
    [SerializeField] private List<RotationEntry> rotations = new List<RotationEntry>();

    public enum AxisChoice { X, Y, Z }
    public enum RotationDirection { Clockwise, CounterClockwise }
    public enum RotationMode { Instant, Smooth }
    /// <summary>
    /// World rotates about fixed world axes. LocalInitial rotates about the target's right, up or
    /// forward as recorded when the target was first registered, so later rotation of the object
    /// does not change the axis.
    /// </summary>
    public enum AxisSpace { World, LocalInitial } // LocalInitial = in the object's initial orientation

    [System.Serializable]
    public class RotationEntry
    {
        public Transform target;

        [Header("Axis")]
        public AxisChoice axis;

        [Tooltip("Degrees applied when toggling to NIGHT. DAY returns to baseline.")]
        public float degrees = 180f;

        /// <summary>
        /// Clockwise multiplies degrees by +1 and CounterClockwise by -1 before
        /// Quaternion.AngleAxis. How that looks on screen depends on the axis and the viewpoint.
        /// </summary>
        public RotationDirection direction;

        public RotationMode mode;
        public AxisSpace axisSpace = AxisSpace.LocalInitial;

        [Tooltip("Smooth rotation speed (degrees per second). Only used if mode = Smooth.")]
        public float smoothSpeedDegPerSec = 360f;

        /// <summary>
        /// A disabled entry is skipped when toggling, but CaptureInitialRotationStates still
        /// records its target's baseline.
        /// </summary>
        [Header("How it rotates")]
        public bool enabled = true;
    }

    /// <summary>
    /// Baselines are keyed by Transform, and the first entry for a target wins. If two enabled
    /// entries share a target, the later one in the list stops the earlier one's coroutine and sets
    /// its own rotation, so only the last one shows.
    /// </summary>
    private readonly Dictionary<Transform, Quaternion> initialRot = new Dictionary<Transform, Quaternion>();
    private readonly Dictionary<Transform, Vector3> initialRight = new Dictionary<Transform, Vector3>();
    private readonly Dictionary<Transform, Vector3> initialUp = new Dictionary<Transform, Vector3>();
    private readonly Dictionary<Transform, Vector3> initialForward = new Dictionary<Transform, Vector3>();
    /// <summary>
    /// Running smooth-rotation coroutine per target, or null after an instant rotation.
    /// </summary>
    private readonly Dictionary<Transform, Coroutine> activeRotation = new Dictionary<Transform, Coroutine>();

    // ---------------------- FADE OBJECTS ----------------------
    [Header("Objects to fade on toggle")]
    [SerializeField] private List<FadeEntry> fades = new List<FadeEntry>();

    /// <summary>
    /// Chooses which of opaqueAlpha and transparentAlpha is used in day and in night.
    /// </summary>
    public enum FadePattern { OpaqueInDay_TransparentInNight, TransparentInDay_OpaqueInNight }
    public enum FadeMode { Instant, Smooth }

    [System.Serializable]
    public class FadeEntry
    {
        [Tooltip("Drag a GameObject/Transform that has SpriteRenderer OR CanvasGroup OR Renderer.")]
        public Transform target;

        [Header("Behavior")]
        public FadePattern pattern;

        /// <summary>
        /// Clamped to 0..1 again in ComputeTargetAlpha, so values set from code outside the slider
        /// range still end up valid.
        /// </summary>
        [Tooltip("Alpha when 'transparent'. Usually 0.")]
        [Range(0f, 1f)] public float transparentAlpha = 0f;

        [Tooltip("Alpha when 'opaque'. Usually 1.")]
        [Range(0f, 1f)] public float opaqueAlpha = 1f;

        /// <summary>
        /// Evaluated with the normalized time 0..1 and used as the lerp factor. When it is null,
        /// the fade is linear.
        /// </summary>
        [Tooltip("Optional easing curve for fade. If null, linear.")]
        public AnimationCurve ease;

        public bool enabled = true;

        public FadeMode mode = FadeMode.Smooth;

        /// <summary>
        /// A value of 0 or less makes the fade instant even in Smooth mode.
        /// </summary>
        [Tooltip("Seconds to fade when Smooth.")]
        public float duration = 0.35f;

        /// <summary>
        /// Awake applies the day alpha for this pattern immediately. For
        /// TransparentInDay_OpaqueInNight that means the transparent alpha.
        /// </summary>
        [Header("Optional")]
        [Tooltip("If true, we apply the starting alpha immediately on Awake (DAY state).")]
        public bool applyOnAwake = true;
    }

    /// <summary>
    /// Running fade coroutine per target, or null after an instant fade.
    /// </summary>
    private readonly Dictionary<Transform, Coroutine> activeFade = new Dictionary<Transform, Coroutine>();

    // ---------------------- ENABLE / DISABLE OBJECTS ----------------------
    [Header("Objects to enable/disable on toggle")]
    [SerializeField] private List<EnableEntry> enableObjects = new List<EnableEntry>();

    public enum EnablePattern
    {
        EnabledInDay_DisabledInNight,
        DisabledInDay_EnabledInNight
    }

    [System.Serializable]
    public class EnableEntry
    {
        [Tooltip("Drag any GameObject/Transform you want to toggle active/inactive.")]
        public Transform target;

        [Header("When is it active?")]
        public EnablePattern pattern;

        public bool enabled = true;

        /// <summary>
        /// isNight is always false during Awake, so this always applies the day state.
        /// </summary>
        [Tooltip("If true, applies correct active state on Awake using the initial isNight value (default = DAY).")]
        public bool applyOnAwake = true;
    }

    // ---------------------- STATE (READ-ONLY) ----------------------
    public bool IsNight => isNight;
    /// <summary>
    /// Starts false, so the component always begins in day, and only TryToggle changes it.
    /// </summary>
    private bool isNight;

    /// <summary>
    /// Captures the light values before any code here changes the lights. The lights must therefore
    /// show their day look when the scene starts, because that is what day mode restores.
    /// </summary>
    private void Awake()
    {
        CaptureDayLightStates();
        CaptureInitialRotationStates();

        // Initialize fades to DAY state immediately (opaque) on Awake
        for (int i = 0; i < fades.Count; i++)
        {
            var e = fades[i];
            if (e == null || !e.enabled || e.target == null) continue;
            if (!e.applyOnAwake) continue;

            ApplyAlphaImmediate(e.target, ComputeTargetAlpha(e, night: false));
        }

        // Initialize enabled/disabled objects to DAY state immediately on Awake
        ApplyEnableObjects(initial: true);
    }

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
            TryToggle();
    }

    private void TryToggle()
    {
        if (!canToggle) return;

        // The cooldown starts before anything else, so even a toggle whose effects are still
        // running blocks the next one for toggleCooldown seconds.
        StartCoroutine(ToggleCooldownRoutine());

        // Flipped before the Apply calls, because all of them read isNight rather than taking it
        // as a parameter.
        isNight = !isNight;

        if (logToggle)
            Debug.Log($"DayNightLightToggle: {(isNight ? "NIGHT" : "DAY")}");

        // Exposure (optional)
        if (exposureController != null)
        {
            if (isNight) exposureController.SetNight();
            else exposureController.SetDay();
        }

        // All subsystems start in the same frame, and their durations are independent. Lights,
        // rotations and fades can therefore finish at different times.
        ApplyLightsWithTransition();
        ApplyRotations();
        ApplyFades();
        ApplyEnableObjects(initial: false);
    }

    private System.Collections.IEnumerator ToggleCooldownRoutine()
    {
        canToggle = false;
        yield return new WaitForSeconds(toggleCooldown);
        canToggle = true;
    }

    // ---------------------- ENABLE/DISABLE OBJECTS ----------------------
    private void ApplyEnableObjects(bool initial)
    {
        if (enableObjects == null || enableObjects.Count == 0) return;

        for (int i = 0; i < enableObjects.Count; i++)
        {
            var e = enableObjects[i];
            if (e == null || !e.enabled || e.target == null) continue;

            // When initial, respect the per-entry "applyOnAwake"
            if (initial && !e.applyOnAwake) continue;

            // Computed from the current isNight, so the same method serves both Awake and toggles.
            // Changes are instant, with no coroutine to cancel.
            bool shouldBeActive = ComputeActiveState(e, isNight);

            // Direct active change (instant)
            e.target.gameObject.SetActive(shouldBeActive);
        }
    }

    /// <summary>
    /// Example: with DisabledInDay_EnabledInNight, activeInNight is true. Day returns false and
    /// night returns true. The other pattern gives the opposite.
    /// </summary>
    private bool ComputeActiveState(EnableEntry e, bool night)
    {
        // EnabledInDay_DisabledInNight:
        //  - DAY: active = true, NIGHT: active = false
        // DisabledInDay_EnabledInNight:
        //  - DAY: active = false, NIGHT: active = true
        bool activeInNight = e.pattern == EnablePattern.DisabledInDay_EnabledInNight;

        if (!night) return !activeInNight; // invert for day
        return activeInNight;
    }

    // ---------------------- LIGHTS ----------------------
    private void CaptureDayLightStates()
    {
        dayLightStates.Clear();

        for (int i = 0; i < lights.Count; i++)
        {
            var l = lights[i];
            if (l == null) continue;

            // Keyed by Light, so a light listed twice gets one entry, holding the same values.
            dayLightStates[l] = new DayLightState
            {
                useColorTemperature = l.useColorTemperature,
                colorTemperature = l.colorTemperature,
                intensity = l.intensity
            };
        }
    }

    private void ApplyLightsWithTransition()
    {
        if (lights == null || lights.Count == 0) return;

        // Stopping the old routine before starting the next lets LerpLights read the half-finished
        // values as its start.
        if (lightRoutine != null) StopCoroutine(lightRoutine);

        float duration = isNight ? nightTransitionSeconds : dayTransitionSeconds;

        if (duration <= 0f)
        {
            if (isNight) ApplyNightInstant();
            else ApplyDayInstant();
            return;
        }

        lightRoutine = StartCoroutine(LerpLights(duration, toNight: isNight));
    }

    private void ApplyNightInstant()
    {
        for (int i = 0; i < lights.Count; i++)
        {
            var l = lights[i];
            if (l == null) continue;

            // When the force option is off, the flag is left as it is. The temperature is still
            // written, but a light only uses it when useColorTemperature is true.
            if (forceUseColorTemperature) l.useColorTemperature = true;

            l.colorTemperature = nightTemperatureKelvin;
            l.intensity = nightIntensity;
        }
    }

    private void ApplyDayInstant()
    {
        // With restoring off, an instant switch to day changes no light at all.
        if (!restoreDayValuesOnToggleBack) return;

        for (int i = 0; i < lights.Count; i++)
        {
            var l = lights[i];
            if (l == null) continue;

            if (dayLightStates.TryGetValue(l, out var state))
            {
                l.useColorTemperature = state.useColorTemperature;
                l.colorTemperature = state.colorTemperature;

                // Example: captured 10, multiplier 0.5, max 3 gives min(5, 3) = 3.
                float targetIntensity = state.intensity * Mathf.Max(0f, dayIntensityMultiplier);
                targetIntensity = Mathf.Min(targetIntensity, dayMaxIntensity);

                l.intensity = targetIntensity;
            }
        }
    }

    private System.Collections.IEnumerator LerpLights(float duration, bool toNight)
    {
        // The arrays are sized and indexed in the same order as the lights list at the start. Null
        // lights keep zero slots and are skipped in every loop below.
        int n = lights.Count;

        float[] startIntensity = new float[n];
        float[] startTemp = new float[n];
        bool[] startUseTemp = new bool[n];

        float[] targetIntensity = new float[n];
        float[] targetTemp = new float[n];
        bool[] targetUseTemp = new bool[n];

        for (int i = 0; i < n; i++)
        {
            var l = lights[i];
            if (l == null) continue;

            startIntensity[i] = l.intensity;
            startTemp[i] = l.colorTemperature;
            startUseTemp[i] = l.useColorTemperature;

            if (toNight)
            {
                // Only ever turns temperature mode on when going to night. It never turns it off.
                targetUseTemp[i] = forceUseColorTemperature || l.useColorTemperature;
                targetTemp[i] = nightTemperatureKelvin;
                targetIntensity[i] = nightIntensity;
            }
            else
            {
                // Uses the same multiplier and cap as ApplyDayInstant, so the smooth and instant
                // paths end on identical values.
                if (!restoreDayValuesOnToggleBack || !dayLightStates.TryGetValue(l, out var sday))
                {
                    // Target equals start, so the day transition with restoring off, or for a light
                    // not captured in Awake, leaves the lights unchanged.
                    targetUseTemp[i] = l.useColorTemperature;
                    targetTemp[i] = l.colorTemperature;
                    targetIntensity[i] = l.intensity;
                }
                else
                {
                    targetUseTemp[i] = sday.useColorTemperature;
                    targetTemp[i] = sday.colorTemperature;

                    float adjusted = sday.intensity * Mathf.Max(0f, dayIntensityMultiplier);
                    adjusted = Mathf.Min(adjusted, dayMaxIntensity);
                    targetIntensity[i] = adjusted;
                }
            }
        }

        // Time accumulates from Time.deltaTime. For example, 0.35 s at 60 fps takes about 21
        // frames, and the last frame clamps x to 1.
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float x = Mathf.Clamp01(t / duration);
            // When no curve is set, the factor is linear. The curve's value at 1 decides how close
            // the loop gets to the target before the final assignment.
            float e = (lightEase != null) ? lightEase.Evaluate(x) : x;

            for (int i = 0; i < n; i++)
            {
                var l = lights[i];
                if (l == null) continue;

                // Intensity and temperature blend every frame. The useColorTemperature switch only
                // happens once the eased factor reaches 0.999, normally the last frame, so the
                // mode does not change halfway through the blend.
                l.intensity = Mathf.Lerp(startIntensity[i], targetIntensity[i], e);
                l.colorTemperature = Mathf.Lerp(startTemp[i], targetTemp[i], e);

                // Avoid hard flip mid-way unless you want it
                if (e >= 0.999f)
                    l.useColorTemperature = targetUseTemp[i];
            }

            yield return null;
        }

        // clamp at end
        for (int i = 0; i < n; i++)
        {
            var l = lights[i];
            if (l == null) continue;

            // Exact final values, written even if the curve never reaches 1 or the loop ends short
            // of it.
            l.intensity = targetIntensity[i];
            l.colorTemperature = targetTemp[i];
            l.useColorTemperature = targetUseTemp[i];
        }
    }

    // ---------------------- ROTATIONS ----------------------
    private void CaptureInitialRotationStates()
    {
        initialRot.Clear();
        initialRight.Clear();
        initialUp.Clear();
        initialForward.Clear();

        for (int i = 0; i < rotations.Count; i++)
        {
            var e = rotations[i];
            if (e == null || e.target == null) continue;

            var t = e.target;

            // The first entry for a target wins. A later entry with the same target does not
            // overwrite the baseline.
            if (!initialRot.ContainsKey(t))
            {
                initialRot[t] = t.rotation;
                initialRight[t] = t.right;
                initialUp[t] = t.up;
                initialForward[t] = t.forward;
            }
        }
    }

    private void ApplyRotations()
    {
        for (int i = 0; i < rotations.Count; i++)
        {
            var e = rotations[i];
            if (e == null || !e.enabled || e.target == null) continue;

            var t = e.target;

            // Registers a target that had no baseline in Awake. Its baseline becomes its rotation
            // at the moment of this toggle.
            if (!initialRot.ContainsKey(t))
            {
                initialRot[t] = t.rotation;
                initialRight[t] = t.right;
                initialUp[t] = t.up;
                initialForward[t] = t.forward;
            }

            // The target is computed from the recorded baseline, not from the current rotation.
            // Day always returns to the baseline and night is always baseline plus the angle, so
            // toggles never accumulate.
            Quaternion targetRot = ComputeTargetRotation(e, t);

            // Cancel existing rotation on this object
            if (activeRotation.TryGetValue(t, out var running) && running != null)
                StopCoroutine(running);

            if (e.mode == RotationMode.Instant)
            {
                t.rotation = targetRot;
                // Null marks the target as having no running rotation, which the next toggle's
                // TryGetValue check relies on.
                activeRotation[t] = null;
            }
            else
            {
                activeRotation[t] = StartCoroutine(RotateSmooth(t, targetRot, e.smoothSpeedDegPerSec));
            }
        }
    }

    private Quaternion ComputeTargetRotation(RotationEntry e, Transform t)
    {
        Quaternion baseRot = initialRot[t];

        if (!isNight)
            return baseRot;

        float sign = (e.direction == RotationDirection.Clockwise) ? 1f : -1f;
        float angle = sign * e.degrees;

        Vector3 axis = GetAxisVector(e, t);
        // Both the axis vectors and baseRot are in world space, so the extra turn is multiplied on
        // the left. Example: 90 degrees Clockwise about initialUp gives AngleAxis(90, up) *
        // baseRot.
        return Quaternion.AngleAxis(angle, axis) * baseRot;
    }

    private Vector3 GetAxisVector(RotationEntry e, Transform t)
    {
        // If the object has a parent, using Transform.right/up/forward (world space) would rotate around wrong axes.
        // So we use the object's initial orientation axes captured at the start.
        if (e.axisSpace == AxisSpace.World)
        {
            // Uses fixed world directions, ignoring the object's own orientation.
            return e.axis switch
            {
                AxisChoice.X => Vector3.right,
                AxisChoice.Y => Vector3.up,
                _ => Vector3.forward
            };
        }

        // LocalInitial
        return e.axis switch
        {
            AxisChoice.X => initialRight[t],
            AxisChoice.Y => initialUp[t],
            _ => initialForward[t]
        };
    }

    private System.Collections.IEnumerator RotateSmooth(Transform t, Quaternion targetRot, float speedDegPerSec)
    {
        // A speed of 0 or less would never arrive, so the rotation snaps instead.
        if (speedDegPerSec <= 0f)
        {
            t.rotation = targetRot;
            yield break;
        }

        while (true)
        {
            // Within 0.1 degrees the rotation snaps to the exact target, so float steps cannot
            // leave it short forever.
            float angleLeft = Quaternion.Angle(t.rotation, targetRot);
            if (angleLeft <= 0.1f)
            {
                t.rotation = targetRot;
                break;
            }

            // RotateTowards moves at most step degrees along the shortest path. At 360 degrees per
            // second, a 180 degree turn takes about 0.5 s. An angle over 180, such as 270, is
            // reached by turning 90 degrees the other way.
            float step = speedDegPerSec * Time.deltaTime;
            t.rotation = Quaternion.RotateTowards(t.rotation, targetRot, step);

            yield return null;
        }
    }

    // ---------------------- FADES ----------------------
    private void ApplyFades()
    {
        for (int i = 0; i < fades.Count; i++)
        {
            var e = fades[i];
            if (e == null || !e.enabled || e.target == null) continue;

            float targetAlpha = ComputeTargetAlpha(e, isNight);
            var t = e.target;

            // Cancel existing fade on that object
            if (activeFade.TryGetValue(t, out var running) && running != null)
                StopCoroutine(running);

            // Instant either by mode or because the duration cannot drive a timed fade.
            if (e.mode == FadeMode.Instant || e.duration <= 0f)
            {
                ApplyAlphaImmediate(t, targetAlpha);
                activeFade[t] = null;
            }
            else
            {
                activeFade[t] = StartCoroutine(FadeSmooth(t, targetAlpha, e.duration, e.ease));
            }
        }
    }

    private float ComputeTargetAlpha(FadeEntry e, bool night)
    {
        // OpaqueInDay_TransparentInNight sets opaqueInDay. The other pattern swaps the two alphas.
        bool opaqueInDay = e.pattern == FadePattern.OpaqueInDay_TransparentInNight;

        float opaque = Mathf.Clamp01(e.opaqueAlpha);
        float transparent = Mathf.Clamp01(e.transparentAlpha);

        // Example: OpaqueInDay with opaque 1 and transparent 0 gives 0 at night and 1 in day.
        if (night) return opaqueInDay ? transparent : opaque;
        return opaqueInDay ? opaque : transparent;
    }

    private System.Collections.IEnumerator FadeSmooth(Transform t, float targetAlpha, float duration, AnimationCurve easeCurve)
    {
        // The fade starts from the alpha the target shows now. An interrupted fade therefore
        // continues from where it stopped instead of jumping.
        float startAlpha = GetCurrentAlpha(t);
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            float x = Mathf.Clamp01(time / duration);
            float e = (easeCurve != null) ? easeCurve.Evaluate(x) : x;

            float a = Mathf.Lerp(startAlpha, targetAlpha, e);
            ApplyAlphaImmediate(t, a);

            yield return null;
        }

        ApplyAlphaImmediate(t, targetAlpha);
    }

    private float GetCurrentAlpha(Transform t)
    {
        // Checks components in the same order as ApplyAlphaImmediate: SpriteRenderer, then
        // CanvasGroup, then Renderer. Reads and writes must hit the same component.
        // GetComponentInChildren also looks at the target itself and returns only the first match.
        var sr = t.GetComponentInChildren<SpriteRenderer>();
        if (sr != null) return sr.color.a;

        var cg = t.GetComponentInChildren<CanvasGroup>();
        if (cg != null) return cg.alpha;

        var r = t.GetComponentInChildren<Renderer>();
        // Renderer.material gives this renderer its own material instance, so other objects that
        // share the material are not faded.
        if (r != null && r.material != null)
        {
            var m = r.material;
            if (m.HasProperty("_Color")) return m.color.a;
            if (m.HasProperty("_BaseColor")) return m.GetColor("_BaseColor").a;
        }

        // A target with none of these components is treated as fully opaque. Writes to it then
        // change nothing.
        return 1f; // Default if nothing found
    }

    private void ApplyAlphaImmediate(Transform t, float a)
    {
        a = Mathf.Clamp01(a);

        // 1) SpriteRenderer (2D)
        var sr = t.GetComponentInChildren<SpriteRenderer>();
        if (sr != null)
        {
            var c = sr.color;
            c.a = a;
            sr.color = c;
            // Only the first component found is changed. Other sprites or renderers under the same
            // target keep their alpha.
            return;
        }

        // 2) CanvasGroup (UI)
        var cg = t.GetComponentInChildren<CanvasGroup>();
        if (cg != null)
        {
            cg.alpha = a;
            return;
        }

        // 3) Renderer material (3D). If alpha < 1 you'll likely need the material to be Transparent mode.
        var r = t.GetComponentInChildren<Renderer>();
        if (r != null && r.material != null)
        {
            var mat = r.material;
            if (mat.HasProperty("_Color"))
            {
                var c = mat.color;
                c.a = a;
                mat.color = c;
                return;
            }
            if (mat.HasProperty("_BaseColor"))
            {
                var c = mat.GetColor("_BaseColor");
                c.a = a;
                mat.SetColor("_BaseColor", c);
                return;
            }
        }

        // If nothing found, do nothing.
    }
}
