/*
 * Plays whole runs of the Game scene: checkpoints, the generated room layout, movement and camera,
 * portal transitions, the lose and pause menus, the HUD and audio. The internal helpers (Stages,
 * Enemies, Neighbour, Named, NextStage, WalkTo, Clear, WaitForDeath) give the tests short steps.
 * Begin sets CHECKPOINT_ZONE between two loads, so the second load starts in that zone. Most tests
 * pass a seed to Play.Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RunTests
{
    /// <summary>
    /// The StageManager is looked up again on each access, so after a restart this returns the new
    /// instance.
    /// </summary>
    internal static StageManager Stages => Play.Find<StageManager>();

    internal static Health[] Enemies()
    {
        return Play.FindAll<Health>().Where(health => !health.CompareTag("Player")).ToArray();
    }

    internal static RoomController Neighbour()
    {
        // Returns the first room away from the origin in FindAll order, which the tests treat as a
        // room next to the start.
        return Play.FindAll<RoomController>().First(room => room.transform.position != Vector3.zero);
    }

    internal static GameObject Named(string name)
    {
        Transform found = Play.FindAll<Transform>().FirstOrDefault(item => item.name == name);
        return found == null ? null : found.gameObject;
    }

    internal static string Sounds()
    {
        // Joins the names of the SFXManager's child AudioSources with commas, so a test can check
        // whether a sound such as SFX_step has been created.
        return string.Join(",", Play.Find<SFXManager>().GetComponentsInChildren<AudioSource>().Select(source => source.name));
    }

    internal static void NextStage()
    {
        Stages.GoToNextStage();
        // One second of waiting lets the stage change finish before the next step.
        Play.Seconds(1f);
    }

    /// <summary>
    /// Walks in a straight line along the longer axis until about two units short of the target.
    /// </summary>
    internal static void WalkTo(Vector3 target)
    {
        Vector3 offset = target - Play.Player.transform.position;
        string key = Mathf.Abs(offset.x) > Mathf.Abs(offset.y)
            ? (offset.x > 0f ? "d" : "a")
            : (offset.y > 0f ? "w" : "s");
        // The hold time is (distance - 2) / 5 + 0.3. For example, 20 units gives 18 / 5 + 0.3 =
        // 3.9 s. A distance of 0.5 or less gives a time of zero or below.
        Play.Hold(key, (offset.magnitude - 2f) / 5f + 0.3f);
    }

    /// <summary>
    /// Stands on each enemy in turn, shooters first, and keeps clicking until none is left.
    /// </summary>
    internal static void Clear()
    {
        for (int i = 0; i < 300 && Enemies().Length > 0; i++)
        {
            // Only enemies with an enabled collider are targeted. OrderBy on a bool sorts false
            // first, so names not starting with Frog come before those that do. With no target
            // left, the click still happens where the player stands.
            Health target = Enemies()
                .Where(enemy => enemy.GetComponent<Collider2D>().enabled)
                .OrderBy(enemy => enemy.name.StartsWith("Frog"))
                .FirstOrDefault();

            if (target != null)
                Play.Player.transform.position = target.transform.position;

            Play.Click();
        }
    }

    internal static void WaitForDeath()
    {
        // Stops once Play.Player is null or after 3000 frames.
        for (int i = 0; i < 3000 && Play.Player != null; i++)
            Play.Frames(1);
    }

    private static void Begin(int seed, int savedZone)
    {
        Play.Start("Game", seed);
        // The checkpoint is written after the first start so the reload reads it.
        PlayerPrefs.SetInt("CHECKPOINT_ZONE", savedZone);
        Play.Load("Game");
    }

    /// <summary>
    /// Checks y before x and needs more than 1 unit of offset. For example, (0, 11) gives Top,
    /// (-20, 0) gives Left, and a small offset gives None.
    /// </summary>
    private static DoorMask Side(Vector3 offset)
    {
        if (offset.y > 1f) return DoorMask.Top;
        if (offset.x > 1f) return DoorMask.Right;
        if (offset.y < -1f) return DoorMask.Bottom;
        if (offset.x < -1f) return DoorMask.Left;
        return DoorMask.None;
    }

    [Fact]
    public void RunStartsAtTheSavedZoneAndReachingTheNextZoneSavesIt()
    {
        Begin(3, 2);
        Assert.Equal(2, Stages.CurrentZone);
        Assert.Equal(1, Stages.CurrentStage);

        for (int i = 0; i < 5; i++)
            NextStage();

        Assert.Equal(3, Stages.CurrentZone);
        Assert.Equal(1, Stages.CurrentStage);
        Assert.Equal(3, PlayerPrefs.GetInt("CHECKPOINT_ZONE"));
    }

    [Fact]
    public void ALowerZoneNeverOverwritesAHigherCheckpoint()
    {
        Play.Start("Game", 3);
        PlayerPrefs.SetInt("CHECKPOINT_ZONE", 3);

        for (int i = 0; i < 5; i++)
            NextStage();

        Assert.Equal(2, Stages.CurrentZone);
        Assert.Equal(3, PlayerPrefs.GetInt("CHECKPOINT_ZONE"));
    }

    /// <summary>
    /// The rooms of the current stage: a tree on the grid, every link with doors on both sides,
    /// each room of exactly its doors, and a safe first room that holds the player.
    /// </summary>
    private static void CheckDungeon(int stage)
    {
        RoomController[] rooms = Play.FindAll<RoomController>();
        // Stage n has n + 1 rooms. Cells lie on a 20 by 11 grid.
        Assert.Equal(stage + 1, rooms.Length);
        Dictionary<Vector3, DoorMask> grid = new Dictionary<Vector3, DoorMask>();

        foreach (RoomController room in rooms)
        {
            Vector3 cell = room.transform.position;
            Assert.Equal(0f, cell.x % 20f);
            Assert.Equal(0f, cell.y % 11f);
            DoorMask links = DoorMask.None;

            foreach (RoomController other in rooms)
            {
                Vector3 offset = other.transform.position - cell;
                // Only rooms exactly 20 or 11 away in a straight line count as linked, so diagonal
                // rooms are ignored.
                if (offset.magnitude == 20f || offset.magnitude == 11f)
                    links |= Side(offset);
            }

            DoorController[] doors = room.GetComponentsInChildren<DoorController>();
            DoorMask sides = DoorMask.None;
            foreach (DoorController door in doors)
                sides |= Side(door.transform.position - cell);

            Assert.Equal(links, room.GetComponent<RoomTemplate>().Doors);
            Assert.Equal(links, sides);
            // The number of doors must equal the number of set bits in the mask.
            Assert.Equal(Convert.ToString((int)links, 2).Count(bit => bit == '1'), doors.Length);
            grid[cell] = links;
        }

        // A breadth-first walk from the origin follows door bits. Each link is counted from both
        // of its ends, so a tree of n rooms gives 2(n - 1). For example, 3 rooms give 4. Reaching
        // every room with n - 1 links proves the rooms form a connected tree.
        HashSet<Vector3> reached = new HashSet<Vector3> { Vector3.zero };
        Queue<Vector3> open = new Queue<Vector3>(reached);
        int linkCount = 0;
        while (open.Count > 0)
        {
            Vector3 cell = open.Dequeue();
            foreach (Vector3 step in new[] { new Vector3(0f, 11f), new Vector3(20f, 0f), new Vector3(0f, -11f), new Vector3(-20f, 0f) })
            {
                if ((grid[cell] & Side(step)) == 0)
                    continue;
                linkCount++;
                if (reached.Add(cell + step))
                    open.Enqueue(cell + step);
            }
        }

        Assert.Equal(rooms.Length, reached.Count);
        Assert.Equal(2 * (rooms.Length - 1), linkCount);

        RoomController first = rooms.Single(room => room.transform.position == Vector3.zero);
        Assert.All(first.GetComponentsInChildren<DoorController>(), door =>
        {
            Assert.Equal("open door", door.GetComponent<SpriteRenderer>().sprite.name);
            Assert.False(door.GetComponent<Collider2D>().enabled);
        });
        Assert.Equal(first.PlayerSpawnPosition, Play.Player.transform.position);
        Assert.Empty(Enemies());
        // The Tutorial object must exist on stage 1 and on no other stage.
        Assert.Equal(stage == 1, Named("Tutorial") != null);
    }

    [Fact]
    public void EachStageBuildsATreeOfRoomsWithASafeFirstRoomAndTheTutorialOnlyOnTheFirst()
    {
        for (int seed = 1; seed <= 3; seed++)
        {
            Play.Start("Game", seed);

            // Three seeds times stages 1 to 4 check twelve layouts.
            for (int stage = 1; stage <= 4; stage++)
            {
                CheckDungeon(stage);
                NextStage();
            }
        }

        Play.Start("Game", 4);
        Play.Seconds(0.5f);
        // The tutorial goes away once the player leaves the first room, and it does not come back
        // on return.
        Assert.NotNull(Named("Tutorial"));
        WalkTo(Neighbour().transform.position);
        Assert.Null(Named("Tutorial"));
        WalkTo(Vector3.zero);
        Assert.Null(Named("Tutorial"));
    }

    [Fact]
    public void PlayerWalksAtItsFormsSpeedFacesItsWayAndWaitsForTheCamera()
    {
        Play.Start("Game", 5);
        Play.Seconds(0.5f);
        Transform player = Play.Player.transform;
        Transform facing = player.GetChild(0);

        Vector3 start = player.position;
        Play.Hold("d", 0.5f);
        Play.Frames(1);
        // Paper's speed of 5 over 0.5 s gives 2.5 units. The diagonal "as" also covers 2.5, so
        // diagonal input is not faster. The first child's x scale flips sign with the direction of
        // travel.
        Assert.Equal(2.5f, (player.position - start).magnitude, 2);
        Assert.True(facing.localScale.x > 0f);

        start = player.position;
        Play.Hold("as", 0.5f);
        Play.Frames(1);
        Assert.Equal(2.5f, (player.position - start).magnitude, 2);
        Assert.True(facing.localScale.x < 0f);

        Vector3 offset = Neighbour().transform.position;
        string key = offset.x > 0f ? "d" : offset.x < 0f ? "a" : offset.y > 0f ? "w" : "s";
        Vector3 view = Camera.main.transform.position;
        // The player walks toward the neighbour in 0.02 s steps until the camera starts to move.
        for (int i = 0; i < 300 && Camera.main.transform.position == view; i++)
            Play.Hold(key, 0.02f);

        start = player.position;
        Play.Hold(key, 0.15f);
        // For 0.15 s after the camera starts, the player stays frozen; after a further 0.3 s it
        // moves again.
        Assert.Equal(start, player.position);
        Play.Hold(key, 0.3f);
        Assert.NotEqual(start, player.position);
    }

    [Fact]
    public void ClearingTheLastRoomBringsAPortalThatFadesIntoTheNextStage()
    {
        Play.Start("Game", 8);
        WalkTo(Neighbour().transform.position);
        Assert.Null(Named("Portal(Clone)"));
        Clear();

        GameObject portal = Named("Portal(Clone)");
        Assert.NotNull(portal);
        Play.Player.transform.position = portal.transform.position;
        Play.Frames(1);
        CanvasGroup fader = Play.Find<CanvasGroup>();
        Play.Press('e');
        // The highest fader alpha over 60 frames must reach 1, and the alpha must be back at 0 at
        // the end, so the screen fades out and in.
        float darkest = 0f;
        for (int i = 0; i < 60; i++)
        {
            darkest = Mathf.Max(darkest, fader.alpha);
            Play.Frames(1);
        }

        Assert.Equal(1f, darkest);
        Assert.Equal(0f, fader.alpha);
        Assert.Equal(2, Stages.CurrentStage);

        NextStage();
        NextStage();
        NextStage();
        // Stage 5 is the boss stage. The step after it starts zone 2 at stage 1 and removes the
        // boss room.
        Assert.Equal(5, Stages.CurrentStage);
        Assert.NotNull(Named("BossRoom1(Clone)"));

        NextStage();
        Assert.Equal(2, Stages.CurrentZone);
        Assert.Equal(1, Stages.CurrentStage);
        Assert.Null(Named("BossRoom1(Clone)"));
    }

    [Fact]
    public void PortalTakesOneStagePerUseAndHoldsThePlayerDuringTheFade()
    {
        Play.Start("Game", 9);
        WalkTo(Neighbour().transform.position);
        Clear();
        Play.Player.transform.position = Named("Portal(Clone)").transform.position;
        Play.Frames(1);

        Vector3 spot = Play.Player.transform.position;
        // Two presses and held movement during the fade still advance only one stage and leave the
        // player in place. Afterwards the player stands at the origin and can move again.
        Play.Press('e');
        Play.Press('e');
        Play.Hold("d", 0.25f);
        Assert.Equal(spot, Play.Player.transform.position);
        Play.Seconds(1f);
        Assert.Equal(2, Stages.CurrentStage);
        Assert.Equal(Vector3.zero, Play.Player.transform.position);
        Play.Hold("d", 0.5f);
        Assert.NotEqual(Vector3.zero, Play.Player.transform.position);
    }

    [Fact]
    public void PlayersDeathShowsTheLosePanelWhoseButtonsRestartLeaveOrQuit()
    {
        Play.Start("Game", 15);
        NextStage();
        NextStage();
        // Standing in an enemy room without fighting kills the player. "Reached 1-3" gives the
        // zone and stage.
        Play.Player.transform.position = Neighbour().transform.position;
        WaitForDeath();

        Assert.Equal("Reached 1-3", Named("Reached").GetComponent<TMP_Text>().text);
        Assert.Equal(0f, Time.timeScale);

        StageManager before = Stages;
        Play.Button("Restart");
        Play.Frames(1);
        Assert.Equal(1f, Time.timeScale);
        // Restart builds a new StageManager, runs time again and restores 3 health.
        Assert.NotSame(before, Stages);
        Assert.Null(Named("Reached"));
        Assert.Equal(3, Play.Player.GetComponent<Health>().CurrentHealth);

        Play.Player.transform.position = Neighbour().transform.position;
        WaitForDeath();
        bool quit = false;
        Action onQuit = () => quit = true;
        // The handler is removed right after the click, so it doesn't outlive this test.
        Application.quitting += onQuit;
        Play.Button("Quit");
        Application.quitting -= onQuit;
        Assert.True(quit);

        Play.Button("MainMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseFreezesTheGameUnlessAlreadyPausedAndResumeOrMainMenuLeaveIt()
    {
        Play.Start("Game");
        Play.Button("Pause");
        Assert.True(Play.HasButton("Resume"));
        Assert.Equal(0f, Time.timeScale);

        Play.Button("Resume");
        Assert.False(Play.HasButton("Resume"));
        Assert.Equal(1f, Time.timeScale);

        // When time is already stopped by something else, Pause opens no menu.
        Time.timeScale = 0f;
        Play.Button("Pause");
        Assert.False(Play.HasButton("Resume"));
        Time.timeScale = 1f;

        Play.Button("Pause");
        Play.Button("MainMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Leaving for the main menu from pause sets time back to 1.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HudShowsHealthUntilDeathAndStageProgressOfFifteen()
    {
        Begin(17, 3);
        NextStage();
        Slider progress = Named("Progress").GetComponent<Slider>();
        // Zone 3, stage 2 shows progress 12 of 15: (3 - 1) * 5 + 2 = 12.
        Assert.Equal(12f, progress.value);
        Assert.Equal(15f, progress.maxValue);

        Slider bar = Named("Health").GetComponent<Slider>();
        TMP_Text text = Named("HealthText").GetComponent<TMP_Text>();
        Health health = Play.Player.GetComponent<Health>();
        Assert.Equal("3 / 3", text.text);
        Assert.Equal(3f, bar.maxValue);

        Play.Player.transform.position = Neighbour().transform.position;
        // The test waits up to 1000 frames for the first hit, plus one frame so the HUD can
        // update.
        for (int i = 0; i < 1000 && health.CurrentHealth == 3; i++)
            Play.Frames(1);
        Play.Frames(1);
        Assert.True(health.CurrentHealth < 3);
        Assert.Equal(health.CurrentHealth + " / 3", text.text);
        Assert.Equal(health.CurrentHealth, bar.value);

        WaitForDeath();
        Assert.Equal("0 / 3", text.text);
        Assert.Equal(0f, bar.value);
    }

    [Fact]
    public void HealthTextFollowsAFormChange()
    {
        Play.Start("Game", 18);
        WalkTo(Neighbour().transform.position);
        Clear();

        InstructionPickup pickup = Play.Find<InstructionPickup>();
        Play.Player.transform.position = pickup.transform.position;
        Play.Frames(1);
        Play.Press('e');
        Play.Button("Accept");
        Play.Frames(1);

        int health = Play.Player.GetComponent<PlayerFormController>().CurrentForm.maxHealth;
        // The accepted form raises maximum health above 3, and the text shows the new value as
        // both current and maximum.
        Assert.True(health > 3);
        Assert.Equal(health + " / " + health, Named("HealthText").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void StagePlaysZoneMusicFootstepsAndAPortalHumAtTheSfxVolume()
    {
        Play.Start("MainMenu");
        Play.Button("Settings");
        // The SFX slider is set to 0.5 in the main menu's settings before play starts.
        Named("SFX").GetComponent<Slider>().value = 0.5f;
        Play.Button("Play");
        Play.Frames(2);

        AudioSource music = Play.Find<MusicManager>().GetComponent<AudioSource>();
        Assert.Equal("zone 1 theme", music.clip.name);
        Assert.True(music.isPlaying);

        Play.Find<MusicManager>().PlayBoss();
        Play.Frames(5);
        Play.Find<MusicManager>().PlayZone(1);
        // After boss music, asking for zone 1 brings back the zone 1 theme within 1.5 s.
        Play.Seconds(1.5f);
        Assert.Equal("zone 1 theme", music.clip.name);

        Play.Seconds(0.5f);
        Assert.DoesNotContain("SFX_step", Sounds());
        Play.Hold("d", 0.3f);
        // No step source exists while standing; one appears after moving for 0.3 s.
        Assert.Contains("SFX_step", Sounds());

        WalkTo(Neighbour().transform.position);
        Clear();
        Play.Frames(1);
        // With SFX at 0.5 the portal hum plays at 0.06, checked to 4 decimal places.
        Assert.Equal(0.06f, Named("Portal(Clone)").GetComponent<AudioSource>().volume, 4);
    }

    [Fact]
    public void CameraGlidesToEachRoomAndTheBossZoomIsUndoneOnTheNextStage()
    {
        Play.Start("Game", 19);
        Play.Seconds(0.5f);
        Transform view = Camera.main.transform;
        Vector3 start = view.position;
        Vector3 target = Neighbour().transform.position + new Vector3(0f, 0f, -10f);
        List<Vector3> path = new List<Vector3>();
        Play.Player.transform.position = Neighbour().transform.position;
        for (int i = 0; i < 30; i++)
        {
            Play.Frames(1);
            path.Add(view.position);
        }

        // At least one recorded frame must lie between the start and the room, so the camera
        // glides rather than jumping. It ends on the room's position at z of -10.
        Assert.Contains(path, point => point != start && point != target);
        Assert.Equal(target, view.position);

        Play.Start("Game", 19);
        NextStage();
        NextStage();
        NextStage();
        NextStage();
        Transform filter = Named("PaperFilter").transform;
        Play.Hold("w", 0.6f);
        Play.Seconds(1f);
        Assert.Equal(7.5f, Camera.main.orthographicSize);
        // In the boss room the orthographic size is 7.5 and the filter's x scale is 7.5 / 4 =
        // 1.875. The next stage puts back 4 and 1.
        Assert.Equal(7.5f / 4f, filter.localScale.x, 3);

        NextStage();
        Assert.Equal(4f, Camera.main.orthographicSize);
        Assert.Equal(1f, filter.localScale.x);
    }
}
