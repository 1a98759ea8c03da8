// The host's part: builds one level holding each component of src/, runs its frames and prints a status line per second.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

// Loaded scenes wake only after every serialized field is set, so the level stays inactive until then.
var level = new GameObject("Level");
level.SetActive(false);

GameObject Make(string name, float x, float y, float z = 0f)
{
    var g = new GameObject(name);
    g.transform.parent = level.transform;
    g.transform.position = new Vector3(x, y, z);
    return g;
}

T Add<T>(GameObject g, params object[] fields) where T : Component
{
    var c = g.AddComponent<T>();
    for (int i = 0; i < fields.Length; i += 2) Engine.Set(c, (string)fields[i], fields[i + 1]);
    return c;
}

BoxCollider Box(GameObject g, float sx, float sy, float sz, bool trigger = false)
{
    var b = g.AddComponent<BoxCollider>();
    b.size = new Vector3(sx, sy, sz);
    b.isTrigger = trigger; // what the zones' Reset saves in the editor
    return b;
}

AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
Sprite Sprite(string name) => new Sprite { name = name };

// Ground, the sun above the light zone, and a lamp whose light an overhang blocks over the shadow zone.
Box(Make("Floor", 0f, -0.5f), 40f, 1f, 10f);
Box(Make("Overhang", 1.5f, 2.6f), 3f, 0.4f, 3f);
var lamp = Make("Lamp", 1.5f, 6f).AddComponent<Light>();
var sun = Make("Sun", -3f, 5f).AddComponent<Light>();
sun.intensity = 5f;
sun.range = 20f;
sun.colorTemperature = 5500f;
sun.useColorTemperature = true;

// The player (layer 2, Ignore Raycast), its death curtain and respawn point.
var player = Make("Player", -6f, 0f);
player.tag = "Player";
player.layer = 2;
player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
player.AddComponent<Animator>();
var jumpSource = player.AddComponent<AudioSource>();
var speed = player.AddComponent<Speed>();
var jump = Add<JumpHoldAudio>(player, "holdClip", Clip("jump-hold", 1f), "groundLayer", (LayerMask)1);
var curtain = Make("DeathCurtain", 0f, 0f);
curtain.AddComponent<CanvasGroup>();
var respawn = Make("Respawn", -6f, 2f);
var health = Add<Health>(player, "playerRoot", player.transform, "respawnPoint", respawn.transform,
    "deathAnimationObject", curtain, "disableWhileDead", new MonoBehaviour[] { speed, jump });
var bar = Add<HealthBar5States>(Make("HealthBar", 0f, 0f), "hp100", Sprite("hp100"), "hp75", Sprite("hp75"),
    "hp50", Sprite("hp50"), "hp25", Sprite("hp25"), "hp0", Sprite("hp0")).GetComponent<Image>();

// Damage zones along the player's path; the player's layer does not block light.
LayerMask occluders = ~(1 << 2);
var lightZone = Make("LightZone", -3f, 1f);
Box(lightZone, 2f, 2f, 3f, true);
Add<LightDamageZone3D>(lightZone, "sourceLight", sun, "damagePerTick", 10, "occluderLayers", occluders);
var shadowZone = Make("ShadowZone", 1.5f, 1f);
Box(shadowZone, 2f, 2f, 3f, true);
Add<ShadowDamageZone3D>(shadowZone, "sourceLight", lamp, "damagePerTick", 10, "occluderLayers", occluders);

// A follower above the player, stopped by a zone further on.
var follower = Add<StickToPlayer_XOnlyFixedYZ>(Make("Follower", -4f, 3f));
var followStop = Make("FollowStop", 6f, 1f);
Box(followStop, 2f, 2f, 3f, true);
Add<FollowDisableZone>(followStop, "followers", new[] { follower });

// A moving platform, and a spinning portal.
var platform = Make("Platform", -4f, 4f, 3f);
platform.AddComponent<Rigidbody>();
Add<WaypointMover>(platform, "waypoints", new[] { Make("WaypointA", -4f, 4f, 3f).transform, Make("WaypointB", 4f, 4f, 3f).transform },
    "segmentDurations", new[] { 2f }, "pauseDurations", new[] { 0.5f });
var portal = Make("Portal", 8f, 2f);
portal.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Shader Graphs/Portal"));
var spinner = portal.AddComponent<ShaderUVSpinner>();
var block = new MaterialPropertyBlock();

// Day and night: manager, exposure volume, lights, moon, sky, stars and music.
var manager = Make("GameManager", 0f, 0f).AddComponent<DayNightManager>();
var volumeObject = Make("GlobalVolume", 0f, 0f);
var volume = volumeObject.AddComponent<Volume>();
volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
var exposure = volume.profile.Add<Exposure>();
var exposureController = Add<HDRPExposureDayNightTransition>(volumeObject, "volume", volume);
var moon = Make("MoonPivot", 0f, 10f);
var sky = Make("DaySky", 0f, 12f);
sky.AddComponent<SpriteRenderer>();
var stars = Make("Stars", 0f, 15f);
var toggle = Add<DayNightLightToggle>(manager.gameObject, "lights", new List<Light> { sun }, "exposureController", exposureController,
    "rotations", new List<DayNightLightToggle.RotationEntry> { new() { target = moon.transform, axis = DayNightLightToggle.AxisChoice.Z, mode = DayNightLightToggle.RotationMode.Smooth } },
    "fades", new List<DayNightLightToggle.FadeEntry> { new() { target = sky.transform } },
    "enableObjects", new List<DayNightLightToggle.EnableEntry> { new() { target = stars.transform, pattern = DayNightLightToggle.EnablePattern.DisabledInDay_EnabledInNight } });
var music = Add<DayNightAudioController>(Make("Music", 0f, 0f), "dayLoop", Clip("day-loop", 30f), "nightLoop", Clip("night-loop", 30f),
    "toDayStinger", Clip("to-day", 1.5f), "toNightStinger", Clip("to-night", 1.5f), "testToggleWithE", true);

var readme = ScriptableObject.CreateInstance<Readme>();
readme.title = "Day and night level";
readme.sections = new[] { new Readme.Section { heading = "Keys", text = "T flips the world mode, E toggles night, Space held in the air hums." } };
Console.WriteLine($"{readme.title}: {readme.sections[0].text}");

level.SetActive(true);

const float dt = 1f / 60f;
for (int frame = 1; frame <= 18 * 60; frame++)
{
    // Keys: Space held from 2.5 s to 3.2 s, T at 4 s, E at 6 s and again at 12 s.
    if (frame == 150) Engine.Press(KeyCode.Space);
    if (frame == 192) Engine.Release(KeyCode.Space);
    foreach (var (at, key) in new[] { (240, KeyCode.T), (360, KeyCode.E), (720, KeyCode.E) })
    {
        if (frame == at) Engine.Press(key);
        if (frame == at + 1) Engine.Release(key);
    }

    // What the movement scripts would do: walk right, and rise while Jump is held.
    if (speed.enabled)
    {
        var p = player.transform.position;
        player.transform.position = new Vector3(p.x + 1.5f * dt, Input.GetButton("Jump") ? 1.5f : 0f, p.z);
    }

    Engine.Step(dt);

    if (frame % 60 != 0) continue;
    portal.GetComponent<Renderer>().GetPropertyBlock(block);
    var musicSource = music.GetComponents<AudioSource>()[0];
    Console.WriteLine($"t={frame / 60}s mode={DayNightManager.Instance.Mode} lethal={manager.GetLethalLayer()} night={toggle.IsNight} " +
        $"sun={sun.intensity:F2}/{sun.colorTemperature:F0}K exposure={exposure.compensation.value:F2} " +
        $"music={(musicSource.isPlaying ? musicSource.clip.name : "-")} hp={health.CurrentHP} bar={bar.sprite?.name} " +
        $"jumpSound={jumpSource.isPlaying} player={player.transform.position} platform={platform.transform.position} " +
        $"follower={follower.transform.position} spinner={block.GetFloat(Shader.PropertyToID(spinner.rotationProperty)):F2}");
}
