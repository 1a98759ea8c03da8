using UnityEngine;
using Xunit;

// The stand-in's world is static: tests run one at a time, each from an empty scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    // Objects are built under an inactive level and woken by Load, as a loaded scene is.
    protected readonly GameObject level;

    protected SceneTest()
    {
        Engine.Clear();
        level = new GameObject("Level");
        level.SetActive(false);
    }

    protected GameObject Make(string name, float x = 0f, float y = 0f, float z = 0f)
    {
        var g = new GameObject(name);
        g.transform.parent = level.transform;
        g.transform.position = new Vector3(x, y, z);
        return g;
    }

    protected static T Add<T>(GameObject g, params object[] fields) where T : Component
    {
        var c = g.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Engine.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    protected static BoxCollider Box(GameObject g, float sx, float sy, float sz, bool trigger = false)
    {
        var b = g.AddComponent<BoxCollider>();
        b.size = new Vector3(sx, sy, sz);
        b.isTrigger = trigger;
        return b;
    }

    // A tagged player with Health and a unit box, on layer 2 so that it blocks no light.
    protected Health Player(float x, float y, params object[] fields)
    {
        var p = Make("Player", x, y);
        p.tag = "Player";
        p.layer = 2;
        Box(p, 1f, 1f, 1f);
        return Add<Health>(p, fields);
    }

    protected void Load()
    {
        level.SetActive(true);
        Engine.Step(0.02f);
    }

    protected static void Tap(KeyCode key)
    {
        Engine.Press(key);
        Engine.Step(1f / 60f);
        Engine.Release(key);
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}
