/*
 * Checks trigger zones that hurt the player, move themselves, or switch followers, depending on a
 * lamp's light. Each test builds objects under the inactive level, calls Load, then moves the
 * player with short engine steps and checks Health.CurrentHP, a zone's position or a follower's
 * flag. LampOverZone fills the lamp, zone and health fields that MovePlayerTo and the assertions
 * read, so it must run before both.
 */
using UnityEngine;
using Xunit;

public class ZoneTests : SceneTest
{
    /// <summary>
    /// Clears only bit 2, the player's layer, so the player's own box is left out of the zone's
    /// occlusion checks.
    /// </summary>
    private const int PlayerLayerOff = ~(1 << 2);

    private Light lamp;
    private GameObject zone;
    private Health health;

    // A lamp above a trigger zone at (0, 1, 0), and a player waiting outside it at x = 10.
    private T LampOverZone<T>(float lampY, float intensity, float zoneHeight) where T : Component
    {
        lamp = Make("Lamp", 0f, lampY).AddComponent<Light>();
        lamp.intensity = intensity;
        zone = Make("Zone", 0f, 1f);
        Box(zone, 2f, zoneHeight, 2f, true);
        // Each hit takes 10 HP, so the player's 100 drops to 90 and then 80.
        var script = Add<T>(zone, "sourceLight", lamp, "damagePerTick", 10, "occluderLayers", (LayerMask)PlayerLayerOff);
        health = Player(10f, 1f);
        return script;
    }

    private void MovePlayerTo(float x)
    {
        health.transform.position = new Vector3(x, 1f, 0f);
        // One step lets trigger entry or exit be handled before the next assertion.
        Engine.Step(0.02f);
    }

    [Fact]
    public void LightZoneHurtsOnEntryAndEachTickWhileLit_FollowsABlocker_ResetsOnExit()
    {
        LampOverZone<LightDamageZone3D>(5f, 5f, 2f);
        Load();

        MovePlayerTo(0f);
        Assert.Equal(90, health.CurrentHP);
        // At least one more tick lands within 0.6 s of entry.
        Engine.Run(0.6f);
        Assert.Equal(80, health.CurrentHP);

        lamp.intensity = 1f; // too weak
        Engine.Run(1f);
        lamp.intensity = 5f;
        // The lamp sits at y 5 and the zone centre at y 1, four units away, so a range of 3 falls
        // short.
        lamp.range = 3f; // out of range
        Engine.Run(1f);
        Assert.Equal(80, health.CurrentHP);

        lamp.range = 10f;
        // A solid slab at y 3 lies between lamp and zone, and the zone is expected to move up
        // toward it.
        Box(Make("Blocker", 0f, 3f), 2f, 0.5f, 2f);
        Engine.Step(0.02f);
        Assert.InRange(zone.transform.position.y, 1.1f, 3.3f);

        MovePlayerTo(10f);
        Near(new Vector3(0f, 1f, 0f), zone.transform.position);
    }

    [Fact]
    public void ShadowZoneHurtsPerTickWhenBlocked_GivesGraceWhenLit_MovesToHotspot()
    {
        LampOverZone<ShadowDamageZone3D>(6f, 5f, 6f);
        lamp.range = 20f;
        var blocker = Make("Blocker", 0f, 3f);
        Box(blocker, 4f, 0.4f, 4f);
        Load();

        MovePlayerTo(0f);
        Assert.Equal(90, health.CurrentHP);
        Engine.Run(0.6f);
        Assert.Equal(80, health.CurrentHP);
        Near(new Vector3(0f, 3.1f, 0f), zone.transform.position); // blocker top, nudged toward the player

        // With the blocker gone the player is lit, so the shadow zone deals nothing for a full
        // second.
        blocker.SetActive(false);
        Engine.Run(1f);
        Assert.Equal(80, health.CurrentHP);
        blocker.SetActive(true);
        Engine.Run(0.2f);
        Assert.Equal(80, health.CurrentHP); // within the 0.25 s grace
        Engine.Run(0.1f);
        Assert.Equal(70, health.CurrentHP);

        MovePlayerTo(10f);
        Near(new Vector3(0f, 1f, 0f), zone.transform.position);
    }

    [Fact]
    public void ThePlayersOwnColliderBlocksNoLight()
    {
        var shadow = LampOverZone<ShadowDamageZone3D>(6f, 5f, 2f);
        // Every layer now occludes and the player is on layer 0, so its own box lies in the mask;
        // the threshold of 100 keeps the light zone from hurting.
        Engine.Set(shadow, "occluderLayers", (LayerMask)~0);
        health.gameObject.layer = 0;
        var lightZone = Make("LightZone", 0f, 1f);
        Box(lightZone, 2f, 2f, 2f, true);
        Add<LightDamageZone3D>(lightZone, "sourceLight", lamp, "lightThreshold", 100f);
        Load();

        MovePlayerTo(0f);
        Engine.Run(1f);
        Assert.Equal(100, health.CurrentHP);
        Near(new Vector3(0f, 1f, 0f), lightZone.transform.position);
    }

    [Fact]
    public void WeakLightCountsAsShadowOnlyWhenOcclusionIsNotRequired()
    {
        var shadow = LampOverZone<ShadowDamageZone3D>(6f, 0.5f, 2f);
        Load();

        MovePlayerTo(0f);
        Engine.Run(1f);
        Assert.Equal(100, health.CurrentHP);

        // Leaving first means the return counts as a fresh entry, which deals the entry hit.
        MovePlayerTo(10f);
        Engine.Set(shadow, "requireOcclusionToCountAsShadow", false);
        MovePlayerTo(0f);
        Assert.Equal(90, health.CurrentHP);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FollowZoneStopsFollowersWhileThePlayerIsInside(bool disableWhileInside)
    {
        var follower = Add<StickToPlayer_XOnlyFixedYZ>(Make("Follower", 0f, 5f));
        var zone = Make("Zone", 5f, 0f);
        Box(zone, 2f, 2f, 2f, true);
        Add<FollowDisableZone>(zone, "followers", new[] { follower }, "disableWhileInside", disableWhileInside);
        var player = Player(0f, 0f).gameObject;
        var other = Make("Crate", 0f, 0f);
        Box(other, 1f, 1f, 1f);
        Load();

        // A crate entering the zone must not change the followers.
        other.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Step(0.02f);
        Assert.True(follower.GetFollowEnabled());

        player.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Step(0.02f);
        Assert.Equal(!disableWhileInside, follower.GetFollowEnabled());
        player.transform.position = new Vector3(0f, 0f, 0f);
        Engine.Step(0.02f);
        // With the flag false the results swap: following stays on inside and turns off on exit.
        Assert.Equal(disableWhileInside, follower.GetFollowEnabled());
    }
}
