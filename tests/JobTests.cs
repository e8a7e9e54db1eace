/*
 * Xunit tests that drive the example scene through GameScene and then read its static state:
 * player, enemies, swords, camera, music and lights. Run calls GameScene.Main with the argument
 * strings, and Then hands each string, in order, to GameScene.Play. Because Then keeps going from
 * whatever the last Run left, it must follow a Run. Both point Console at a new StringWriter, so
 * each returned string holds only what was printed during that call. The console stays pointed at
 * that writer after they return.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One short test a job of ../shared/PROJECT.md, each on the example's own scene and keys.
public class JobTests
{
    // Starts the example with these arguments and returns what it printed.
    static string Run(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        GameScene.Main(args);
        return output.ToString();
    }

    // Plays on in the same scene.
    static string Then(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (string arg in args) GameScene.Play(arg);
        return output.ToString();
    }

    static Player player => GameScene.player;
    static Vector3 Pos => player.transform.position;
    static bool Grounded => player.GetComponent<Controller2D>().collisions.isGrounded;
    static FlyingSword[] Swords => GameScene.Swords();
    /// <summary>
    /// Counts lines, not occurrences: a line that holds part twice still adds one, so "a\nab\nb"
    /// with part "a" gives 2.
    /// </summary>
    static int Count(string text, string part) => text.Split('\n').Count(l => l.Contains(part));

    [Fact]
    public void J1_RunLeftAndRight()
    {
        // Facing is read from the sign of localScale.x: positive after running right, negative
        // after running left, while y stays at 0 to three decimals.
        Run("RightArrow*30");
        Assert.True(Pos.x > 3);
        Assert.Equal(Player.State.Run, player.GetState());
        Assert.True(player.transform.localScale.x > 0);
        float x = Pos.x;
        Then("LeftArrow*30");
        Assert.True(Pos.x < x);
        Assert.True(player.transform.localScale.x < 0);
        Assert.Equal(0, Pos.y, 3);
        Assert.True(Grounded);
    }

    [Fact]
    public void J2_JumpDoubleJumpAndLand()
    {
        // The jump sound must be printed during this first Run itself, before the second UpArrow.
        Assert.Contains("[sound] Jump Start Audio", Run("UpArrow", "-*10"));
        Assert.True(Pos.y > 2 && !Grounded);
        Then("UpArrow");
        Assert.Equal(Player.State.DoubleJump, player.GetState());
        Then("-*20");
        // A double jump must rise more than 0.5 above jumpHeight, while
        // Rules_HeldUpNeverDoubleJumps caps a single jump at jumpHeight + 0.1.
        Assert.True(Pos.y > player.jumpHeight + 0.5f);
        // Capturing only these 60 steps means the landing sound is checked for the touchdown
        // itself.
        string landing = Then("-*60");
        Assert.Equal(0, Pos.y, 3);
        Assert.True(Grounded);
        Assert.Contains("[sound] Jump Land Audio", landing);
    }

    [Fact]
    public void J3_Crouch()
    {
        // Held together with LeftControl, RightArrow must not move the player from x 0, and the
        // 0.4 alpha must reach both swords as well as the player.
        Run("X", "-*60", "LeftControl+RightArrow*10");
        Assert.Equal(Player.State.Crouch, player.GetState());
        Assert.Equal(0.4f, player.GetComponent<SpriteRenderer>().color.a);
        Assert.True(player.GetInvisible());
        Assert.Equal(0, Pos.x);
        Assert.Equal(2, Swords.Length);
        Assert.All(Swords, s => Assert.Equal(0.4f, s.GetComponent<SpriteRenderer>().color.a));
    }

    [Fact]
    public void J4_SlashHitsOncePerSwing()
    {
        Run("RightArrow*38", "Z*21");
        // J7 shows this enemy starts with 6 hp. The 21 steps of Z take exactly one hitDamage, so
        // holding the key counts as one swing, and enemies[0] keeps its 12.
        Assert.Equal(6 - player.hitDamage, GameScene.enemies[1].hp);
        Then("Z*21");
        Assert.Equal(6 - 2 * player.hitDamage, GameScene.enemies[1].hp);
        Assert.Equal(12, GameScene.enemies[0].hp);
    }

    [Fact]
    public void J5_CastOnce()
    {
        Run("X", "-*28");
        // The two swords appear between steps 29 and 30 after X, at x 1.3. A second X 60 steps
        // later neither enters Cast nor adds swords.
        Assert.Empty(Swords);
        Then("-*2");
        Assert.Equal(2, Swords.Length);
        Assert.All(Swords, s => Assert.Equal(1.3f, s.transform.position.x, 3));
        Then("-*60", "X");
        Assert.NotEqual(Player.State.Cast, player.GetState());
        Assert.Equal(2, Swords.Length);
    }

    [Fact]
    public void J6_HitInvincibilityAndSlowMotion()
    {
        // Of the two V presses one step apart, only the first costs hp (20 to 19) and plays the
        // sound. Slow motion lasts more than 27 steps and ends by step 31, and after 30 more steps
        // V hurts again (18).
        string hit = Run("V", "-", "V");
        Assert.Equal(19, player.hp);
        Assert.Equal(1, Count(hit, "[sound] Got Hit Audio"));
        Assert.Equal(2, Engine.objects.Count(g => g.name == "Hit Particles(Clone)"));
        Assert.Equal(player.hitSlow, Time.timeScale);
        Then("-*26");
        Assert.Equal(player.hitSlow, Time.timeScale);
        Then("-*4");
        Assert.Equal(1, Time.timeScale);
        Then("-*30", "V");
        Assert.Equal(18, player.hp);
    }

    [Fact]
    public void J6_EnemyContactAndDeath()
    {
        // Running right into an enemy costs 5 hp per contact (20 to 15), and staying for 240 more
        // steps must end in Dead.
        Assert.Contains("Player Damage Taken: 5", Run("RightArrow*45"));
        Assert.Equal(15, player.hp);
        Then("-*240");
        Assert.True(player.hp <= 0);
        Assert.Equal(Player.State.Dead, player.GetState());
    }

    [Fact]
    public void J7_Restart()
    {
        // R followed by one step must undo movement, damage, enemy losses and casting: player at x
        // 0 with 20 hp, enemies back to 12 and 6, and no swords.
        Run("RightArrow*38", "Z*21", "V", "X", "-*60", "R", "-");
        Assert.Equal(0, Pos.x);
        Assert.Equal(20, player.hp);
        Assert.Equal(new[] { 12f, 6f }, GameScene.enemies.Select(e => e.hp));
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Enemy").Length);
        Assert.Empty(Swords);
    }

    [Fact]
    public void J8_FlyingSwordsAttack()
    {
        Run("X", "-*90");
        Assert.Equal(new[] { 12f, 2f }, GameScene.enemies.Select(e => e.hp));
        Then("-*120");
        // A dead enemy is compared with == null; J10 reads a field through such a reference
        // afterwards, so these objects still exist and their type's own == reports them as null.
        Assert.True(GameScene.enemies[1] == null);
        Assert.True(GameScene.enemies[0].hp < 12);
        Then("-*390");
        Assert.True(GameScene.enemies[0] == null);
        // Once both enemies are gone, the swords must hold still: their x values are equal 30
        // steps later.
        float[] xs = Swords.Select(s => s.transform.position.x).ToArray();
        Then("-*30");
        Assert.Equal(xs, Swords.Select(s => s.transform.position.x));

        // Gathered mid-shot: the next shot still hits the enemy that shot had hit.
        Run("X", "-*73", "C", "-*200");
        Assert.True(GameScene.enemies[1] == null);
    }

    [Fact]
    public void J9_SwordSpin()
    {
        Run("LeftArrow*25", "X", "-*120", "C");
        float hp = GameScene.enemies[0].hp;
        Then("-*45");
        // After 45 steps of spin, every sword sits at the player's x minus 4, to two decimals.
        Assert.All(Swords, s => Assert.Equal(Pos.x - 4, s.transform.position.x, 2));
        Then("-*65");
        // During the next 65 steps the enemy must lose exactly 2 * 3 = 6 hp, and the swords must
        // have left that spot.
        Assert.Equal(hp - 2 * 3, GameScene.enemies[0].hp);
        Assert.All(Swords, s => Assert.NotEqual(Pos.x - 4, s.transform.position.x, 2));

        // An enemy that comes into range after the spin began is still hit.
        Run("LeftArrow*25", "X", "-*120");
        Transform enemy = GameScene.enemies[0].transform;
        // The enemy is lifted 100 units out of reach for the first 50 steps of the spin and then
        // put back, so any hit must come afterwards.
        enemy.position += new Vector3(0, 100);
        Then("C", "-*50");
        enemy.position -= new Vector3(0, 100);
        hp = GameScene.enemies[0].hp;
        Then("-*60");
        Assert.True(GameScene.enemies[0].hp < hp);
    }

    [Fact]
    public void J10_EnemyHealthBarAndDeath()
    {
        Run("RightArrow*38", "Z*21");
        Enemy enemy = GameScene.enemies[1];
        // J4 gives 6 - hitDamage for the same inputs, so 4 here means hitDamage is 2, and the two
        // swings in Z*42 take the remaining 4.
        Assert.Equal(4, enemy.hp);
        Assert.Equal(4, enemy.hpBar.slider.value);
        Then("Z*42");
        Assert.True(enemy == null);
        // This reads a field through enemy right after enemy == null passed, so the reference
        // itself is not null, and the bar must be gone as well.
        Assert.True(enemy.hpBar == null);
        Assert.Single(GameObject.FindGameObjectsWithTag("Enemy"));
        // No collider on the enemy layer may remain within radius 1 of (9, 0), where the killed
        // enemy stood.
        Assert.Empty(Physics2D.OverlapCircleAll(new Vector2(9, 0), 1, 1 << GameScene.EnemyLayer));
    }

    [Fact]
    public void J11_CameraFollowsAndShakes()
    {
        Run("RightArrow*30");
        Assert.Equal(Pos.x, GameScene.cam.position.x, 3);
        Assert.Equal(-10, GameScene.cam.position.z);
        Then("V");
        Vector3 off = GameScene.cam.position - Pos;
        // The cast to Vector2 drops z, so the -10 camera depth does not count toward the nonzero
        // shake. Each axis of the shake stays within 0.2.
        Assert.True(Math.Abs(off.x) <= 0.2f && Math.Abs(off.y) <= 0.2f && ((Vector2)off).magnitude > 0);
        Then("-*10");
        // Ten steps after the hit the camera is back at the player's position plus (0, 0, -10).
        Assert.Equal(0, (GameScene.cam.position - Pos - new Vector3(0, 0, -10)).magnitude, 3);
    }

    [Fact]
    public void J12_MusicDipsAndFadesBack()
    {
        Run("V");
        Assert.Equal(0.1f, GameScene.music.volume);
        // The volume is sampled after each of 60 single steps. It must pass through some value
        // strictly between 0.1 and 0.5 and end at exactly 0.5.
        float[] volumes = Enumerable.Range(0, 60).Select(_ => { Then("-"); return GameScene.music.volume; }).ToArray();
        Assert.Contains(volumes, v => v > 0.1f && v < 0.5f);
        Assert.Equal(0.5f, volumes.Last());
    }

    [Fact]
    public void J13_ParallaxAndWrap()
    {
        Run("RightArrow*120", "-*30");
        float camX = GameScene.cam.position.x;
        Assert.True(camX * 0.5f < 20);
        Assert.Equal(camX * 0.5f, GameScene.background.transform.position.x, 2);
        Then("RightArrow*120", "-*30");
        camX = GameScene.cam.position.x;
        Assert.True(camX * 0.5f > 20);
        // The background sits at half the camera x until that half passes 20, then it is 20
        // further on: with camX 50 it is 25 > 20, so x is 45.
        Assert.Equal(20 + camX * 0.5f, GameScene.background.transform.position.x, 2);
    }

    [Fact]
    public void J14_FadingLight()
    {
        Run("-*60");
        // The alpha is (sin 2t + 1) * 0.8 / 2, so it ranges from 0 to 0.8; at t = 0 it is 0.4.
        Assert.Equal((Mathf.Sin(Time.time * 2) + 1) * 0.8f / 2, GameScene.lamp.GetComponent<SpriteRenderer>().color.a, 4);
    }

    [Fact]
    public void J15_MovingLight()
    {
        Run("-");
        Transform light = GameScene.movingLight.transform;
        ParticleSystem ps = light.GetComponent<ParticleSystem>();
        float x = light.position.x, duration = ps.main.duration, size = ps.main.startSize, speed = ps.main.startSpeed;
        // The loop stops at the first step where the light has moved, or after 300. Duration, size
        // and speed must all have been reset by then.
        for (int i = 0; i < 300 && light.position.x == x; i++) Then("-");
        Assert.NotEqual(x, light.position.x);
        Assert.NotEqual(duration, ps.main.duration);
        Assert.NotEqual(size, ps.main.startSize);
        Assert.NotEqual(speed, ps.main.startSpeed);
        Vector3 fromCam = light.position - GameScene.cam.position;
        // The light must stay within 80% of half the view: 5 * 16/9 * 0.8 ≈ 7.11 across and 4 up
        // or down from the camera.
        Assert.True(Math.Abs(fromCam.x) <= 5 * 16 / 9f * 0.8f && Math.Abs(fromCam.y) <= 5 * 0.8f);
        Assert.False(GameScene.movingLight.CheckOffscreen());
        // ps.main is a struct property, so C# allows setting duration only on a local copy. The
        // long duration keeps the light in place while the player walks it off the screen.
        ParticleSystem.MainModule main = ps.main;
        main.duration = 100;
        Then("LeftArrow*120");
        Assert.True(GameScene.movingLight.CheckOffscreen());
    }

    [Fact]
    public void J16_DriftingSmoke()
    {
        Run("-*55");
        Transform smoke = GameScene.smoke.transform;
        Assert.Equal(0, smoke.position.x);
        Then("-*10");
        float width = 10 * 16 / 9f, x = smoke.position.x - GameScene.cam.position.x;
        // The view width here is 10 * 16/9 ≈ 17.78, so the smoke must start between 17.78 and
        // 26.67 to the right of the camera.
        Assert.True(x >= width && x <= 1.5f * width);
        string[] layers = { "Back Prop 2", "Back Prop 1", "Front Prop 1", "Front Prop 2" };
        Assert.Contains(smoke.GetComponent<ParticleSystemRenderer>().sortingLayerName, layers);
        Then("-*300");
        Assert.NotEqual(x, smoke.position.x - GameScene.cam.position.x);
    }

    [Fact]
    public void J17_EditorGizmos()
    {
        string gizmos = Run("gizmos");
        Assert.Equal(20, Count(gizmos, "[gizmo] sphere"));
        Assert.Equal(2, Count(gizmos, "[gizmo] line"));
        // The expected text follows the two-decimal Vector3 format and a radius printed with two
        // decimals.
        Assert.Contains("[gizmo] wire sphere (0.80, 0.00, 0.00) r 0.60", gizmos);
        Assert.Contains("[gizmo] wire sphere (1.30, 0.00, 0.00) r 0.80", gizmos);
    }

    [Fact]
    public void J18_DigitsOnly()
    {
        string typed = Run("digits", "12a3");
        // A rejected character leaves the text and caret as they were after the previous key.
        Assert.Contains("a rejected: text \"12\" caret 2", typed);
        Assert.Contains("3 accepted: text \"123\" caret 3", typed);
    }

    [Fact]
    public void J19_PhoneNumber()
    {
        string typed = Run("phone", "555123x4567");
        // Formatting is inserted as the digits arrive: after six digits the text is "(555) 123-"
        // with the caret at 10, and after the tenth it is 14 characters long.
        Assert.Contains("x rejected: text \"(555) 123-\" caret 10", typed);
        Assert.Contains("7 accepted: text \"(555) 123-4567\" caret 14", typed);
    }

    [Fact]
    public void J20_AnimationEventSounds()
    {
        Run("-");
        var played = new StringWriter();
        Console.SetOut(played);
        player.Footstep();
        // Each sound call sets its own pitch range, and the two slash calls share slashAud with
        // different volumes.
        Assert.InRange(player.runAud.pitch, 0.95f, 1.05f);
        player.Slash();
        Assert.InRange(player.slashAud.pitch, 0.9f, 0.95f);
        Assert.Equal(0.25f, player.slashAud.volume);
        player.JumpSlash();
        Assert.InRange(player.slashAud.pitch, 1.15f, 1.2f);
        Assert.Equal(0.15f, player.slashAud.volume);
        Assert.Equal(1, Count(played.ToString(), "[sound] Run Audio"));
        Assert.Equal(2, Count(played.ToString(), "[sound] Slash Audio"));
    }

    [Fact]
    public void Rules_NoJumpWhileAttackingNoCrouchInTheAir()
    {
        // The second Run restarts the scene, so the crouch check does not carry over the Z from
        // the first.
        Run("Z", "UpArrow*5");
        Assert.Equal(0, Pos.y, 3);
        Run("UpArrow", "LeftControl*5");
        Assert.NotEqual(Player.State.Crouch, player.GetState());
        Assert.False(player.GetInvisible());
    }

    [Fact]
    public void Rules_HeldUpNeverDoubleJumps()
    {
        Run("UpArrow*24");
        Assert.Equal(Player.State.Jump, player.GetState());
        // Holding Up for 24 steps must stay a single jump, peaking no higher than jumpHeight +
        // 0.1.
        Assert.True(Pos.y <= player.jumpHeight + 0.1f);
    }

    [Fact]
    public void Rules_ValidatorEdges()
    {
        // An eleventh digit is printed as accepted, yet the text stays at the full 14 characters.
        Assert.Contains("0 accepted: text \"(555) 123-4567\" caret 14", Run("phone", "55512345670"));
        Assert.Contains("\u0663 rejected: text \"\" caret 0", Run("digits", "\u0663"));
    }
}
