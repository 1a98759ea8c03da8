/*
 * Shows one of five sprites on the attached Image based on the player's HP percentage. It polls
 * every frame but assigns a sprite only when the choice changes, or when forced in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HealthBar5States : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private Health playerHealth;

    [Header("Sprites (5 states)")]
    [SerializeField] private Sprite hp100;
    [SerializeField] private Sprite hp75;
    [SerializeField] private Sprite hp50;
    [SerializeField] private Sprite hp25;
    [SerializeField] private Sprite hp0;

    private Image img;
    private Sprite lastSprite;

    private void Awake()
    {
        img = GetComponent<Image>();

        if (playerHealth == null)
        {
            var p = GameObject.FindGameObjectWithTag("Player");
            // GetComponentInParent looks on the tagged object and then up through its parents.
            if (p != null) playerHealth = p.GetComponentInParent<Health>();
        }

        UpdateSprite(true);
    }

    private void Update()
    {
        UpdateSprite(false);
    }

    private void UpdateSprite(bool force)
    {
        // A zero MaxHP would make the percentage divide by zero, so the update is skipped.
        if (playerHealth == null || playerHealth.MaxHP <= 0) return;

        int cur = playerHealth.CurrentHP;
        int max = playerHealth.MaxHP;

        // Integer division truncates. Example: 74 of 100 gives 74 and shows hp75, while 1 of 200
        // gives 0 and shows hp0 even though HP is above zero.
        int pct = (cur * 100) / max;

        Sprite s;
        if (pct <= 0) s = hp0;
        else if (pct <= 25) s = hp25;
        else if (pct <= 50) s = hp50;
        else if (pct <= 75) s = hp75;
        else s = hp100;

        if (force || s != lastSprite)
        {
            img.sprite = s;
            lastSprite = s;
        }
    }
}
