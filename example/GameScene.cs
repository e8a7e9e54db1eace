/*
 * Builds one scene in code, then replays the command-line arguments against it and prints the
 * state after each one. Main registers Build under the name "Game" and starts it, so Build runs
 * first and fills the static fields that Play and DrawGizmos read later. Each argument is then
 * handled in order: "gizmos" runs the gizmo pass, "digits" and "phone" take the next argument as
 * text to type through a validator, and anything else is a key sequence for Play. Frames advance
 * only inside Play, so the scene's scripts get their Awake and Start on the first played frame.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Does the engine's part: builds the scene "Game" in code, with the values a level would hold,
// and plays it frame by frame from the keys given on the command line.
public static class GameScene
{
    /// <summary>
    /// Layer numbers, not masks: masks are built as 1 &lt;&lt; layer, so GroundLayer 6 gives 64 and
    /// EnemyLayer 7 gives 128.
    /// </summary>
    public const int GroundLayer = 6, EnemyLayer = 7;
    /// <summary>
    /// These point at the live scene objects made by Build, never at the prefabs, and Play prints
    /// their state.
    /// </summary>
    public static Player player;
    /// <summary>
    /// Entries stay in the array after Enemy.TakeDamage destroys them; the engine's equality then
    /// makes them compare equal to null, which Play prints as "enemy destroyed".
    /// </summary>
    public static Enemy[] enemies;
    public static Transform cam;
    public static AudioSource music;
    public static Parallax background;
    public static MovingLight movingLight;
    public static MovingSmoke smoke;
    public static LightFade lamp;

    public static void Main(string[] args)
    {
        Engine.Register("Game", Build);
        Engine.Start("Game");
        for (int i = 0; i < args.Length; i++) {
            // args[++i] reads the following argument as the text, and the loop then skips past it.
            if (args[i] == "gizmos") DrawGizmos();
            else if (args[i] == "digits") Type(new TMP_DigitValidator(), args[++i]);
            else if (args[i] == "phone") Type(new TMP_PhoneNumberValidator(), args[++i]);
            else Play(args[i]);
        }
    }

    /// <summary>
    /// worldPositionStays is false, so position is local to parent; with no parent it is the world
    /// position.
    /// </summary>
    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = position;
        return g;
    }

    static void Build()
    {
        // A fixed seed makes every value drawn from UnityEngine.Random, such as the camera shake
        // offsets, repeat the same on every run.
        UnityEngine.Random.InitState(1);

        GameObject camera = Make("Main Camera", new Vector3(0, 0, -10));
        // Camera.main looks the camera up by this tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();
        cam = camera.transform;

        GameObject bg = Make("Background Music", new Vector3());
        bg.tag = "BackgroundMusic";
        music = bg.AddComponent<AudioSource>();
        // BGMusicController.Start copies this into startingVol, so it has to be set before the
        // first frame.
        music.volume = 0.5f;
        bg.AddComponent<BGMusicController>();

        GameObject ground = Make("Ground", new Vector3(0, -1, 0));
        ground.layer = GroundLayer;
        // The box spans y from -1.5 to -0.5, so its top meets the bottom of the player's 1 by 1
        // box at the origin, and Controller2D.Start finds the player grounded.
        ground.AddComponent<BoxCollider2D>().size = new Vector2(400, 1);

        // Prefabs, kept out of the scene.
        GameObject sword = Make("Sword", new Vector3());
        sword.AddComponent<SpriteRenderer>();
        sword.AddComponent<Rigidbody2D>();
        sword.AddComponent<TrailRenderer>();
        FlyingSword fs = sword.AddComponent<FlyingSword>();
        // A mask, not a layer number: 1 << 7.
        fs.enemyLayer = 1 << EnemyLayer;
        fs.shootDamage = 2;
        fs.spinDamage = 1;
        fs.swordSpeed = 20;
        fs.floatSpeed = 2;
        fs.amplitude = 0.01f;
        fs.aggroRange = 25;
        fs.shootAttackRange = 0.8f;
        fs.spinAttackRange = 2;
        fs.maxSpinAttack = 3;
        fs.turnSpeed = 1.5f;
        fs.spinTime = 1;
        // The particle systems are children of the sword, so Instantiate copies them along with
        // it, and the copy's burstPS and spinPS point at the copy's own children.
        fs.burstPS = Make("Burst", new Vector3(), sword.transform).AddComponent<ParticleSystem>();
        fs.spinPS = Make("Spin", new Vector3(), sword.transform).AddComponent<ParticleSystem>();
        GameObject route = Make("Route", new Vector3(), sword.transform);
        // Point 0 sits at the route's origin; the points are children of the route, so their
        // positions are local to it and move with each sword copy.
        route.AddComponent<Route>().controlPoints = new[] { new Vector3(), new Vector3(1.5f, 2), new Vector3(1.44f, -3.84f), new Vector3(2.57f, -0.39f) }
            .Select((p, i) => Make("Point " + i, p, route.transform).transform).ToArray();
        fs.route = route.transform;
        // The template is taken out of the scene, so it is neither updated nor hit; the copies
        // Instantiate makes are added back to the scene.
        Engine.Prefab(sword);
        GameObject hitParticles = Make("Hit Particles", new Vector3());
        hitParticles.AddComponent<ParticleSystem>();
        Engine.Prefab(hitParticles);

        GameObject p = Make("Player", new Vector3());
        // CameraController finds the player by this tag.
        p.tag = "Player";
        p.AddComponent<SpriteRenderer>();
        p.AddComponent<BoxCollider2D>();
        p.AddComponent<Rigidbody2D>();
        p.AddComponent<Animator>();
        p.AddComponent<ParticleSystem>();
        Controller2D controller = p.AddComponent<Controller2D>();
        // Only the ground stops movement; enemies are passed through and are tested separately by
        // CollidingWithEnemy on enemyMask.
        controller.collisionMask = 1 << GroundLayer;
        controller.enemyMask = 1 << EnemyLayer;
        player = p.AddComponent<Player>();
        player.hp = 20;
        player.hitDamage = 2;
        player.attackRange = 0.6f;
        player.swordSpawns = 2;
        player.hitSlow = 0.3f;
        player.hitSlowDuration = 0.5f;
        player.iframeTime = 1;
        player.enemyLayer = 1 << EnemyLayer;
        player.runAud = Make("Run Audio", new Vector3(), p.transform).AddComponent<AudioSource>();
        player.slashAud = Make("Slash Audio", new Vector3(), p.transform).AddComponent<AudioSource>();
        player.jumpStartAud = Make("Jump Start Audio", new Vector3(), p.transform).AddComponent<AudioSource>();
        player.jumpLandAud = Make("Jump Land Audio", new Vector3(), p.transform).AddComponent<AudioSource>();
        player.gotHitAud = Make("Got Hit Audio", new Vector3(), p.transform).AddComponent<AudioSource>();
        // This is the prefab's transform, which DrawGizmos instantiates when no sword is in the
        // scene.
        player.sword = sword.transform;
        player.hitSidewayPS = hitParticles;

        enemies = new[] { -9f, 9f }.Select((x, i) => {
            GameObject e = Make("Enemy " + (i + 1), new Vector3(x, 0, 0));
            e.tag = "Enemy";
            e.layer = EnemyLayer;
            e.AddComponent<SpriteRenderer>();
            e.AddComponent<BoxCollider2D>();
            Enemy enemy = e.AddComponent<Enemy>();
            // Enemy 1 at x -9 gets 12 hp and Enemy 2 at x 9 gets 6; Enemy.Start hands this value
            // to SetMaxHealth as the bar's maximum.
            enemy.hp = 12 - 6 * i;
            // The bar is made at the root, not under the enemy, so destroying the enemy would not
            // take it along; Enemy.TakeDamage destroys it separately, and Enemy.Update moves it
            // each frame.
            GameObject bar = Make("HP Bar " + (i + 1), new Vector3());
            enemy.hpBar = bar.AddComponent<HPBar>();
            enemy.hpBar.slider = bar.AddComponent<Slider>();
            enemy.hpBar.hpbar = bar.transform;
            enemy.hpBar.initLocal = new Vector3(1, 1, 1);
            return enemy;
        }).ToArray();

        GameObject back = Make("Background", new Vector3(0, 0, 10));
        back.AddComponent<SpriteRenderer>().size = new Vector2(20, 10);
        background = back.AddComponent<Parallax>();
        background.parallaxEffect = 0.5f;

        GameObject lightObject = Make("Light", new Vector3());
        lightObject.AddComponent<ParticleSystem>();
        movingLight = lightObject.AddComponent<MovingLight>();
        movingLight.minDur = 1;
        movingLight.maxDur = 3;
        movingLight.minSize = 0.5f;
        movingLight.maxSize = 1.5f;
        movingLight.minSpeed = 0.1f;
        movingLight.maxSpeed = 0.5f;

        GameObject smokeObject = Make("Smoke", new Vector3());
        smokeObject.AddComponent<ParticleSystem>();
        smokeObject.AddComponent<ParticleSystemRenderer>();
        smoke = smokeObject.AddComponent<MovingSmoke>();
        smoke.minDur = 2;
        smoke.maxDur = 3;
        smoke.minSize = 2;
        smoke.maxSize = 4;
        smoke.minSpeed = 0.2f;
        smoke.maxSpeed = 0.6f;
        smoke.minDelay = 0.5f;
        smoke.maxDelay = 1.5f;
        smoke.startDelay = 1;

        GameObject lampObject = Make("Lamp", new Vector3(3, 2, 0));
        lampObject.AddComponent<SpriteRenderer>().color = new Color(1, 0.9f, 0.6f, 0.8f);
        lamp = lampObject.AddComponent<LightFade>();
        lamp.fadePower = 2;
    }

    /// <summary>
    /// Finds the swords by their component; the prefab is not in Engine.objects, so only
    /// instantiated copies are listed.
    /// </summary>
    public static FlyingSword[] Swords() => Engine.objects.Select(g => g.GetComponent<FlyingSword>()).Where(s => s != null).ToArray();

    // KEYS[*FRAMES]: KeyCode names joined by '+', '-' for none, held for FRAMES frames of 1/60 s.
    public static void Play(string arg)
    {
        // Example: "RightArrow+X*30" holds RightArrow and X for 30 frames, "-*60" holds nothing
        // for 60 frames, and "Z" holds Z for one frame.
        string[] parts = arg.Split('*');
        // Enum.Parse is case-sensitive and throws on a name that is not a KeyCode.
        KeyCode[] keys = parts[0] == "-" ? new KeyCode[0] : parts[0].Split('+').Select(Enum.Parse<KeyCode>).ToArray();
        int frames = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        for (int i = 0; i < frames; i++) Engine.Frame(keys);

        // The state is printed once, after the last frame of this argument.
        Console.WriteLine($"== {arg}: frame {Engine.frame}, time {Time.time:F2}, time scale {Time.timeScale:F2}");
        // Facing is read from the sign of localScale.x, so a negative x scale means left.
        Console.WriteLine($"player {player.transform.position} state {player.GetState()} hp {player.hp} facing {(player.transform.localScale.x < 0 ? "left" : "right")} alpha {player.GetComponent<SpriteRenderer>().color.a:F2}");
        foreach (Enemy e in enemies)
            Console.WriteLine(e == null ? "enemy destroyed" : $"{e.gameObject.name} {e.transform.position} hp {e.hp} bar {e.hpBar.slider.value}");
        foreach (FlyingSword s in Swords())
            Console.WriteLine($"sword {s.transform.position} alpha {s.GetComponent<SpriteRenderer>().color.a:F2}");
        Console.WriteLine($"camera {cam.position} music {music.volume:F2} background x {background.transform.position.x:F2}");
        Console.WriteLine($"light {movingLight.transform.position} smoke {smoke.transform.position} layer {smoke.GetComponent<ParticleSystemRenderer>().sortingLayerName} lamp alpha {lamp.GetComponent<SpriteRenderer>().color.a:F2}");
    }

    // The editor's gizmo pass over the scene as it is, every script as if selected.
    static void DrawGizmos()
    {
        // With no sword in the scene, one copy is placed 1.3 units right of the player, so the
        // sword's gizmo code has an instance to draw.
        if (Swords().Length == 0) UnityEngine.Object.Instantiate(player.sword, player.transform.position + new Vector3(1.3f, 0), Quaternion.identity);
        // startedOnly is false, so this also works before any frame has been played.
        Engine.Call("OnDrawGizmos", false);
        Engine.Call("OnDrawGizmosSelected", false);
    }

    // Types text into an input field as TMP_InputField does with a custom validator.
    static void Type(TMP_InputValidator validator, string text)
    {
        // Each argument starts from an empty field with the caret at 0.
        string field = "";
        int caret = 0;
        foreach (char ch in text) {
            // The validator may change field and caret through the refs, and returns the char 0 to
            // reject.
            bool accepted = validator.Validate(ref field, ref caret, ch) != 0;
            Console.WriteLine($"{ch} {(accepted ? "accepted" : "rejected")}: text \"{field}\" caret {caret}");
        }
    }
}
