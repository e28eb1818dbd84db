// The jobs of the game, played through the example's scenes as a player would: input in, what changed out.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test rebuilds a scene through Host.Start and plays Host step lines; because the host and
/// scene state are static, tests run one at a time.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Includes inactive objects, such as a hidden slot or a dead enemy; First throws if no object
    /// has the name.
    /// </summary>
    static T Find<T>(string name) where T : Object => Object.FindObjectsOfType<T>(true).First(o => o.name == name);
    static PlayerController Player => Object.FindObjectOfType<PlayerController>();
    static float Volume(string key) => Object.FindObjectOfType<BetterAudioManager>().Tracks.First(t => t.key == key).audioSource.volume;

    static void Level(params string[] steps)
    {
        // Starting the scene again replaces the previous test's objects, since the builder creates
        // them fresh.
        Host.Start("TutorialLevel");
        foreach (var step in steps)
            Host.Step(step);
    }

    [Fact]
    public void WalkingMovesThePlayerAnimatesItAndFlipsItLeft()
    {
        // The player starts at the origin; after the empty frame from Start, 11 frames walking
        // left put it at x -1.
        Level("11 Horizontal=-1");
        Assert.Equal(-1, Player.transform.position.x, 3);
        var animator = Player.GetComponent<Animator>();
        Assert.Equal((-1f, 1f), (animator.GetFloat("Horizontal"), animator.GetFloat("Speed")));
        Assert.True(Player.GetComponent<SpriteRenderer>().flipX);
    }

    [Fact]
    public void TouchingANotePicksItUp()
    {
        // The Do note is 3 above: 20 frames up fall short of it, and 5 more reach it.
        Level("20 Vertical=1");
        Assert.Empty(Player.Inventory.Items);
        Host.Step("5 Vertical=1");
        var note = Find<Note>("Do");
        Assert.Same(note.GetComponent<InventoryItem>(), Player.Inventory.Items.Single());
        // The pickup trigger turns off while the note is held, so it cannot be picked up twice.
        Assert.False(note.GetComponents<Collider2D>().Single(c => c.isTrigger).enabled);
        Assert.True(note.sfxPickup.isPlaying);
    }

    [Fact]
    public void HeldNotesFadeTheirTrackUpAndDownAndGlobalTracksPlay()
    {
        // Do is picked up in the first step; after 30 more frames its track has faded up to about
        // 0.26.
        Level("25 Vertical=1", "30");
        Assert.InRange(Volume("Do"), 0.25f, 0.27f);
        // Removing the note lets the track fade back to 0 within 10 frames.
        Player.Inventory.Take();
        Host.Step("10");
        Assert.Equal(0, Volume("Do"));
        Object.FindObjectOfType<BetterAudioManager>().PlayGlobally("Global");
        // A global track rises to about 0.51 over 60 frames and falls back to 0 within 15.
        Host.Step("60");
        Assert.InRange(Volume("Global"), 0.5f, 0.52f);
        Object.FindObjectOfType<BetterAudioManager>().StopPlayingGlobally("Global");
        Host.Step("15");
        Assert.Equal(0, Volume("Global"));
    }

    [Fact]
    public void HeldNotesTrailInAChainAndPlacedOnesDriftIntoThePropAndHide()
    {
        // Walking left picks up Re and then Re 2 in that order, and 20 idle frames let them settle
        // into a chain behind the player.
        Level("60 Horizontal=-1", "20");
        var notes = Player.Inventory.Items.ToArray();
        Assert.Equal(new[] { "Re", "Re 2" }, notes.Select(n => n.name));
        Assert.InRange(Vector2.Distance(Player.transform.position, notes[0].transform.position), 0.6f, 1.4f);
        Assert.True(Player.transform.position.x < notes[0].transform.position.x && notes[0].transform.position.x < notes[1].transform.position.x);
        var unlocker = Find<PropInventory>("GlobalUnlocker");
        // Take hands over the first note in the chain, which the asserts below track.
        unlocker.Place(Player.Inventory.Take());
        Host.Step("60");
        Assert.False(notes[0].gameObject.activeSelf);
        Assert.InRange(Vector2.Distance(unlocker.transform.position, notes[0].transform.position), 0, 0.3f);
    }

    [Fact]
    public void TheCameraEasesTowardsThePlayerAndKeepsItsDepth()
    {
        // After 20 frames the camera has moved but still lags the player by more than 0.1; after
        // 100 more it matches to two decimals.
        Level("20 Horizontal=1");
        var camera = Find<CameraFollow>("Camera").transform.position;
        Assert.InRange(camera.x, 0.5f, Player.transform.position.x - 0.1f);
        Assert.Equal(-10, camera.z);
        Host.Step("100");
        Assert.Equal(Player.transform.position.x, Find<CameraFollow>("Camera").transform.position.x, 2);
    }

    [Fact]
    public void RenderersSortByHeightAndTheSortAxisIsSetAtLoad()
    {
        Level("20 Vertical=-1");
        // The order is 5000 minus y, truncated, so lower sprites draw in front.
        Assert.Equal((int)(5000 - Player.transform.position.y), Player.GetComponent<Renderer>().sortingOrder);
        Assert.False(Find<PositionRendererSorter>("DoLock").enabled);
        Assert.Equal(5000, Find<Renderer>("DoLock").sortingOrder);
        // Resetting the mode and loading again shows that load time sets CustomAxis along the y
        // axis.
        GraphicsSettings.transparencySortMode = TransparencySortMode.Default;
        Engine.Load(typeof(Lock).Assembly);
        Assert.Equal((TransparencySortMode.CustomAxis, new Vector3(0, 1, 0)), (GraphicsSettings.transparencySortMode, GraphicsSettings.transparencySortAxis));
    }

    [Fact]
    public void TheOutlineShowsWhileThePlayerStandsAtAnInteractable()
    {
        // 40 frames right bring the player into DoLock's 2×2 trigger, but not ReLock's.
        Level("40 Horizontal=1");
        var material = Find<Renderer>("DoLock").sharedMaterial;
        Assert.Equal(1, material.GetInt("_OutlineEnabled"));
        Assert.Equal(0, Find<Renderer>("ReLock").sharedMaterial.GetInt("_OutlineEnabled"));
        Host.Step("40 Horizontal=-1");
        Assert.Equal(0, material.GetInt("_OutlineEnabled"));
    }

    [Fact]
    public void ALockTakesItsNoteOpensTheDoorAndGivesTheNoteBack()
    {
        // The first Interact comes with empty hands, so the door stays locked and the lock stays
        // empty.
        Level("50 Horizontal=1", "1 Interact");
        var door = Find<Animator>("DoDoor");
        var @lock = Find<PropInventory>("DoLock");
        Assert.True(door.GetBool("isLocked"));
        Assert.Empty(@lock.Items);
        // The route fetches the Do note, returns to DoLock and slots it; the 60 idle frames let
        // the placed note drift in and hide.
        foreach (var step in new[] { "50 Horizontal=-1", "25 Vertical=1", "25 Vertical=-1", "50 Horizontal=1", "1 Interact", "60" })
            Host.Step(step);
        var note = Find<InventoryItem>("Do");
        Assert.False(door.GetBool("isLocked"));
        Assert.Same(note, @lock.Items.Single());
        Assert.Empty(Player.Inventory.Items);
        Assert.False(note.gameObject.activeSelf);
        Assert.True(@lock.GetComponentsInChildren<Light2D>(true).Single().gameObject.activeSelf);
        Assert.True(Find<Transform>("Slot").gameObject.activeSelf);
        // Interacting with a filled lock returns its note and locks the door again.
        Host.Step("1 Interact");
        Assert.True(door.GetBool("isLocked"));
        Assert.Same(note, Player.Inventory.Items.Single());
        Assert.True(note.gameObject.activeSelf);
    }

    [Fact]
    public void TheGlobalUnlockerOpensEveryLockWantingItsNoteAndUndoesIt()
    {
        // Picks up both Re notes, slots one into ReLock, then walks to the unlocker.
        Level("40 Horizontal=-1", "30 Vertical=-1", "1 Interact", "30 Vertical=1", "31 Horizontal=-1");
        var slotted = Find<Lock>("ReLock").GetComponent<PropInventory>().Items.Single();
        Host.Step("1 Interact");
        Host.Step("60");
        var unlocker = Find<Animator>("GlobalUnlocker");
        Assert.True(Find<Lock>("ReLock").IsUnlocked);
        Assert.False(Find<Animator>("ReDoor").GetBool("isLocked"));
        // The note slotted in ReLock comes back to the player while the global unlock holds the
        // door open.
        Assert.Contains(Player.Inventory.Items, i => ReferenceEquals(i, slotted));
        Assert.True(unlocker.GetBool("Global") && Find<Transform>("Unlocked").gameObject.activeSelf);
        Assert.InRange(Volume("Global"), 0.5f, 0.52f);
        // A second Interact undoes everything: the lock and door close, both notes are in hand,
        // and the global track falls silent.
        Host.Step("1 Interact");
        Host.Step("20");
        Assert.False(Find<Lock>("ReLock").IsUnlocked);
        Assert.True(Find<Animator>("ReDoor").GetBool("isLocked"));
        Assert.Equal(2, Player.Inventory.Items.Count);
        Assert.False(unlocker.GetBool("Global") || Find<Transform>("Unlocked").gameObject.activeSelf);
        Assert.Equal(0, Volume("Global"));
    }

    [Fact]
    public void AThrownNoteFliesTheFacingWayAndCanBePickedUpAfterAWhile()
    {
        // Picks up Do, throws it while facing up, then lets one frame pass.
        Level("25 Vertical=1", "1 Fire", "1");
        var note = Find<Note>("Do");
        var pickup = note.GetComponents<Collider2D>().Single(c => c.isTrigger);
        Assert.Empty(Player.Inventory.Items);
        Assert.True(note.attackCollider.enabled && note.GetComponentInChildren<Light2D>().enabled);
        // After 10 frames the thrown note is more than 2 above the player and cannot yet be picked
        // up; 6 frames later it can.
        Host.Step("10");
        Assert.True(note.transform.position.y > Player.transform.position.y + 2);
        Assert.False(pickup.enabled);
        Host.Step("6");
        Assert.True(pickup.enabled);
    }

    [Fact]
    public void TheEnemyPatrolsThenChasesAndChargesThePlayerInItsZone()
    {
        // 50 frames of patrol carry the enemy up past y -8.5, towards its first waypoint.
        Level("50");
        var enemy = Find<Enemy>("Enemy");
        Assert.True(enemy.transform.position.y > -8.5f);
        Host.Step("75 Vertical=-1");
        // Once chasing, its aggro zone is 4.5 instead of 3.
        Assert.Equal(4.5f, enemy.AggroZone.radius, 3);
        var body = enemy.GetComponent<Rigidbody2D>();
        // Within 260 single-frame steps, its speed exceeds 5 at least once, which is the charge.
        Assert.True(Enumerable.Range(0, 260).Max(_ => { Host.Step("1"); return body.velocity.magnitude; }) > 5);
        Host.Step("100 Vertical=1");
        Assert.Equal(3, enemy.AggroZone.radius, 3);
    }

    [Fact]
    public void TheEnemyHitTwiceDiesAndDropsItsNote()
    {
        // Gathers notes and moves below to face the enemy; one throw takes it down to 1 HP.
        Level("40 Horizontal=-1", "40 Horizontal=1", "60 Vertical=-1", "1 Fire", "1", "50");
        var enemy = Find<Enemy>("Enemy");
        Assert.Equal(1, enemy.HP);
        Assert.True(enemy.sfxHit.isPlaying);
        Host.Step("1 Fire");
        Host.Step("5");
        // The Death flag makes the host call DeathAnimationFinished, which deactivates the enemy.
        Assert.True(enemy.GetComponent<Animator>().GetBool("Death") && enemy.sfxDie.isPlaying);
        Assert.False(enemy.gameObject.activeSelf);
        // The dropped Mi now belongs to a valid scene, unlike the prefab it came from.
        Assert.True(Find<InventoryItem>("Mi").gameObject.scene.IsValid());
    }

    [Fact]
    public void AnEnemyTouchingThePlayerHurtsIt()
    {
        Level("60 Vertical=-1");
        var player = Player;
        // Waits up to 400 frames for the enemy's touch, one frame at a time.
        for (int frame = 0; frame < 400 && !player.sfxHit.isPlaying; frame++)
            Host.Step("1");
        Assert.True(player.sfxHit.isPlaying);
        Assert.Equal(0.25f, player.GetComponent<SpriteRenderer>().color.a);
    }

    [Fact]
    public void TheSceneSwitcherLoadsItsScene()
    {
        // 125 frames up reach the exit trigger at y 12.
        Level("125 Vertical=1");
        Assert.Equal("Outro", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheIntroLoadsTheLevelWhenItEndsAndPlaysByUrlOnWebGL()
    {
        // After Start's frame plus 40, the one-second Intro still plays; 20 more end it and load
        // the level.
        Host.Start("Intro");
        Host.Step("40");
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);
        Host.Step("20");
        Assert.Equal("TutorialLevel", SceneManager.GetActiveScene().name);
        Application.platform = RuntimePlatform.WebGLPlayer;
        // The platform is static and shared by every test, so finally restores it even when the
        // assert fails.
        try
        {
            Host.Start("Intro");
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "Intro.m4v"), Object.FindObjectOfType<VideoPlayer>().url);
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    [Fact]
    public void TheOutroQuitsWhenItEnds()
    {
        bool quit = false;
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Host.Start("Outro");
        Host.Step("40");
        Assert.False(quit);
        Host.Step("20");
        // The handler is removed before the assert, so a failure does not leave it attached for
        // later tests.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}
