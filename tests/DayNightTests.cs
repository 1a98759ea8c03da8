/*
 * Checks the day/night scripts in a stepped scene. Each test builds objects, sets serialized
 * fields by name and value pairs, calls Load, then taps keys or calls the public switches and
 * asserts the state after fixed runs of time. The manager's mode and lethal layer must survive a
 * late duplicate. The light toggle has to ease lights, rotations, fades and exposure and respect a
 * cooldown. The exposure controller is driven in fixed and automatic modes, even when its Exposure
 * appears late, and the music controller must order stinger and loop and honour forced switches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

public class DayNightTests : SceneTest
{
    [Fact]
    public void ManagerFlipsModeOnT_GivesLethalLayer_AndDropsADuplicate()
    {
        // Load must leave the manager in Day with lethal layer 8, and each T tap flips both the
        // mode and the layer.
        var manager = Add<DayNightManager>(Make("GameManager"));
        Load();
        Assert.Equal(WorldMode.Day, manager.Mode);
        Assert.Equal(8, manager.GetLethalLayer()); // Shadow

        Tap(KeyCode.T);
        Assert.Equal(WorldMode.Night, manager.Mode);
        Assert.Equal(9, manager.GetLethalLayer()); // Light

        // A second manager added after Load must be gone within one step. The first stays the
        // Instance and keeps Night, so the duplicate's startMode of Day has no effect. The test
        // relies on == reporting the destroyed object as null.
        var duplicate = Make("Duplicate");
        Add<DayNightManager>(duplicate, "startMode", WorldMode.Day);
        Engine.Step(0.02f);
        Assert.True(duplicate == null);
        Assert.Same(manager, DayNightManager.Instance);
        Assert.Equal(WorldMode.Night, manager.Mode);

        // Input still reaches the surviving manager after the duplicate is removed.
        Tap(KeyCode.T);
        Assert.Equal(WorldMode.Day, manager.Mode);
    }

    /// <summary>
    /// Each volume gets a fresh profile. Passing withExposure false leaves the profile empty and
    /// returns null, for the test where an Exposure is added after Awake.
    /// </summary>
    private static Exposure AddVolume(GameObject g, bool withExposure = true)
    {
        var volume = g.AddComponent<Volume>();
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        return withExposure ? volume.profile.Add<Exposure>() : null;
    }

    [Fact]
    public void LightToggleOnE_EasesLightsAndDrivesRotationsFadesObjectsAndExposure()
    {
        var sun = Make("Sun", 0f, 10f).AddComponent<Light>();
        sun.intensity = 8f;
        sun.colorTemperature = 5000f;
        var volumeObject = Make("Volume");
        var exposure = AddVolume(volumeObject);
        var exposureController = Add<HDRPExposureDayNightTransition>(volumeObject, "volume", volumeObject.GetComponent<Volume>());
        var moon = Make("Moon");
        var sprite = Make("Sky").AddComponent<SpriteRenderer>();
        var group = Make("Hud").AddComponent<CanvasGroup>();
        var mesh = Make("Cloud").AddComponent<MeshRenderer>();
        mesh.sharedMaterial = new Material(Shader.Find("HDRP/Lit"));
        mesh.sharedMaterial.SetColor("_BaseColor", Color.white);
        var stars = Make("Stars");

        // Day intensity is the stored 8 times 0.5, capped at 3. The moon turns 90 degrees about
        // world Z, so its up axis goes from up to left at night. The sprite and mesh use the
        // default fade pattern, opaque by day and transparent at night, while the canvas group
        // uses the reverse. The stars are only active at night.
        var toggle = Add<DayNightLightToggle>(Make("Toggle"), "lights", new List<Light> { sun }, "exposureController", exposureController,
            "dayIntensityMultiplier", 0.5f, "dayMaxIntensity", 3f,
            "rotations", new List<DayNightLightToggle.RotationEntry> { new() { target = moon.transform, axis = DayNightLightToggle.AxisChoice.Z,
                degrees = 90f, axisSpace = DayNightLightToggle.AxisSpace.World, mode = DayNightLightToggle.RotationMode.Smooth } },
            "fades", new List<DayNightLightToggle.FadeEntry> { new() { target = sprite.transform }, new() { target = mesh.transform },
                new() { target = group.transform, pattern = DayNightLightToggle.FadePattern.TransparentInDay_OpaqueInNight } },
            "enableObjects", new List<DayNightLightToggle.EnableEntry> { new() { target = stars.transform, pattern = DayNightLightToggle.EnablePattern.DisabledInDay_EnabledInNight } });
        // The day state is applied at Load, before any key is pressed.
        Load();
        Assert.False(stars.activeSelf);
        Assert.Equal(0f, group.alpha);

        Tap(KeyCode.E);
        Assert.True(toggle.IsNight);
        // Just after the tap the intensity has left its start but not reached the night value 0.3,
        // so the change is eased rather than instant.
        Assert.InRange(sun.intensity, 0.31f, 7.99f);
        Tap(KeyCode.E); // within the cooldown
        Assert.True(toggle.IsNight);

        // After a second every value sits on its night target: intensity 0.3, temperature 12000
        // with colour temperature switched on, the moon rotated and the exposure compensation at
        // -2.
        Engine.Run(1f);
        Assert.Equal(0.3f, sun.intensity, 4);
        Assert.Equal(12000f, sun.colorTemperature);
        Assert.True(sun.useColorTemperature);
        Near(Vector3.left, moon.transform.up);
        Assert.Equal(0f, sprite.color.a);
        Assert.Equal(0f, mesh.material.GetColor("_BaseColor").a);
        Assert.Equal(1f, group.alpha);
        Assert.True(stars.activeSelf);
        Assert.Equal(-2f, exposure.compensation.value);

        // Going back to day restores the values stored before night, so temperature 5000 and
        // useColorTemperature false return.
        Tap(KeyCode.E);
        Engine.Run(1f);
        Assert.False(toggle.IsNight);
        Assert.Equal(3f, sun.intensity, 4); // min(8 * 0.5, 3)
        Assert.Equal(5000f, sun.colorTemperature);
        Assert.False(sun.useColorTemperature);
        Near(Vector3.up, moon.transform.up);
        Assert.Equal(1f, sprite.color.a);
        Assert.Equal(1f, mesh.material.GetColor("_BaseColor").a);
        Assert.Equal(0f, group.alpha);
        Assert.False(stars.activeSelf);
        Assert.Equal(-0.5f, exposure.compensation.value);
    }

    [Fact]
    public void InstantTogglesWithoutRestoreLeaveTheNightValuesByDay()
    {
        var sun = Make("Sun").AddComponent<Light>();
        // With both transition times at zero the night values appear on the same tap. With restore
        // turned off, the day tap leaves them in place.
        var toggle = Add<DayNightLightToggle>(Make("Toggle"), "lights", new List<Light> { sun }, "nightTransitionSeconds", 0f,
            "dayTransitionSeconds", 0f, "restoreDayValuesOnToggleBack", false);
        Load();
        Tap(KeyCode.E);
        Assert.Equal((0.3f, 12000f, true), (sun.intensity, sun.colorTemperature, sun.useColorTemperature));
        // Waits out the cooldown seen in the previous test, so the second tap is accepted.
        Engine.Run(1f);
        Tap(KeyCode.E);
        Assert.False(toggle.IsNight);
        Assert.Equal((0.3f, 12000f, true), (sun.intensity, sun.colorTemperature, sun.useColorTemperature));
    }

    [Fact]
    public void FixedExposureEasesCompensationAndEndsOnTarget()
    {
        var g = Make("Volume");
        var exposure = AddVolume(g);
        var controller = Add<HDRPExposureDayNightTransition>(g, "volume", g.GetComponent<Volume>());
        Load();
        // Load must switch on overrideState for the parameters it drives; compare the late-added
        // Exposure below, where it stays off.
        Assert.True(exposure.compensation.overrideState && exposure.limitMax.overrideState);

        controller.SetNight();
        // At 0.3 s the compensation is partway to -2, and by 0.65 s it is exactly -2. The ease
        // therefore ends within that window and lands on the target rather than near it.
        Engine.Run(0.3f);
        Assert.InRange(exposure.compensation.value, -1.99f, -0.01f);
        Engine.Run(0.35f);
        Assert.Equal(-2f, exposure.compensation.value);
        Assert.Equal(ExposureMode.Fixed, exposure.mode.value);
        Assert.Equal(14f, exposure.limitMax.value); // limits untouched in fixed mode

        controller.SetDay();
        Engine.Run(1f);
        Assert.Equal(-0.5f, exposure.compensation.value);
    }

    [Fact]
    public void AutomaticExposureMovesLimitsAndAdaptationSpeeds()
    {
        var g = Make("Volume");
        var exposure = AddVolume(g);
        // In automatic mode the night targets are compensation -1.8, limits -6 to 0 and adaptation
        // speeds 0.25 and 1. The day targets are -0.3, -2 to 2, 0.35 and 1.2, and the mode itself
        // is switched to Automatic.
        var controller = Add<HDRPExposureDayNightTransition>(g, "volume", g.GetComponent<Volume>(),
            "mode", HDRPExposureDayNightTransition.ExposureModeChoice.UseAutomaticWithAdaptation);
        Load();

        controller.SetNight();
        Engine.Run(0.7f);
        Assert.Equal(ExposureMode.Automatic, exposure.mode.value);
        Assert.Equal((-1.8f, -6f, 0f, 0.25f, 1f), (exposure.compensation.value, exposure.limitMin.value, exposure.limitMax.value,
            exposure.adaptationSpeedDarkToLight.value, exposure.adaptationSpeedLightToDark.value));

        controller.SetDay();
        Engine.Run(1f);
        Assert.Equal((-0.3f, -2f, 2f, 0.35f, 1.2f), (exposure.compensation.value, exposure.limitMin.value, exposure.limitMax.value,
            exposure.adaptationSpeedDarkToLight.value, exposure.adaptationSpeedLightToDark.value));
    }

    [Fact]
    public void ExposureAddedAfterAwakeIsFoundLaterWithoutForcingOverrides()
    {
        var g = Make("Volume");
        AddVolume(g, withExposure: false);
        var controller = Add<HDRPExposureDayNightTransition>(g, "volume", g.GetComponent<Volume>());
        Load();
        // A SetNight with no Exposure in the profile must not throw. After the Exposure is added,
        // the next SetNight finds and drives it but leaves its overrideState false.
        controller.SetNight(); // nothing to drive yet

        var exposure = g.GetComponent<Volume>().profile.Add<Exposure>();
        controller.SetNight();
        Engine.Run(1f);
        Assert.Equal(-2f, exposure.compensation.value);
        Assert.False(exposure.compensation.overrideState);
    }

    /// <summary>
    /// Length in samples is seconds times 1000 at 1000 Hz with one channel, so 0.5 gives 500
    /// samples and a clip of exactly 0.5 s.
    /// </summary>
    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    [Fact]
    public void MusicPlaysStingerThenOtherLoop_CooldownBlocks_ForceCancelsPending()
    {
        AudioClip day = Clip("day", 30f), night = Clip("night", 30f), toNight = Clip("toNight", 1f), toDay = Clip("toDay", 0.5f);
        var controller = Add<DayNightAudioController>(Make("Music"), "dayLoop", day, "nightLoop", night,
            "toNightStinger", toNight, "toDayStinger", toDay, "testToggleWithE", true);
        Load();
        // The first AudioSource is taken as the looping music and the second as the stinger
        // player.
        var sources = controller.GetComponents<AudioSource>();
        AudioSource music = sources[0], sfx = sources[1];
        Assert.True(music.isPlaying && music.loop);
        Assert.Same(day, music.clip);

        // The E tap works because testToggleWithE is set. It stops the day loop and plays the 1 s
        // night stinger instead.
        Tap(KeyCode.E);
        Assert.False(music.isPlaying);
        Assert.True(sfx.isPlaying);
        Assert.Same(toNight, sfx.clip);

        // A request inside the cooldown is dropped, so the night stinger keeps playing.
        controller.SetNight(false); // blocked by the cooldown
        Assert.Same(toNight, sfx.clip);
        // The night loop may only start after the 1 s stinger ends: it is still silent at 0.9 s
        // and playing by 1.1 s.
        Engine.Run(0.9f);
        Assert.False(music.isPlaying);
        Engine.Run(0.2f);
        Assert.True(music.isPlaying);
        Assert.Same(night, music.clip);

        // Once past the cooldown, the switch to day plays the 0.5 s day stinger. The forced night
        // switch must then cancel the day loop that stinger would have started.
        controller.SetNight(false);
        Assert.Same(toDay, sfx.clip);
        controller.ForceNightImmediate(); // cancels the pending day loop
        Engine.Run(1f);
        Assert.Same(night, music.clip);
        Assert.True(music.isPlaying);
        Assert.False(sfx.isPlaying);

        // A forced switch takes effect at once, with no time run.
        controller.ForceDayImmediate();
        Assert.Same(day, music.clip);
        Assert.True(music.isPlaying);
    }
}
