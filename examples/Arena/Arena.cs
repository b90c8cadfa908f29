/*
 * Builds the arena scene in code (a player ship with camera, thruster, weapon and UI meters, plus
 * two enemies with turret weapons) and drives the simulated engine from standard input. Main reads
 * each line as one step: it replaces the held keys, optionally moves the mouse, plays that many
 * fixed frames, then prints a one-line readout of the player, meters, pause and cursor state,
 * enemies and live projectiles. Start registers Build as scene 0 before loading it, so a reload
 * after the player's death rebuilds the scene and reassigns Player and Enemies. A step that fails
 * to parse prints the error message instead of a readout and plays no frames.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;

/// <summary>
/// The start: does the host's part, building in code what the arena scene would hold, and plays
/// frames from steps typed on standard input.
/// </summary>
public static class Arena
{
    public const int PlayerLayer = 6;
    public const int EnemyLayer = 7;
    public const float FrameLength = 0.02f;

    // Set anew each time the scene is built, for the readout and the tests.
    public static Player Player { get; private set; }
    public static Enemy[] Enemies { get; private set; }

    public static void Main()
    {
        // Invariant culture makes float.Parse accept "640.5" with a dot, and makes the readout
        // print dots, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Start();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // A step: a frame count, the keys held, and optionally the mouse as x,y.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Keys are replaced each step, not added to, so a step must list every key it
                // holds; a step with only a count releases them all.
                Engine.Keys.Clear();
                foreach (string word in words.Skip(1))
                {
                    string[] xy = word.Split(',');
                    // A word with exactly one comma is the mouse, e.g. "640,360"; it keeps that
                    // position in later steps until another such word. Any other word, such as "W"
                    // or "Mouse0", must name a KeyCode exactly, or Enum.Parse throws
                    // ArgumentException.
                    if (xy.Length == 2)
                    {
                        Input.mousePosition = new(float.Parse(xy[0]), float.Parse(xy[1]), 0);
                    }
                    else
                    {
                        Engine.Keys.Add(Enum.Parse<KeyCode>(word));
                    }
                }

                // For example, "50 W" plays 50 frames of 0.02 s, one second before the time scale.
                // An empty line or a count of zero or less plays nothing but still prints a
                // readout.
                for (int i = words.Length > 0 ? int.Parse(words[0]) : 0; i > 0; i--)
                {
                    Engine.Frame(FrameLength);
                }

                Console.WriteLine(Readout());
            }
            catch (Exception e) when (e is ArgumentException or FormatException)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    // Registers the scene as build index 0, so the player's death reloads it, and loads it.
    public static void Start()
    {
        Engine.Keys.Clear();
        // The cursor starts at screen centre, (640, 360) for the 1280x720 screen.
        Input.mousePosition = new(Screen.width / 2f, Screen.height / 2f, 0);
        // The builder must be registered first, because loading looks it up by build index.
        SceneManager.Register(0, Build);
        // Called between frames, this loads at once, so Build has run before Main reads its first
        // line.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Depth-first search by name that starts with root itself and takes the first match in child
    /// order, inactive objects included. It gives null when nothing matches.
    /// </summary>
    public static GameObject Find(Transform root, string name) => root.gameObject.name == name ? root.gameObject : Enumerable.Range(0, root.childCount).Select(i => Find(root.GetChild(i), name)).FirstOrDefault(found => found != null);

    private static string Readout()
    {
        // Reports a fill image's current width in whole pixels.
        string Meter(string name) => Find(Player.transform, name).GetComponent<Image>().rectTransform.sizeDelta.x.ToString("F0");
        // An enemy whose object is no longer in the scene shows "gone". Otherwise it shows
        // hull/shield, e.g. "100/50".
        string Health(Enemy enemy) => Engine.Objects.Contains(enemy.gameObject) ? $"{enemy.HullPoints}/{enemy.ShieldPoints}" : "gone";
        bool thruster = Player.GetComponentInChildren<Thruster>().gameObject.activeSelf;
        // The two prefabs are assets, so Engine.Objects leaves them out and only copies in the
        // scene are counted.
        int projectiles = Engine.Objects.Count(o => o.GetComponent<Projectile>() != null && o.GetComponent<MeshRenderer>() != null);
        return $"t={Time.time:F2} position={Player.transform.position} velocity={Player.GetComponent<Rigidbody>().velocity} hull={Player.HullPoints} shield={Player.ShieldPoints} thruster={(thruster ? "on" : "off")} meters={Meter("HullFill")}/{Meter("ShieldFill")} {(Time.timeScale == 0 ? "paused" : "playing")} cursor={(Cursor.visible ? "shown" : "hidden")} enemies={string.Join(" ", Enemies.Select(Health))} projectiles={projectiles}";
    }

    private static void Build()
    {
        // Bit masks: layer 6 gives 64 and layer 7 gives 128. The player's aim and shots hit only
        // enemies, and the enemies target and hit only the player.
        LayerMask playerMask = 1 << PlayerLayer, enemyMask = 1 << EnemyLayer;
        // Built anew on every scene load and shared by every weapon on the same side.
        Projectile shotPlayer = Shot<ProjectilePlayer>(), shotEnemy = Shot<ProjectileEnemy>();

        GameObject ship = Node("Player", null, Vector3.zero);
        ship.layer = PlayerLayer;
        ship.AddComponent<Rigidbody>();
        ship.AddComponent<SphereCollider>().radius = 2;
        // Engine.Set throws MissingFieldException when a name matches no field in the component's
        // class chain, so each string here must match a field name exactly.
        Engine.Set(ship.AddComponent<Target>(), ("targetLayer", TargetLayer.Player));
        Node("Camera", ship.transform, Vector3.zero).AddComponent<Camera>();
        GameObject thruster = Node("Thruster", ship.transform, new(0, 0, -2));
        // The thruster starts inactive; the readout reports its activeSelf as on or off.
        thruster.SetActive(false);
        // Assigning Player here lets the readout follow the new ship after a reload.
        Player = Engine.Set(ship.AddComponent<Player>(), ("maxHullPoints", 100f), ("maxShieldPoints", 50f), ("maxVelocity", new Vector3(10, 10, 20)), ("minVelocity", new Vector3(-10, -10, -10)), ("boostVelocity", 40f), ("velocityLerpK", 2f), ("maxAngularVelocity", 1f), ("angularVelocityLerpK", 2f), ("shield", Node("Shield", ship.transform, Vector3.zero)), ("shieldVFX", Effect("ShieldVFX", ship.transform)), ("lookLayerMask", enemyMask), ("thrustersForward", new[] { thruster.AddComponent<Thruster>() }));
        Weapon<WeaponPlayer>(ship.transform, new(0, -1, 1), shotPlayer, ("damage", 10f), ("cooldown", 0.2f), ("spread", 0f), ("speed", 100f), ("lifetime", 2f), ("projectileLayerMask", enemyMask));

        GameObject ui = Node("UI", ship.transform, Vector3.zero);
        Image Panel(string name, Component parent, float width)
        {
            var image = Node(name, parent.transform, Vector3.zero).AddComponent<Image>();
            image.rectTransform.sizeDelta = new(width, 20);
            return image;
        }
        // The main window spans the 1280-pixel screen width. Each meter and its fill is 200 by 20,
        // and the crosshair is 20 wide.
        Image main = Panel("MainWindow", ui.transform, Screen.width), hullMeter = Panel("HullMeter", main, 200), shieldMeter = Panel("ShieldMeter", main, 200);
        Engine.Set(ui.AddComponent<UIManager>(), ("mainWindow", main), ("hullMeterBackground", hullMeter), ("hullMeterFill", Panel("HullFill", hullMeter, 200)), ("shieldMeterBackground", shieldMeter), ("shieldMeterFill", Panel("ShieldFill", shieldMeter, 200)), ("crosshair", Panel("Crosshair", main, 20)), ("pauseWindow", Panel("PauseWindow", ui.transform, Screen.width)));

        // Two enemies, one straight ahead at z 60 and one at (30, 0, 90); each mounts its gun 3
        // units above its centre.
        Enemies = new[] { new Vector3(0, 0, 60), new Vector3(30, 0, 90) }.Select(position =>
        {
            GameObject body = Node("Enemy", null, position);
            body.layer = EnemyLayer;
            body.AddComponent<Rigidbody>();
            body.AddComponent<SphereCollider>().radius = 3;
            Engine.Set(body.AddComponent<Target>(), ("targetLayer", TargetLayer.Enemy));
            var enemy = Engine.Set(body.AddComponent<Enemy>(), ("maxHullPoints", 100f), ("maxShieldPoints", 50f), ("shieldCooldown", 5f), ("shield", Node("Shield", body.transform, Vector3.zero)), ("shieldVFX", Effect("ShieldVFX", body.transform)), ("explosionVFX", Effect("Explosion", body.transform)));
            Weapon<WeaponEnemy>(body.transform, new(0, 3, 0), shotEnemy, ("damage", 10f), ("cooldown", 0.5f), ("spread", 0f), ("speed", 60f), ("lifetime", 2f), ("attackRadius", 50f), ("angularSpeed", 90f), ("maxAngleX", 30f), ("targetLayer", TargetLayer.Player), ("targetLayerMask", playerMask), ("projectileLayerMask", playerMask));
            return enemy;
        }).ToArray();
    }

    private static GameObject Node(string name, Transform parent, Vector3 localPosition)
    {
        var node = new GameObject(name);
        node.transform.parent = parent;
        node.transform.localPosition = localPosition;
        return node;
    }

    private static VisualEffect Effect(string name, Transform parent) => Node(name, parent, Vector3.zero).AddComponent<VisualEffect>();

    // A projectile prefab: an asset that Instantiate copies into the scene.
    private static T Shot<T>() where T : Projectile, new()
    {
        // isAsset keeps the prefab and its children out of the scene, so it neither updates nor
        // collides. Copies made by Instantiate do not copy the flag, so they are in the scene.
        var shot = new GameObject(typeof(T).Name) { isAsset = true };
        return Engine.Set(shot.AddComponent<T>(), ("meshRenderer", shot.AddComponent<MeshRenderer>()), ("trailRenderer", shot.AddComponent<TrailRenderer>()), ("trailVFX", shot.AddComponent<VisualEffect>()), ("hitVFX", Effect("Hit", shot.transform)));
    }

    // A gun on a yawing base (the pivot), with the muzzle one unit ahead of the gun.
    private static void Weapon<T>(Transform parent, Vector3 localPosition, Projectile projectile, params (string, object)[] stats) where T : Component, new()
    {
        // Pivot and Gun are both children of the weapon node; the gun does not hang under the
        // pivot.
        GameObject weapon = Node(typeof(T).Name, parent, localPosition), gun = Node("Gun", weapon.transform, Vector3.zero);
        GameObject muzzle = Node("Muzzle", gun.transform, new(0, 0, 1));
        muzzle.AddComponent<VisualEffect>();
        // The inner Set applies the per-weapon stats, and the outer one adds the shared projectile
        // and the transforms, so both lists must name fields of T.
        Engine.Set(Engine.Set(weapon.AddComponent<T>(), stats), ("projectile", projectile), ("pivot", Node("Pivot", weapon.transform, Vector3.zero).transform), ("gun", gun.transform), ("muzzle", muzzle.transform));
    }
}
