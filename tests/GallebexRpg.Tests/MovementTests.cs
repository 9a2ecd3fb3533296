/*
 * Builds a player from a Rigidbody, a MovementController, a legacy input handler, an interactor
 * and a CharacterFacade, then holds keys through EngineHost and checks position and facing.
 * Build's flags choose whether the facade's input provider is the input handler or the interactor,
 * and whether an Animator moves the body by root motion. Each Build starts its own scene, so one
 * test can build several players in turn.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MovementTests
{
    Rigidbody body;
    MovementController movement;
    PlayerInteractor interactor;

    public MovementTests()
    {
        EngineHost.NewScene();
        GlobalEventBus.Clear();
    }

    void Build(bool providerIsInput = true, bool rootMotion = false)
    {
        // A new scene here, on top of the one from the constructor, lets Speed build a second and
        // third player without an earlier one still running.
        EngineHost.NewScene();
        var p = new GameObject("Player");
        body = p.AddComponent<Rigidbody>();
        body.drag = 5f;
        if (rootMotion)
            p.AddComponent<Animator>();
        movement = p.AddComponent<MovementController>();
        movement.settings = EngineHost.CreateAsset<MovementSettings>();
        movement.orientToMovement = true;
        movement.useRootMotion = rootMotion;
        var handler = p.AddComponent<PlayerInputHandler_Legacy>();
        interactor = p.AddComponent<PlayerInteractor>();
        var facade = p.AddComponent<CharacterFacade>();
        facade.inputProvider = providerIsInput ? handler : interactor;
        EngineHost.LoadScene();
    }

    [Fact]
    public void HeldAxesMoveAndTurnThePlayer()
    {
        Build();
        // D moves along +x and W along +z; with orientToMovement the body's forward axis turns to
        // the same direction.
        EngineHost.HoldKey(KeyCode.D);
        EngineHost.Run(1f);
        Assert.True(body.position.x > 1f);
        Assert.Equal(0f, body.position.z, 3);
        Assert.True((body.rotation * Vector3.forward).x > 0.95f);

        EngineHost.ReleaseKey(KeyCode.D);
        EngineHost.HoldKey(KeyCode.W);
        float z = body.position.z;
        EngineHost.Run(1f);
        Assert.True(body.position.z - z > 1f);
        Assert.True((body.rotation * Vector3.forward).z > 0.95f);
    }

    [Fact]
    public void HeldInputSettlesAtMaxSpeedWithoutDrag()
    {
        Build();
        // With no drag, the 1 s after a 2 s settle covers about 4 units, so the default settings
        // top out near 4 units per second.
        body.drag = 0f;
        EngineHost.HoldKey(KeyCode.D);
        EngineHost.Run(2f);
        float x = body.position.x;
        EngineHost.Run(1f);
        Assert.InRange(body.position.x - x, 3.9f, 4.1f);
    }

    [Fact]
    public void SprintGainsSpeedFasterAndOnlyAnInputProviderDrives()
    {
        // Each call builds a fresh player and reads the distance from the origin after 0.3 s,
        // while it is still speeding up, so the 15 % margin checks faster gain with Left Shift
        // held.
        float Speed(bool sprint)
        {
            Build();
            EngineHost.HoldKey(KeyCode.D);
            if (sprint)
                EngineHost.HoldKey(KeyCode.LeftShift);
            EngineHost.Run(0.3f);
            return body.position.x;
        }
        float walk = Speed(false);
        Assert.True(walk > 0.5f);
        Assert.True(Speed(true) > walk * 1.15f);

        var warnings = new List<string>();
        Application.LogCallback log = (msg, stack, type) =>
        {
            if (type == LogType.Warning) warnings.Add(msg);
        };
        Application.logMessageReceived += log;
        try
        {
            Build(providerIsInput: false);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        // With the interactor as provider, building must warn with a message naming
        // IMovementInput, and holding D then leaves the body at the origin.
        Assert.Contains(warnings, w => w.Contains("IMovementInput"));
        EngineHost.HoldKey(KeyCode.D);
        EngineHost.Run(0.5f);
        Assert.Equal(Vector3.zero, body.position);
    }

    [Fact]
    public void LockStopsThePlayerAndTheInteractorUntilUnlocked()
    {
        Build();
        EngineHost.HoldKey(KeyCode.D);
        EngineHost.Run(1f);
        // Locking also locks the interactor; drag 5 has 1.5 s to stop the coasting body before the
        // 0.5 s window must show under 0.01 of travel.
        movement.LockMovement(true);
        Assert.True(interactor.IsLocked);
        EngineHost.Run(1.5f);
        float x = body.position.x;
        EngineHost.Run(0.5f);
        Assert.InRange(body.position.x - x, -0.01f, 0.01f);

        movement.LockMovement(false);
        Assert.False(interactor.IsLocked);
        EngineHost.Run(1f);
        Assert.True(body.position.x - x > 0.5f);
    }

    [Fact]
    public void RootMotionMovesByTheAnimatorDeltaEachFrame()
    {
        Build(rootMotion: true);
        var animator = body.GetComponent<Animator>();
        // A fixed 0.05 delta per frame over 10 steps gives 0.5 along x, and the body turns to face
        // that way.
        animator.deltaPosition = new Vector3(0.05f, 0f, 0f);
        for (int i = 0; i < 10; i++)
            EngineHost.Step();
        Assert.Equal(0.5f, body.position.x, 3);
        Assert.Equal(0f, body.position.z, 3);
        Assert.True((body.rotation * Vector3.forward).x > 0.99f);
    }
}
