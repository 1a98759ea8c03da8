/*
 * Spins a material's UV rotation over time by writing an angle in radians into a per-renderer
 * property block each frame, leaving the shared material asset unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ShaderUVSpinner : MonoBehaviour
{
    [Tooltip("Degrees per second (speed).")]
    public float degreesPerSecond = 90f;

    [Tooltip("True = clockwise, False = counter-clockwise.")]
    public bool clockwise = true;

    [Tooltip("Must match the Shader Graph Float reference name.")]
    public string rotationProperty = "_UVRotation";

    private Renderer rend;
    private MaterialPropertyBlock mpb;
    private float angleRad;
    private int rotationId;

    void Awake()
    {
        rend = GetComponent<Renderer>();
        mpb = new MaterialPropertyBlock();
        // Looked up once, so changing rotationProperty after Awake has no effect.
        rotationId = Shader.PropertyToID(rotationProperty);
    }

    void OnEnable()
    {
        if (rend == null) rend = GetComponent<Renderer>();
        if (mpb == null) mpb = new MaterialPropertyBlock();
    }

    void Update()
    {
        if (rend == null) return;
        if (rend.sharedMaterial == null) return;

        // Clockwise uses a negative angle step.
        float dir = clockwise ? -1f : 1f;

        angleRad += dir * degreesPerSecond * Mathf.Deg2Rad * Time.deltaTime;
        // Wraps into [0, 2π); 90°/s over a 0.02 s frame adds about 0.0314 rad.
        angleRad = Mathf.Repeat(angleRad, Mathf.PI * 2f);

        mpb.Clear();
        mpb.SetFloat(rotationId, angleRad);
        rend.SetPropertyBlock(mpb);
    }
}
