/*
 * Exercises the motion scripts at fixed 0.02 s steps: the X-only follower, the waypoint mover on
 * ping-pong, local-space and loop paths, the UV spinner and the jump-hold sound. Tests check
 * positions against hand-traced times. RunTo keeps a running scene clock so each check names an
 * absolute time, and it assumes Load already ran one 0.02 s step.
 */
using UnityEngine;
using Xunit;

public class MotionTests : SceneTest
{
    [Fact]
    public void FollowerTracksPlayerXWithFixedYZ_HoldsWhenDisabled_Recomputes()
    {
        var player = Player(0f, 0f).transform;
        var follower = Add<StickToPlayer_XOnlyFixedYZ>(Make("Follower", 2f, 5f, 7f));
        Load();

        // The follower keeps its X offset of 2 from the player while Y and Z stay at 5 and 7, so
        // player x 3 puts it at x 5.
        player.position = new Vector3(3f, 1f, 1f);
        Engine.Step(0.02f);
        Near(new Vector3(5f, 5f, 7f), follower.transform.position);

        follower.SetFollowEnabled(false);
        player.position = new Vector3(10f, 0f, 0f);
        Engine.Step(0.02f);
        Near(new Vector3(5f, 5f, 7f), follower.transform.position);

        // RecomputeOffset takes the offset from where both stand now: 0 - 10 gives -10. Player x
        // 12 then puts the follower at x 2, with Y and Z now fixed at 6 and 8.
        follower.transform.position = new Vector3(0f, 6f, 8f);
        follower.RecomputeOffset();
        follower.SetFollowEnabled(true);
        player.position = new Vector3(12f, 0f, 0f);
        Engine.Step(0.02f);
        Near(new Vector3(2f, 6f, 8f), follower.transform.position);
    }

    [Fact]
    public void FollowerAndMoverWithoutWhatTheyNeedTurnThemselvesOff()
    {
        // With no player in the scene, and only one waypoint, both scripts switch themselves off
        // at Load.
        var follower = Add<StickToPlayer_XOnlyFixedYZ>(Make("Follower"));
        var mover = Add<WaypointMover>(Make("Platform"), "waypoints", new[] { Make("A").transform });
        Load();
        Assert.False(follower.enabled);
        Assert.False(mover.enabled);
    }

    private WaypointMover Platform(params object[] fields)
    {
        // The waypoints are A (0, 0, 0), B (2, 0, 0) and C (2, 2, 0). They are set after Add, so
        // they replace anything passed in fields.
        var points = new[] { Make("A").transform, Make("B", 2f).transform, Make("C", 2f, 2f).transform };
        var mover = Add<WaypointMover>(Make("Platform"), fields);
        Engine.Set(mover, "waypoints", points);
        return mover;
    }

    // Runs 0.02 s steps up to a scene time; Load ran the first step.
    private float now = 0.02f;
    private void RunTo(float time)
    {
        Engine.Run(time - now, 0.02f);
        now = time;
    }

    [Fact]
    public void PingPongWithPausesDrivesAKinematicRigidbody()
    {
        // A shorter pause array repeats its last value, so the platform also waits at C.
        var mover = Platform("interpolation", WaypointMover.InterpMode.Lerp, "pauseDurations", new[] { 0f, 0.5f });
        var rb = mover.gameObject.AddComponent<Rigidbody>();
        Load();
        Assert.True(rb.isKinematic);
        Assert.Equal(RigidbodyInterpolation.Interpolate, rb.interpolation);

        // Each leg takes 1 s at a linear pace. The mover is halfway to B at 0.5 s, waits at B
        // until about 1.5 s, reaches C at about 2.5 s, waits until about 3 s, then heads back
        // through B at about 4 s.
        foreach (var (time, x, y) in new[] { (0.5f, 1f, 0f), (1.26f, 2f, 0f), (2f, 2f, 1f), (2.76f, 2f, 2f), (3.5f, 2f, 1f), (4.26f, 2f, 0f), (5f, 1f, 0f) })
        {
            RunTo(time);
            Near(new Vector3(x, y, 0f), mover.transform.position, 0.05f);
        }
    }

    [Fact]
    public void LocalSpaceWaypointsDriveARigidbodyUnderAMovedParent()
    {
        // Local-space waypoints are offset by the parent at x 10, so halfway along A to B is x 11.
        var mover = Platform("useLocalSpace", true, "interpolation", WaypointMover.InterpMode.Lerp);
        mover.transform.parent = Make("Rig", 10f).transform;
        mover.gameObject.AddComponent<Rigidbody>();
        Load();
        RunTo(0.5f);
        Near(new Vector3(11f, 0f, 0f), mover.transform.position, 0.05f);
    }

    [Fact]
    public void LoopRunsStraightBackToTheFirstWaypoint_SpeedModeAndSmoothStep()
    {
        var mover = Platform("pathMode", WaypointMover.PathMode.Loop, "useSpeedInsteadOfDuration", true, "speed", 4f);
        Load();
        var p = mover.transform;
        // At speed 4 each 2-unit leg takes 0.5 s. Smoothstep at a quarter of the way to 0.5 s, u =
        // 0.2, gives 0.104 of the leg, about 0.21 units, against 0.4 when linear.
        RunTo(0.1f);
        Assert.InRange(p.position.x, 0.15f, 0.3f); // smooth start: below the linear 0.4
        RunTo(0.5f);
        Near(new Vector3(2f, 0f, 0f), p.position, 0.05f);
        RunTo(1f);
        Near(new Vector3(2f, 2f, 0f), p.position, 0.05f);
        // The diagonal from C back to A is about 2.83 units, about 0.71 s, so 1.36 s is near its
        // middle and 1.72 s back at A.
        RunTo(1.36f);
        Assert.Equal(p.position.x, p.position.y, 3); // on the diagonal from C to A
        Assert.InRange(p.position.x, 0.5f, 1.5f);
        RunTo(1.72f);
        Near(Vector3.zero, p.position, 0.05f);
    }

    [Fact]
    public void SpinnerAdvancesAndWrapsTheAngleInEachDirection()
    {
        float Angle(ShaderUVSpinner s)
        {
            var block = new MaterialPropertyBlock();
            s.GetComponent<Renderer>().GetPropertyBlock(block);
            return block.GetFloat(Shader.PropertyToID("_UVRotation"));
        }
        ShaderUVSpinner Spinner(bool clockwise, bool withMaterial = true)
        {
            var g = Make("Portal");
            var r = g.AddComponent<MeshRenderer>();
            if (withMaterial) r.sharedMaterial = new Material(Shader.Find("Portal"));
            return Add<ShaderUVSpinner>(g, "clockwise", clockwise);
        }
        ShaderUVSpinner cw = Spinner(true), ccw = Spinner(false), bare = Spinner(false, false);
        Load();
        // Together with Load's step this makes 1 s. The counter-clockwise angle reaches 90
        // degrees, and the clockwise one goes to -90, read back as 270 degrees.
        Engine.Run(0.98f, 0.02f);
        Assert.Equal(1.5f * Mathf.PI, Angle(cw), 3);
        Assert.Equal(0.5f * Mathf.PI, Angle(ccw), 3);
        Engine.Run(4f, 0.02f);
        Assert.Equal(0.5f * Mathf.PI, Angle(ccw), 3); // 450 degrees wraps to 90
        // Without a material the spinner never writes its property block, so the angle reads 0.
        Assert.Equal(0f, Angle(bare));
    }

    [Fact]
    public void JumpSoundLoopsOnlyForAFreshPressHeldInTheAir()
    {
        Box(Make("Floor", 0f, -0.5f), 10f, 1f, 10f);
        var player = Make("Player");
        var source = player.AddComponent<AudioSource>();
        var clip = AudioClip.Create("hold", 1000, 1, 1000, false);
        // Mask 1 selects only layer 0 as ground.
        Add<JumpHoldAudio>(player, "holdClip", clip, "groundLayer", (LayerMask)1);
        Load();
        void At(float y) => player.transform.position = new Vector3(0f, y, 0f);

        // The press must be fresh and the player airborne for the loop to start. Landing ends it,
        // and a second takeoff needs a new press.
        Engine.Press(KeyCode.Space); // pressed on the ground, which the jump leaves two steps later
        Engine.Run(0.04f, 0.02f);
        At(2f);
        Engine.Step(0.02f);
        Assert.True(source.isPlaying && source.loop);
        Assert.Same(clip, source.clip);
        At(0f);
        Engine.Step(0.02f);
        Assert.False(source.isPlaying);
        At(2f);
        Engine.Step(0.02f);
        Assert.False(source.isPlaying); // still held, but landing spent the press

        Engine.Release(KeyCode.Space);
        Engine.Step(0.02f);
        Engine.Press(KeyCode.Space);
        Engine.Step(0.02f);
        Assert.True(source.isPlaying);
        Engine.Release(KeyCode.Space);
        Engine.Step(0.02f);
        Assert.False(source.isPlaying);
    }
}
