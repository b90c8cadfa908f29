/*
 * These tests drive the arena by starting it, then stepping frames with a chosen set of held keys
 * and a mouse position, and checking ships, projectiles and the interface afterwards. The
 * constructor runs before every test, so each one starts from a newly started arena one frame in.
 * Play and PlayUntil are the only ways frames advance. Shots counts projectiles in the scene.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs, played through the arena's scene as the start plays it, then the rules they rest on.
/// </summary>
public class ArenaTests
{
    private readonly Player player;
    private readonly Enemy enemy;

    /// <summary>
    /// xUnit builds a new instance for each test, so Arena.Start gives every test its own scene.
    /// The player and first enemy are read after one frame has run.
    /// </summary>
    public ArenaTests()
    {
        Arena.Start();
        Play(1);
        player = Arena.Player;
        enemy = Arena.Enemies[0];
    }

    private static void Play(int frames, params KeyCode[] keys)
    {
        // Clearing first means keys from an earlier call are released, so Play(n) with no keys
        // plays n frames with nothing held.
        Engine.Keys.Clear();
        Engine.Keys.UnionWith(keys);
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(Arena.FrameLength);
        }
    }

    private static void PlayUntil(Func<bool> done, params KeyCode[] keys)
    {
        // The 1000-frame cap ends a loop whose condition never holds, and the test's assertion
        // then fails instead.
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Play(1, keys);
        }
    }

    /// <summary>
    /// With live false, this counts every object carrying T. With live true, it counts only those
    /// that also still have a MeshRenderer.
    /// </summary>
    private static int Shots<T>(bool live) where T : Component => Engine.Objects.Count(o => o.GetComponent<T>() != null && (!live || o.GetComponent<MeshRenderer>() != null));

    /// <summary>
    /// The decoy is a radius-3 sphere collider on the given layer, with no Rigidbody unless a test
    /// adds one.
    /// </summary>
    private static GameObject Decoy(int layer, Vector3 position)
    {
        var decoy = new GameObject("Decoy") { layer = layer };
        decoy.transform.position = position;
        decoy.AddComponent<SphereCollider>().radius = 3;
        return decoy;
    }

    [Fact]
    public void FlyingEasesTowardTheSpeedsAndTheMouseTurnsTheShip()
    {
        var body = player.GetComponent<Rigidbody>();
        GameObject thruster = player.GetComponentInChildren<Thruster>().gameObject;
        // Velocity eases toward the speed: after 100 frames of W it is just under 20, and with
        // LeftShift it reaches just under 40.
        Play(100, KeyCode.W);
        Assert.InRange(body.velocity.z, 19, 20);
        Assert.True(thruster.activeSelf);
        // The flame pulses about its starting length of 1.
        Assert.NotEqual(1, thruster.transform.localScale.z);
        Play(150, KeyCode.W, KeyCode.LeftShift);
        Assert.InRange(body.velocity.z, 39, 40);
        Play(1, KeyCode.S);
        Assert.False(thruster.activeSelf);

        // Up and to the right of the centre: the nose turns up and right.
        Input.mousePosition = new(1000, 600, 0);
        Play(50);
        Assert.True(player.transform.forward.x > 0.1f && player.transform.forward.y > 0.1f);
    }

    [Fact]
    public void HeldMouse0FiresOneShotPerCooldownAtTheCursorAndAMissExpires()
    {
        // The cursor on the far enemy: the aim is on its sphere and the gun turns to it.
        Input.mousePosition = new(848, 360, 0);
        Play(1);
        Transform gun = Arena.Find(player.transform, "Gun").transform;
        // The aim point lands on the far enemy's sphere, about 3 units from its centre.
        Assert.InRange((player.LookPoint - Arena.Enemies[1].transform.position).magnitude, 2.9f, 3.1f);
        Assert.InRange(Vector3.Angle(gun.forward, player.LookPoint - gun.position), 0, 2);

        Input.mousePosition = new(640, 360, 0);
        // Holding fire for 50 frames yields exactly 5 shots, one per cooldown.
        Play(50, KeyCode.Mouse0);
        Assert.Equal(5, Shots<ProjectilePlayer>(false));
        Play(60);
        // The 5 shots empty the 50-point shield and leave the hull untouched.
        Assert.Equal((0f, 100f), (enemy.ShieldPoints, enemy.HullPoints));

        // Aimed at the corner, the shot misses: it is still live at 90 frames and gone by 150.
        Input.mousePosition = new(0, 720, 0);
        Play(1, KeyCode.Mouse0);
        Play(90);
        Assert.Equal(1, Shots<ProjectilePlayer>(true));
        Play(60);
        Assert.Equal(0, Shots<ProjectilePlayer>(false));
    }

    [Fact]
    public void TurretFiresAtTheNearestTargetOfItsSideInRange()
    {
        // From the start position, no turret fires within 100 frames.
        Play(100);
        Assert.Equal(0, Shots<ProjectileEnemy>(false));

        // A nearer target of the player's side draws the fire; its hits, on no Rigidbody, are ignored.
        player.transform.position = new(0, 0, 20);
        var decoy = Engine.Set(Decoy(Arena.PlayerLayer, new(30, 0, 60)).AddComponent<Target>(), ("targetLayer", TargetLayer.Player));
        Play(150);
        Assert.NotEqual(0, Shots<ProjectileEnemy>(false));
        // The shots go to the player-side decoy, so the player's 50-point shield is untouched.
        Assert.Equal(50, player.ShieldPoints);

        // Once the decoy counts as enemy-side, the player is the turret's nearest target. The
        // shield drops but the hull stays full.
        Engine.Set(decoy, ("targetLayer", TargetLayer.Enemy));
        Play(150);
        Assert.InRange(player.ShieldPoints, 0, 40);
        Assert.Equal(100, player.HullPoints);
    }

    [Fact]
    public void EnemyShieldComesBackAfterItsCooldownAndTheHullAtZeroRemovesTheEnemy()
    {
        GameObject shield = Arena.Find(enemy.transform, "Shield");
        enemy.ShieldPoints = 0;
        Play(1);
        Assert.False(shield.activeSelf);
        // After 241 frames the shield is still down; by 261 it is back at 50.
        Play(240);
        Assert.False(shield.activeSelf);
        Play(20);
        Assert.True(shield.activeSelf);
        Assert.Equal(50, enemy.ShieldPoints);

        enemy.HullPoints = 0;
        Play(1);
        // At zero hull, an Explosion is the enemy's only child. The enemy is removed between 46
        // and 56 frames later.
        Assert.Equal(1, enemy.transform.childCount);
        Assert.Equal("Explosion", enemy.transform.GetChild(0).gameObject.name);
        Play(45);
        Assert.Contains(enemy.gameObject, Engine.Objects);
        Play(10);
        Assert.DoesNotContain(enemy.gameObject, Engine.Objects);
    }

    [Fact]
    public void PlayerRefillsWithRAndTAndItsDeathReloadsTheScene()
    {
        GameObject shield = Arena.Find(player.transform, "Shield");
        player.ShieldPoints = 0;
        player.HullPoints = 30;
        Play(1);
        Assert.False(shield.activeSelf);
        // R and T are pressed in one frame and released in the next.
        Play(1, KeyCode.R, KeyCode.T);
        Play(1);
        Assert.Equal((100f, 50f), (player.HullPoints, player.ShieldPoints));
        Assert.True(shield.activeSelf);

        player.HullPoints = 0;
        // Two frames after the hull hits zero, the scene reloads: the old player is gone and
        // Arena.Player is a new ship at full hull.
        Play(2);
        Assert.DoesNotContain(player.gameObject, Engine.Objects);
        Assert.Equal(100, Arena.Player.HullPoints);
    }

    [Fact]
    public void MetersFillByTheRatioTheCrosshairFollowsTheMouseAndEscapePauses()
    {
        float Width(string name) => Arena.Find(player.transform, name).GetComponent<Image>().rectTransform.sizeDelta.x;
        GameObject main = Arena.Find(player.transform, "MainWindow"), pause = Arena.Find(player.transform, "PauseWindow");
        player.HullPoints = 25;
        Input.mousePosition = new(100, 200, 0);
        Play(1);
        // The bars are 200 wide when full, so hull 25 of 100 gives 25 / 100 × 200 = 50.
        Assert.Equal((50f, 200f), (Width("HullFill"), Width("ShieldFill")));
        Vector2 crosshair = Arena.Find(player.transform, "Crosshair").GetComponent<Image>().rectTransform.anchoredPosition;
        // The crosshair's anchored position equals the mouse position.
        Assert.Equal((100f, 200f), (crosshair.x, crosshair.y));

        // Paused, the ship and its gun stay still, R refills nothing, and a turret aimed at the ship
        // and past its cooldown holds its fire.
        player.transform.position = new(0, 0, 20);
        // Wait for a first turret shot, then move out of range for 50 frames so the cooldown
        // passes.
        PlayUntil(() => Shots<ProjectileEnemy>(false) > 0);
        player.transform.position = new(0, 0, -20);
        Play(50);
        Play(1, KeyCode.Escape);
        player.transform.position = new(0, 0, 20);
        int shots = Shots<Projectile>(false);
        // Escape stays held since the pausing frame, with no new press, so the game stays paused.
        Play(100, KeyCode.Escape, KeyCode.W, KeyCode.Mouse0, KeyCode.R);
        Assert.Equal((0f, true, false, true), (Time.timeScale, pause.activeSelf, main.activeSelf, Cursor.visible));
        // While paused, the ship stays at z 20, R leaves the hull at 25, and no projectile is
        // added.
        Assert.Equal((20f, 25f, shots), (player.transform.position.z, player.HullPoints, Shots<Projectile>(false)));

        // Escape is released for a frame, so the next frame is a fresh press that unpauses.
        Play(1);
        Play(1, KeyCode.Escape);
        Assert.Equal((1f, false, true, false), (Time.timeScale, pause.activeSelf, main.activeSelf, Cursor.visible));
    }

    [Fact]
    public void DamageGoesToTheShieldWhileItStandsThenToTheHullTheRestIsLostAndPointsStopAtZero()
    {
        enemy.ShieldPoints = 5;
        PlayUntil(() => enemy.ShieldPoints < 5, KeyCode.Mouse0);
        // A 5-point shield takes the whole hit; the rest of the damage is lost and the hull stays
        // at 100.
        Assert.Equal((0f, 100f), (enemy.ShieldPoints, enemy.HullPoints));
        enemy.HullPoints = 5;
        PlayUntil(() => enemy.HullPoints < 5, KeyCode.Mouse0);
        // The hull stops at 0 rather than going negative.
        Assert.Equal(0, enemy.HullPoints);

        // The near enemy is gone; the far one's turret reaches here.
        player.transform.position = new(30, 0, 50);
        player.ShieldPoints = 5;
        PlayUntil(() => player.ShieldPoints < 5);
        Assert.Equal((0f, 100f), (player.ShieldPoints, player.HullPoints));
        player.HullPoints = 5;
        PlayUntil(() => player.HullPoints < 5);
        Assert.Equal(0, player.HullPoints);
    }

    [Fact]
    public void HitsOnWhatIsNoShipAreIgnoredAndOpposingKeysCancel()
    {
        // A body on the enemy layer with no Enemy above it stops the shots.
        Decoy(Arena.EnemyLayer, new(0, 0, 30)).AddComponent<Rigidbody>();
        // The decoy at z 30 stands between the gun and the enemy and absorbs the shots, so the
        // enemy's shield stays 50.
        Play(60, KeyCode.Mouse0);
        Assert.Equal(50, enemy.ShieldPoints);

        // Each key is held with its opposite, so neither speed nor rotation changes.
        Play(50, KeyCode.W, KeyCode.S, KeyCode.Q, KeyCode.E, KeyCode.Space, KeyCode.LeftControl, KeyCode.A, KeyCode.D);
        Assert.Equal(0, player.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.Equal(0, Vector3.Angle(player.transform.forward, new(0, 0, 1)));
        Assert.Equal(0, Vector3.Angle(player.transform.up, new(0, 1, 0)));
    }
}
