/*
 * Checks the player health script in a stepped scene. HP must stay between zero and the maximum.
 * Death must freeze the rigidbody, show the curtain, set the animator's Die flag and disable
 * listed scripts. The respawn is timed or forced, and the five-state bar must follow the HP.
 * DyingPlayer wires the curtain and movement script into Health before Load, and the mover field
 * lets tests check that the script is switched off and back on.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HealthTests : SceneTest
{
    private GameObject curtain;
    private Speed mover;

    // A floor below a player that has a rigidbody, an animator, a movement script and a death curtain.
    private Health DyingPlayer(params object[] fields)
    {
        Box(Make("Floor", 0f, -0.5f), 20f, 1f, 20f);
        curtain = Make("Curtain");
        var health = Player(3f, 1f, fields);
        mover = health.gameObject.AddComponent<Speed>();
        health.gameObject.AddComponent<Animator>();
        health.gameObject.AddComponent<Rigidbody>();
        Engine.Set(health, "deathAnimationObject", curtain);
        Engine.Set(health, "disableWhileDead", new MonoBehaviour[] { mover });
        return health;
    }

    [Fact]
    public void DamageAndHealStayWithinZeroAndMax()
    {
        // A serialized 250 is clamped to 100 at Load. Healing 10 at full, a negative hit and a
        // zero heal change nothing, so 100 - 30 gives 70, and healing 50 then caps at 100.
        var health = Player(0f, 0f, "currentHP", 250);
        Load();
        Assert.Equal(100, health.CurrentHP);

        health.Heal(10);
        health.TakeDamage(30);
        health.TakeDamage(-5);
        health.Heal(0);
        Assert.Equal(70, health.CurrentHP);
        health.Heal(50);
        Assert.Equal(100, health.CurrentHP);
    }

    [Fact]
    public void DeathFreezesEverythingThenRespawnsOnTheGroundBelowTheRespawnPoint()
    {
        var health = DyingPlayer();
        health.SetRespawnPoint(Make("Checkpoint", 0f, 2f).transform);
        health.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        var rb = health.GetComponent<Rigidbody>();
        Load();
        Assert.False(curtain.activeSelf);

        // 150 damage stops at 0 HP and starts the death sequence.
        health.TakeDamage(150);
        health.Heal(50); // ignored while dead
        Assert.Equal(0, health.CurrentHP);
        Assert.True(curtain.activeSelf);
        Assert.False(mover.enabled);
        Assert.True(rb.isKinematic);
        Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);
        Assert.True(health.GetComponent<Animator>().GetBool("Die"));

        // The respawn falls between 0.6 s and 0.8 s after death.
        Engine.Run(0.6f);
        Assert.Equal(0, health.CurrentHP);
        Engine.Run(0.2f);
        Assert.Equal(100, health.CurrentHP);
        // The player lands just above the floor top at y 0, not at the checkpoint's height 2, and
        // keeps its own 90-degree yaw.
        Near(new Vector3(0f, 0.51f, 0f), health.transform.position);
        Assert.Equal(90f, health.transform.rotation.eulerAngles.y, 2);
        Assert.True(mover.enabled);
        Assert.False(curtain.activeSelf);
        Assert.False(rb.isKinematic);
        Assert.Equal(RigidbodyConstraints.None, rb.constraints);
    }

    [Fact]
    public void WithoutRespawnPointThePlayerRevivesInPlace()
    {
        var health = DyingPlayer();
        Load();
        health.TakeDamage(100);
        Engine.Run(1f);
        // With no respawn point the player revives where it stood, at (3, 1, 0), and takes damage
        // normally again.
        Near(new Vector3(3f, 1f, 0f), health.transform.position);
        Assert.Equal(100, health.CurrentHP);
        Assert.True(mover.enabled);
        health.TakeDamage(5);
        Assert.Equal(95, health.CurrentHP);
    }

    [Fact]
    public void ForceRespawnNowSkipsTheWaitAndMovesACharacterController()
    {
        var health = DyingPlayer();
        var controller = health.gameObject.AddComponent<CharacterController>();
        Load();
        health.TakeDamage(100);
        // A respawn point set after death is still used, and ForceRespawnNow moves a
        // CharacterController body and leaves the controller enabled.
        health.SetRespawnPoint(Make("Checkpoint", -4f, 1f).transform);
        health.ForceRespawnNow();
        Assert.Equal(100, health.CurrentHP);
        Near(new Vector3(-4f, 0.51f, 0f), health.transform.position);
        Assert.True(controller.enabled && mover.enabled);
        Assert.False(curtain.activeSelf);

        health.TakeDamage(10);
        // Only 10 HP are lost, so the death wait that ForceRespawnNow cut short never fires a
        // second respawn.
        Engine.Run(1f); // the cancelled death wait does not respawn again
        Assert.Equal(90, health.CurrentHP);
    }

    [Fact]
    public void BarShowsFiveStatesByHpPercentage()
    {
        var health = Player(0f, 0f);
        var sprites = new Sprite[5];
        var fields = new object[10];
        for (int i = 0; i < 5; i++)
        {
            // Sprite names run hp100, hp75, hp50, hp25, hp0 and double as the bar's field names,
            // filled in name then sprite order.
            sprites[i] = new Sprite { name = "hp" + (100 - 25 * i) };
            fields[2 * i] = sprites[i].name;
            fields[2 * i + 1] = sprites[i];
        }
        var image = Add<HealthBar5States>(Make("Bar"), fields).GetComponent<Image>();
        Load();
        Assert.Same(sprites[0], image.sprite);

        // HP runs 76, 75, 50, 25, 1, 0. At 76 the full sprite stays, 75 and 50 show their own
        // sprites, 25 and 1 both show hp25, and 0 shows hp0.
        foreach (var (damage, state) in new[] { (24, 0), (1, 1), (25, 2), (25, 3), (24, 3), (1, 4) })
        {
            health.TakeDamage(damage);
            Engine.Step(0.02f);
            Assert.Same(sprites[state], image.sprite);
        }
    }
}
