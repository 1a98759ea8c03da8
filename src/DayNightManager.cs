/*
 * Keeps the world's mode in a scene-wide singleton, starting from startMode and flipped by the
 * toggle key, and maps that mode to the lethal layer.
 */
using UnityEngine;

public class DayNightManager : MonoBehaviour
{
    public static DayNightManager Instance { get; private set; }

    [Header("Mode")]
    [SerializeField] private WorldMode startMode = WorldMode.Day;

    [Header("Input")]
    [SerializeField] private KeyCode toggleKey = KeyCode.T;

    public WorldMode Mode { get; private set; }

    private void Awake()
    {
        // A second instance destroys its whole GameObject, and the first remains Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Mode = startMode;
    }

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            ToggleMode();
        }
    }

    public void ToggleMode()
    {
        Mode = Mode == WorldMode.Day ? WorldMode.Night : WorldMode.Day;
    }

    // Returns the layer that is currently lethal.
    public int GetLethalLayer()
    {
        // Day makes the Shadow layer lethal, and any other mode the Light layer; NameToLayer gives
        // -1 for an undefined name.
        return Mode == WorldMode.Day
            ? LayerMask.NameToLayer("Shadow")
            : LayerMask.NameToLayer("Light");
    }
}
