// The start: the host that Unity would be. It builds the game's scenes in code from the real classes, as the scene
// files would, and plays them from standard input, one step a line: a number of frames, then the axes and buttons
// held through them ("30 Horizontal=1", "1 Interact"); a line that starts with # or is blank is only echoed.
// After each step it prints what a screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Drives the game's scenes from text lines. Start, Step and Screen share the static fields below,
/// and the tests call Start and Step directly, just as Main does.
/// </summary>
public static class Host
{
    /// <summary>
    /// Built once, on the first Start, and used by TutorialLevel as the note the enemy carries, so
    /// every rebuild of the level reuses this same item; being non-null is also the sign that the
    /// one-time setup has run.
    /// </summary>
    static InventoryItem notePrefab;
    static readonly Material outline = new Material(); // one material for every interactable, as an asset would be
    /// <summary>
    /// Set by Start and cleared by the quitting handler; while it is false, Main reads no more
    /// lines and Step runs no more frames.
    /// </summary>
    static bool running;

    public static void Main()
    {
        // The loop ends when input runs out or once the game has quit, even if lines remain.
        Start("Intro");
        for (string line; running && (line = Console.ReadLine()) != null;)
            Console.WriteLine(string.IsNullOrWhiteSpace(line) || line.StartsWith('#') ? line : Step(line));
    }

    // Loads the game once (its prefab, scenes and load-time methods), then the named scene.
    public static void Start(string scene)
    {
        // The handler, builders and load-time methods are registered only once, however often the
        // tests restart a scene.
        if (notePrefab == null)
        {
            notePrefab = Note("Mi", "Mi", 0, 0); // made while no scene is loaded, it stays outside them
            // The keys are the names that LoadScene takes and that the exit's SceneSwitcher is
            // given, so they must match exactly.
            SceneManager.builders["Intro"] = () => Video("Intro").AddComponent<Intro>();
            SceneManager.builders["TutorialLevel"] = TutorialLevel;
            SceneManager.builders["Outro"] = () => Video("Outro").AddComponent<Outro>();
            // This is the only way running is cleared; the Outro's end raises quitting through
            // Application.Quit.
            Application.quitting += () => running = false;
            Engine.Load(typeof(Lock).Assembly);
        }
        // Set again so that a Start after a quit plays once more.
        running = true;
        SceneManager.LoadScene(scene);
        // One frame with no input runs right after loading, so the caller's first step finds a
        // scene that has already had a frame; its screen is discarded.
        Step("1");
    }

    public static string Step(string line)
    {
        // "30 Horizontal=1 Interact": the first word is the frame count and the rest are held
        // inputs.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Cleared first, so an input held in one step does not carry into the next.
        Input.axes.Clear();
        Input.buttons.Clear();
        // Only a word with exactly one '=' is an axis, read with the invariant culture so "0.5"
        // parses in every locale; "a=b=c" or a bare word counts as a button.
        foreach (var word in words.Skip(1))
            if (word.Split('=') is [var axis, var value])
                Input.axes[axis] = float.Parse(value, CultureInfo.InvariantCulture);
            else
                Input.buttons.Add(word);
        // The true flag includes inactive objects, so a sound on a hidden object is reset as well.
        foreach (var sound in Object.FindObjectsOfType<AudioSource>(true))
            sound.isPlaying = false; // what played before this step has ended
        // The check on running stops a step early when a scene quits partway; the first word must
        // be an integer, or int.Parse throws.
        for (int frame = int.Parse(words[0]); frame > 0 && running; frame--)
        {
            Engine.Frame();
            // The end of the enemy's Death clip calls DeathAnimationFinished.
            foreach (var enemy in Object.FindObjectsOfType<Enemy>().Where(e => e.GetComponent<Animator>().GetBool("Death")))
                enemy.DeathAnimationFinished();
        }
        // The screen shows the state after the last frame of the step.
        return Screen();
    }

    static string Screen()
    {
        var scene = $"[{SceneManager.GetActiveScene().name}]";
        var player = Object.FindObjectOfType<PlayerController>();
        // With no player, the scene is a video: its playhead is shown while the game runs, or the
        // quit once it has stopped.
        if (player == null)
            return running ? $"{scene} video at {Object.FindObjectOfType<VideoPlayer>().time:0.00} s" : $"{scene} the game quits";
        var held = player.Inventory.Items.ToList();
        // Loose items are compared by reference, so two notes with the same name are still told
        // apart; held ones also include items not in the scene, such as the prefab.
        var loose = Object.FindObjectsOfType<InventoryItem>().Where(i => !held.Any(h => ReferenceEquals(h, i)));
        // Reads the outline flag from sharedMaterial, which after a renderer's first material
        // access is that renderer's own copy, so each interactable reports its own outline.
        var near = Object.FindObjectsOfType<PlayerInteractable>().Where(p => p.GetComponent<Renderer>().sharedMaterial.GetInt("_OutlineEnabled") == 1);
        var doors = Object.FindObjectsOfType<Door>().Select(d => d.name + (d.GetComponent<Animator>().GetBool("isLocked") ? " closed" : " open"));
        var tracks = Object.FindObjectOfType<BetterAudioManager>().Tracks.Select(t => $"{t.key} {t.audioSource.volume:0.00}");
        // Inactive enemies are included and shown as "gone", e.g. "Enemy at (0, -9) 2 HP" before
        // death and "Enemy gone" after.
        var enemies = Object.FindObjectsOfType<Enemy>(true).Select(e => e.name + (e.gameObject.activeSelf ? $" at {(Vector2)e.transform.position} {e.HP} HP" : " gone"));
        var sounds = Object.FindObjectsOfType<AudioSource>(true).Where(a => a.isPlaying);
        // Alpha below 1 is shown as blinking, the state the tests see after the player is hit.
        return $"{scene} player at {(Vector2)player.transform.position}{(player.GetComponent<SpriteRenderer>().color.a < 1 ? " blinking" : "")}"
            + $" | holds {string.Join(", ", held.Select(i => i.name))} | loose {string.Join(", ", loose.Select(i => $"{i.name} at {(Vector2)i.transform.position}"))}"
            + $" | near {string.Join(", ", near.Select(p => p.name))} | {string.Join(", ", doors)} | tracks {string.Join(", ", tracks)}"
            + $" | {string.Join(", ", enemies)} | sounds {string.Join(", ", sounds.Select(a => a.name))}";
    }

    /// <summary>
    /// The layout the tests walk through: player at the origin, the Do note 3 above, two Re notes
    /// to the left, DoLock at x 5 before DoDoor at 7, ReLock below at y -3 before ReDoor at -5, the
    /// unlocker at x -7, the enemy patrolling at y -9 between two waypoints, and the exit at y 12.
    /// </summary>
    static void TutorialLevel()
    {
        var player = Thing("Player", 0, 0, "Player");
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Animator>();
        player.AddComponent<PositionRendererSorter>();
        player.AddComponent<PlayerInventory>();
        player.AddComponent<PlayerController>().sfxHit = Sound(player, "player hit");

        var music = Thing("Music", 0, 0);
        // One silent source per key; Do, Re and Mi match the notes' keys, and Global matches the
        // key given to the unlocker.
        music.AddComponent<BetterAudioManager>().Tracks = new[] { "Do", "Re", "Mi", "Global" }.Select(key =>
        {
            var track = music.AddComponent<AudioSource>();
            track.volume = 0;
            return new BetterAudioManager.NamedTrack { key = key, audioSource = track };
        }).ToArray();

        var camera = Thing("Camera", 0, 0);
        // z -10 puts the camera in front of the sprites; the tests check that following keeps this
        // depth.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<CameraFollow>().target = player.transform;

        var doNote = Note("Do", "Do", 0, 3);
        var reNote = Note("Re", "Re", -2, 0);
        // This second Re note opens nothing; only the first is required by ReLock and the
        // unlocker.
        Note("Re 2", "Re", -4, 0);
        DoorOf("DoDoor", 7, 0, LockAt("DoLock", 5, 0, doNote));
        DoorOf("ReDoor", -3, -5, LockAt("ReLock", -3, -3, reNote));
        var unlocker = Interactable("GlobalUnlocker", -7, 0);
        unlocker.AddComponent<Animator>();
        var globalUnlocker = unlocker.AddComponent<GlobalUnlocker>();
        Set(globalUnlocker, "m_globalTrackKey", "Global");
        Set(globalUnlocker, "m_requiredinventoryitem", reNote);
        // The unlocked sprite starts hidden; the tests see it shown while the global unlock is on.
        Set(globalUnlocker, "m_unlocksprite", Child(unlocker, "Unlocked", false));

        var enemy = Thing("Enemy", 0, -9, "Enemy");
        enemy.AddComponent<Rigidbody2D>().drag = 3;
        enemy.AddComponent<BoxCollider2D>();
        var aggroZone = enemy.AddComponent<CircleCollider2D>();
        aggroZone.isTrigger = true;
        aggroZone.radius = 3;
        enemy.AddComponent<SpriteRenderer>();
        enemy.AddComponent<Animator>();
        // The enemy carries the prefab, which lies outside every scene until the enemy drops it.
        enemy.AddComponent<PropInventory>().m_items.Add(notePrefab);
        var ai = enemy.AddComponent<Enemy>();
        ai.AggroZone = aggroZone;
        ai.sfxHit = Sound(enemy, "enemy hit");
        ai.sfxDie = Sound(enemy, "enemy death");
        // The waypoints are separate objects, not children, so they stay put while the enemy
        // moves.
        ai.Waypoints = new[] { Thing("Waypoint", 0, -8).transform, Thing("Waypoint", 0, -11).transform };

        var exit = Thing("Exit", 0, 12);
        exit.AddComponent<BoxCollider2D>().isTrigger = true;
        Set(exit.AddComponent<SceneSwitcher>(), "m_scenetoswitchto", "Outro");
    }

    /// <summary>
    /// The first collider is the pickup trigger, and the second stays a solid collider; the tests
    /// tell them apart by isTrigger, so only one of them may be a trigger.
    /// </summary>
    static InventoryItem Note(string name, string key, float x, float y)
    {
        var note = Thing(name, x, y, "InventoryItem");
        note.AddComponent<Rigidbody2D>().drag = 3;
        note.AddComponent<CircleCollider2D>().isTrigger = true; // the pickup trigger
        var attackCollider = note.AddComponent<CircleCollider2D>();
        attackCollider.radius = 0.3f;
        note.AddComponent<SpriteRenderer>();
        note.AddComponent<Animator>();
        var item = note.AddComponent<InventoryItem>();
        // Key and musicKey are given the same value, which ties the note to the music track of
        // that name.
        item.Key = key;
        item.FollowsPlayer = true;
        var script = note.AddComponent<Note>();
        Set(script, "musicKey", key);
        script.attackCollider = attackCollider;
        script.sfxPickup = Sound(note, "pickup");
        // The note's light starts off; the tests see it on once the note is thrown.
        Child(note, "Light").AddComponent<Light2D>().enabled = false;
        return item;
    }

    static GameObject Interactable(string name, float x, float y)
    {
        var interactable = Thing(name, x, y);
        interactable.AddComponent<SpriteRenderer>().sharedMaterial = outline;
        interactable.AddComponent<BoxCollider2D>(); // its body; thrown notes that touch it are ignored from then on
        // The 2×2 trigger is the zone where the player counts as near, for the outline and for
        // Interact.
        var trigger = interactable.AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        trigger.size = new Vector2(2, 2);
        interactable.AddComponent<PlayerInteractable>().interactableCollider = trigger;
        // Holds the notes placed into the interactable.
        interactable.AddComponent<PropInventory>();
        return interactable;
    }

    static Lock LockAt(string name, float x, float y, InventoryItem requiredItem)
    {
        var gameObject = Interactable(name, x, y);
        // The tests see this sorter disabled after one run, with the lock's order fixed at 5000
        // for y 0.
        Set(gameObject.AddComponent<PositionRendererSorter>(), "runOnlyOnce", true);
        var @lock = gameObject.AddComponent<Lock>();
        Set(@lock, "requiredInventoryItem", requiredItem);
        Set(@lock, "m_noteslotindicator", Child(gameObject, "Slot", false));
        Child(gameObject, "Light", false).AddComponent<Light2D>();
        return @lock;
    }

    static void DoorOf(string name, float x, float y, Lock @lock)
    {
        var door = Thing(name, x, y);
        // Every door starts locked; Screen shows this parameter as closed or open.
        door.AddComponent<Animator>().SetBool("isLocked", true);
        Set(door.AddComponent<Door>(), "locks", new List<Lock> { @lock });
    }

    static GameObject Video(string name)
    {
        var video = Thing(name, 0, 0);
        // One second of clip; the tests find the Intro still playing after 41 frames and finished
        // after 61.
        video.AddComponent<VideoPlayer>().length = 1;
        return video;
    }

    /// <summary>
    /// The child's name is the name Screen lists while the sound plays.
    /// </summary>
    static AudioSource Sound(GameObject gameObject, string name) => Child(gameObject, name).AddComponent<AudioSource>();

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        // The child is placed at its parent's position before parenting, so it sits on top of the
        // parent.
        var child = Thing(name, parent.transform.position.x, parent.transform.position.y);
        child.transform.parent = parent.transform;
        if (!active)
            child.SetActive(false);
        return child;
    }

    /// <summary>
    /// "Untagged" is the tag for anything the scripts do not look up by tag.
    /// </summary>
    static GameObject Thing(string name, float x, float y, string tag = "Untagged")
    {
        var thing = new GameObject(name) { tag = tag };
        thing.transform.position = new Vector3(x, y);
        return thing;
    }

    // Fills a serialized private field, as the scene file would.
    static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
}
