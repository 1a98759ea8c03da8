/*
 * Plays a looping day or night music track on one AudioSource and a one-shot transition stinger on
 * a second. SetNight and the test key go through TryToggle, which ignores requests for the current
 * state or during the cooldown, then starts a coroutine. That coroutine stops both sources, plays
 * the stinger, waits for its length, and then starts the target loop. Start sets the first loop
 * directly, with no stinger. Awake makes sure two distinct sources exist before anything plays,
 * and transitionRoutine lets a new transition or forced state cancel one in progress.
 */
using System.Collections;
using UnityEngine;

public class DayNightAudioController : MonoBehaviour
{
    [Header("Audio Sources (2 needed)")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Looping State Music")]
    [SerializeField] private AudioClip dayLoop;
    [SerializeField] private AudioClip nightLoop;

    [Header("Transition Stingers (play once on switch)")]
    [SerializeField] private AudioClip toDayStinger;
    [SerializeField] private AudioClip toNightStinger;

    [Header("Volumes")]
    [Range(0f, 1f)][SerializeField] private float musicVolume = 1f;
    [Range(0f, 1f)][SerializeField] private float stingerVolume = 1f;

    [Header("Behavior")]
    [SerializeField] private bool startInDay = true;

    [Tooltip("TRUE = show cooldown debug messages.")]
    [SerializeField] private bool debugCooldown;
    /// <summary>
    /// Set by CooldownRoutine for transitionCooldown seconds after each accepted toggle; while
    /// true, TryToggle drops requests.
    /// </summary>
    private bool isOnCooldown;

    [Header("Cooldown Settings")]
    [Tooltip("Minimum time between transitions, in seconds.")]
    [SerializeField] private float transitionCooldown = 1f;

    [Header("Debug / Test (TEMP)")]
    [Tooltip("If ON, pressing E will toggle the audio state (for testing only).")]
    [SerializeField] private bool testToggleWithE;
    [SerializeField] private KeyCode testKey = KeyCode.E;
    [SerializeField] private bool logDebug = true;

    private bool isNight;
    /// <summary>
    /// Handle to the running TransitionRoutine, or null when none; used to cancel it before another
    /// transition or a forced state.
    /// </summary>
    private Coroutine transitionRoutine;

    private void Awake()
    {
        EnsureAudioSources();
    }

    private void Start()
    {
        isNight = !startInDay;

        if (startInDay)
            ForceDayImmediate();
        else
            ForceNightImmediate();
    }

    private void Update()
    {
        if (!testToggleWithE)
            return;

        // Requests the opposite of the current state, so each press flips it unless the cooldown
        // blocks it.
        if (Input.GetKeyDown(testKey))
            TryToggle(!isNight);
    }

    public void SetNight(bool night)
    {
        TryToggle(night);
    }

    private void TryToggle(bool night)
    {
        if (isOnCooldown)
        {
            if (debugCooldown)
                Debug.Log("[DayNightAudioController] Transition blocked by cooldown.", this);

            return;
        }

        // Same-state requests return before the cooldown starts, so they neither replay a stinger
        // nor extend the cooldown.
        if (night == isNight)
            return;

        isNight = night;

        // With transitionCooldown at 1, a request 0.5 s after an accepted one is dropped, while
        // one at 1.2 s goes through.
        StartCoroutine(CooldownRoutine(transitionCooldown));

        if (isNight)
            SwitchToNight();
        else
            SwitchToDay();
    }

    private IEnumerator CooldownRoutine(float time)
    {
        isOnCooldown = true;
        yield return new WaitForSeconds(time);
        isOnCooldown = false;
    }

    public void SwitchToDay()
    {
        if (logDebug)
            Debug.Log("[AudioController] SwitchToDay()", this);

        // Unlike SetNight, these public methods do not check the cooldown or change isNight.
        StartStateTransition(isNightTarget: false);
    }

    public void SwitchToNight()
    {
        if (logDebug)
            Debug.Log("[AudioController] SwitchToNight()", this);

        StartStateTransition(isNightTarget: true);
    }

    public void ForceDayImmediate()
    {
        // StopAllAudio also cancels a pending transition, so its delayed PlayLoop cannot replace
        // this loop afterwards.
        StopAllAudio();
        PlayLoop(dayLoop);
        isNight = false;
    }

    public void ForceNightImmediate()
    {
        StopAllAudio();
        PlayLoop(nightLoop);
        isNight = true;
    }

    private void StartStateTransition(bool isNightTarget)
    {
        EnsureAudioSources();

        // Stopping the earlier routine keeps its pending PlayLoop from starting the other state's
        // loop after its wait ends.
        if (transitionRoutine != null)
            StopCoroutine(transitionRoutine);

        transitionRoutine = StartCoroutine(TransitionRoutine(isNightTarget));
    }

    private IEnumerator TransitionRoutine(bool toNight)
    {
        // Kill looping music immediately
        musicSource.Stop();

        // Kill any old SFX too (so stingers don't overlap)
        sfxSource.Stop();

        AudioClip stinger = toNight ? toNightStinger : toDayStinger;
        // Stays 0 when no stinger is assigned, so the loop starts in the same frame. A 2.5 s
        // stinger delays the loop by 2.5 s.
        float wait = 0f;

        if (stinger != null)
        {
            sfxSource.volume = stingerVolume;
            sfxSource.loop = false;
            sfxSource.clip = stinger;
            sfxSource.Play();

            wait = stinger.length;
        }

        if (wait > 0f)
            yield return new WaitForSeconds(wait);

        // Start target loop
        PlayLoop(toNight ? nightLoop : dayLoop);
        // Cleared on completion, so later checks do not try to stop a finished coroutine.
        transitionRoutine = null;
    }

    private void PlayLoop(AudioClip clip)
    {
        // With no clip, the music source is left untouched, which after the stops in the callers
        // means silence.
        if (clip == null)
            return;

        musicSource.clip = clip;
        musicSource.volume = musicVolume;
        musicSource.loop = true;
        musicSource.Play();
    }

    private void StopAllAudio()
    {
        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
            transitionRoutine = null;
        }

        if (musicSource != null)
            musicSource.Stop();

        if (sfxSource != null)
            sfxSource.Stop();
    }

    /// <summary>
    /// Guarantees that musicSource and sfxSource end up as two different components on this
    /// GameObject.
    /// </summary>
    private void EnsureAudioSources()
    {
        // Prefer assigned musicSource; otherwise grab first AudioSource on this object
        if (musicSource == null)
        {
            musicSource = GetComponent<AudioSource>();
            if (musicSource == null)
                musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
        }

        // If sfxSource is missing OR is the same component as musicSource, create a second one
        if (sfxSource == null || sfxSource == musicSource)
        {
            // Find an AudioSource that isn't musicSource
            foreach (var s in GetComponents<AudioSource>())
            {
                // Skipping the music source keeps both references from pointing at the same
                // component.
                if (s != musicSource)
                {
                    sfxSource = s;
                    break;
                }
            }

            // Still missing -> add a fresh one
            if (sfxSource == null || sfxSource == musicSource)
                sfxSource = gameObject.AddComponent<AudioSource>();

            // Applied to whichever source was found or added, overriding any inspector settings on
            // a reused one.
            sfxSource.playOnAwake = false;
            sfxSource.loop = false;
        }
    }
}
