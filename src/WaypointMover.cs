/*
 * Moves an object back and forth along, or around, a list of waypoint transforms on the physics
 * step. FixedUpdate advances a progress value t from waypoint indexA to indexB, eases it, and
 * writes the position either through a kinematic Rigidbody or the transform. On arrival it may
 * start a pause, then AdvanceIndices picks the next pair according to Loop or PingPong. Segment
 * time comes either from per-segment arrays or from distance divided by speed.
 */
using UnityEngine;

public class WaypointMover : MonoBehaviour
{
    public enum PathMode { PingPong, Loop }
    public enum InterpMode { Lerp, SmoothStep }

    [Header("Waypoints")]
    [SerializeField] private Transform[] waypoints;

    [Header("Timing")]
    [SerializeField] private float[] segmentDurations = { 1f }; // seconds per segment
    [SerializeField] private float[] pauseDurations = { 0f };   // pause AFTER arriving at waypoint i

    [SerializeField] private bool useSpeedInsteadOfDuration = false;
    [SerializeField] private float speed = 2f;

    [Header("Path")]
    [SerializeField] private PathMode pathMode = PathMode.PingPong;
    [SerializeField] private InterpMode interpolation = InterpMode.SmoothStep;
    [SerializeField] private bool useLocalSpace = false;

    [Header("Options")]
    [SerializeField] private bool playOnStart = true;
    [SerializeField] private bool snapToFirstOnStart = false;

    [Header("Physics")]
    [Tooltip("If this object has a Rigidbody, it will be moved using MovePosition in FixedUpdate.")]
    [SerializeField] private bool useRigidbodyIfPresent = true;

    private Rigidbody rb;
    private int indexB = 1;
    private int indexA = 0;
    /// <summary>
    /// Only used by PingPong: +1 walks up the list and -1 walks back down.
    /// </summary>
    private int direction = 1;

    /// <summary>
    /// Progress through the current segment, 0 at indexA and at least 1 on arrival.
    /// </summary>
    private float t = 0f;
    private bool isPlaying = false;

    private bool isPaused = false;
    private float pauseTimer = 0f;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        isPlaying = playOnStart;

        if (waypoints == null || waypoints.Length < 2)
        {
            Debug.LogError("[WaypointMover] Need at least 2 waypoints.", this);
            // Disabling the component stops FixedUpdate, so the object never moves.
            enabled = false;
            return;
        }

        if (snapToFirstOnStart)
            SetPosition(GetWaypointPos(0));

        indexA = 0;
        indexB = 1;
        direction = 1;
        t = 0f;
        isPaused = false;

        // If Rigidbody exists, make it kinematic for scripted movement
        if (useRigidbodyIfPresent && rb != null)
        {
            // The Rigidbody path below also requires isKinematic, so it is used only when this
            // line has run, or when the body is already kinematic.
            rb.isKinematic = true;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    private void FixedUpdate()
    {
        if (!isPlaying) return;

        if (isPaused)
        {
            pauseTimer -= Time.fixedDeltaTime;
            if (pauseTimer <= 0f) isPaused = false;
            else return;
        }

        Vector3 a = GetWaypointPos(indexA);
        Vector3 b = GetWaypointPos(indexB);

        float dur = GetCurrentSegmentDuration(a, b);
        // A zero or negative duration finishes the segment in a single step.
        if (dur <= 0f) dur = 0.0001f;

        // Example: with a duration of 2 and fixedDeltaTime 0.02, t grows by 0.01 per step, so the
        // segment takes 100 steps.
        t += Time.fixedDeltaTime / dur;
        float tt = Mathf.Clamp01(t);

        if (interpolation == InterpMode.SmoothStep)
            tt = tt * tt * (3f - 2f * tt);

        Vector3 next = Vector3.LerpUnclamped(a, b, tt);

        // If using Rigidbody: move with physics (kinematic)
        if (useRigidbodyIfPresent && rb != null && rb.isKinematic)
            rb.MovePosition(useLocalSpace && transform.parent != null ? transform.parent.TransformPoint(next) : next);
        else
            SetPosition(next);

        // On arrival the object is placed exactly on B. Any overshoot of t is discarded when it is
        // reset.
        if (t >= 1f)
        {
            // End segment exactly at B
            if (useRigidbodyIfPresent && rb != null && rb.isKinematic)
                rb.MovePosition(useLocalSpace && transform.parent != null ? transform.parent.TransformPoint(b) : b);
            else
                SetPosition(b);

            // Pause after arriving at B
            float pause = GetPauseForWaypoint(indexB);
            // The pause is counted down in FixedUpdate. The step that ends it also moves the
            // object.
            if (pause > 0f)
            {
                pauseTimer = pause;
                isPaused = true;
            }

            t = 0f;
            AdvanceIndices();
        }
    }

    private void AdvanceIndices()
    {
        int last = waypoints.Length - 1;

        if (pathMode == PathMode.Loop)
        {
            indexA = indexB;
            // Wraps around. With 3 waypoints the segments are 0→1, 1→2, 2→0, then 0→1 again.
            indexB = (indexB + 1) % waypoints.Length;
            return;
        }

        // PingPong
        indexA = indexB;

        // With 3 waypoints: 0→1, 1→2, then at 2 the direction turns to give 2→1 and 1→0, then at 0
        // it turns back to 0→1.
        if (indexA == last) direction = -1;
        else if (indexA == 0) direction = 1;

        indexB = indexA + direction;
    }

    private float GetCurrentSegmentDuration(Vector3 a, Vector3 b)
    {
        if (useSpeedInsteadOfDuration)
        {
            float dist = Vector3.Distance(a, b);
            // A near-zero speed gives a huge duration, which effectively freezes the object on its
            // segment.
            if (speed <= 0.0001f) return 999999f;
            return dist / speed;
        }

        // Durations array indexed by segment start index
        int segIndex = Mathf.Clamp(Mathf.Min(indexA, indexB), 0, waypoints.Length - 2);
        return GetArrayValue(segmentDurations, segIndex, 1f);
    }

    private float GetPauseForWaypoint(int wpIndex)
    {
        // Pause duration array indexed by waypoint index (arrival waypoint)
        return GetArrayValue(pauseDurations, wpIndex, 0f);
    }

    private float GetArrayValue(float[] arr, int index, float defaultValue)
    {
        if (arr == null || arr.Length == 0) return defaultValue;

        if (index < arr.Length) return arr[index];
        return arr[arr.Length - 1];
    }

    private Vector3 GetWaypointPos(int i)
    {
        return useLocalSpace ? waypoints[i].localPosition : waypoints[i].position;
    }

    private void SetPosition(Vector3 p)
    {
        if (useLocalSpace) transform.localPosition = p;
        else transform.position = p;
    }
}
