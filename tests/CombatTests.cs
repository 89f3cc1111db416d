/*
 * Drives seeded runs of the Game scene through Play and RunTests to check combat. It covers sword
 * swings, rooms that lock on entry and open when cleared, enemy spawning against a per-stage
 * budget, each enemy's attack, and how Health takes damage and dies. Most cases begin with
 * StartInRoomWith, which tries seeds until the room from RunTests.Neighbour spawns the enemies the
 * case needs. The cases then read enemies back through Enemies, Find and Shots, and Cost prices
 * enemies by their clone names. Waits are bounded loops of frames, so a missing behaviour fails
 * instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests
{
    private static Health[] Enemies() => RunTests.Enemies();

    /// <summary>
    /// Spawn price by clone name: a frog costs 1, a shooter 2, a scorpion 3. Any other name costs
    /// 100, far above every budget the tests allow, so an unexpected enemy makes the budget and
    /// range checks fail.
    /// </summary>
    private static int Cost(Health enemy)
    {
        return enemy.name switch
        {
            "Frog(Clone)" => 1,
            "Shooter(Clone)" => 2,
            "Scorpion(Clone)" => 3,
            _ => 100
        };
    }

    /// <summary>
    /// True when the point lies strictly within 7 units sideways and 4 units vertically of the
    /// room's centre, with z ignored. For example, an enemy at (6.5, -3.9) from the centre counts,
    /// but one at (7, 0) does not.
    /// </summary>
    private static bool Inside(Vector3 point, RoomController room)
    {
        Vector3 offset = point - room.transform.position;
        return Mathf.Abs(offset.x) < 7f && Mathf.Abs(offset.y) < 4f;
    }

    /// <summary>
    /// Starts runs of the zone until stepping into the first combat room of 1-1 or Z-1 meets
    /// enemies that the case needs.
    /// </summary>
    private static RoomController StartInRoomWith(int zone, Func<Health[], bool> wanted)
    {
        // Seeds 1 to 39 are tried in turn. The zone preference is written after Play.Start because
        // Start switches to a fresh, empty settings file, and the reload then picks up the
        // checkpoint zone. Placing the player at the room's centre and running one frame lets the
        // room spawn its enemies before wanted sees them.
        for (int seed = 1; seed < 40; seed++)
        {
            Play.Start("Game", seed);
            PlayerPrefs.SetInt("CHECKPOINT_ZONE", zone);
            Play.Load("Game");
            RoomController room = RunTests.Neighbour();
            Play.Player.transform.position = room.transform.position;
            Play.Frames(1);

            if (wanted(Enemies()))
                return room;
        }

        // Reached only when none of the 39 seeds gave the wanted enemies.
        Assert.Fail("No run met the enemies wanted");
        return null;
    }

    private static Health Find(string name)
    {
        // Takes the first live enemy whose name is the prefab name with "(Clone)" appended; First
        // throws when there is none.
        return Enemies().First(enemy => enemy.name == name + "(Clone)");
    }

    private static PaperProjectile[] Shots() => Play.FindAll<PaperProjectile>();

    [Fact]
    public void ClickSwingsTheSwordAndHitsAnEnemyInReachOncePerSwingButNotWhilePaused()
    {
        // Any enemy will do, and the player is then moved onto the first one so that it is within
        // the sword's reach.
        StartInRoomWith(1, enemies => true);
        Transform sword = Play.Player.GetComponentInChildren<SwordAttack>().transform;
        Health enemy = Enemies()[0];
        Play.Player.transform.position = enemy.transform.position;

        // Two frames into the swing the sword is turned. After 0.6 s it is back at rest and the
        // enemy has lost exactly one point, so one swing landed one hit.
        Play.Click();
        Play.Frames(2);
        Assert.NotEqual(0f, sword.localEulerAngles.z);
        Play.Seconds(0.6f);
        Assert.Equal(Quaternion.identity, sword.localRotation);
        Assert.Equal(enemy.MaxHealth - 1, enemy.CurrentHealth);

        // While paused, a click must neither turn the sword nor deal damage; Resume then unpauses
        // so the game is left running.
        Play.Button("Pause");
        Play.Click();
        Play.Frames(3);
        Assert.Equal(Quaternion.identity, sword.localRotation);
        Assert.Equal(enemy.MaxHealth - 1, enemy.CurrentHealth);
        Play.Button("Resume");
    }

    [Fact]
    public void EnteringACombatRoomLocksItWithZoneEnemiesUntilTheyDie()
    {
        // Seed 7 is fixed so the neighbour room, its doors and its enemies are the same on every
        // run.
        Play.Start("Game", 7);
        RoomController room = RunTests.Neighbour();
        DoorController[] doors = room.GetComponentsInChildren<DoorController>();
        RunTests.WalkTo(room.transform.position);

        // The camera snaps to the room's centre, kept 10 units back on z, and every door shows
        // closed and blocks with its collider.
        Assert.Equal(room.transform.position + new Vector3(0f, 0f, -10f), Camera.main.transform.position);
        Assert.All(doors, door =>
        {
            Assert.Equal("closed door", door.GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(door.GetComponent<Collider2D>().enabled);
        });
        Health[] enemies = Enemies();
        Assert.NotEmpty(enemies);
        Assert.All(enemies, enemy => Assert.True(Inside(enemy.transform.position, room)));
        // The first room of zone 1 spends between 1 and 3 in Cost and holds no scorpion.
        Assert.InRange(enemies.Sum(Cost), 1, 3);
        Assert.DoesNotContain(enemies, enemy => enemy.name == "Scorpion(Clone)");

        // Clearing the only combat room so far prints the count 1/1 and opens every door, turning
        // its collider off.
        string log = Play.Output(RunTests.Clear);
        Assert.Contains("Rooms cleared: 1/1", log);
        Assert.All(doors, door =>
        {
            Assert.Equal("open door", door.GetComponent<SpriteRenderer>().sprite.name);
            Assert.False(door.GetComponent<Collider2D>().enabled);
        });

        // After the player leaves and 0.3 s pass, the open doors' sprites are hidden.
        RunTests.WalkTo(Vector3.zero);
        Play.Seconds(0.3f);
        Assert.All(doors, door => Assert.False(door.GetComponent<SpriteRenderer>().enabled));

        // Rooms whose spawner is left unassigned find it when the stage configures their combat.
        RoomTemplate[] prefabs = (RoomTemplate[])typeof(DungeonGenerator)
            .GetField("roomPrefabs", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Play.Find<DungeonGenerator>());
        // The spawner field is emptied on the room prefabs themselves. The finally block therefore
        // puts each one back from the prefab's own child, inactive ones included, so later loads
        // do not keep the emptied field.
        try
        {
            foreach (RoomTemplate prefab in prefabs)
                Scenes.Set(prefab.GetComponent<RoomController>(), "enemySpawner", null);
            // Reloading with seed 7 rebuilds the dungeon from the altered prefabs; enemies must
            // still appear and clearing must still report.
            Play.Load("Game", 7);
            Play.Player.transform.position = RunTests.Neighbour().transform.position;
            Play.Frames(1);
            Assert.NotEmpty(Enemies());
            Assert.Contains("Rooms cleared: 1/", Play.Output(RunTests.Clear));
        }
        finally
        {
            foreach (RoomTemplate prefab in prefabs)
                Scenes.Set(prefab.GetComponent<RoomController>(), "enemySpawner", prefab.GetComponentInChildren<EnemySpawner>(true));
        }
    }

    [Fact]
    public void ClearedRoomEnteredAgainStaysOpenAndEmpty()
    {
        Play.Start("Game", 7);
        RoomController room = RunTests.Neighbour();
        RunTests.WalkTo(room.transform.position);
        // The room is cleared and left for half a second before being entered again, so re-entry
        // is tested on a room already counted as cleared.
        RunTests.Clear();
        Play.Player.transform.position = Vector3.zero;
        Play.Seconds(0.5f);

        // Console output is captured during re-entry to show that no new clear is announced.
        string log = Play.Output(() =>
        {
            Play.Player.transform.position = room.transform.position;
            Play.Seconds(0.5f);
        });

        Assert.Empty(Enemies());
        Assert.DoesNotContain("Rooms cleared", log);
        // The doors hidden on leaving are shown again on re-entry, still open.
        Assert.All(room.GetComponentsInChildren<DoorController>(), door =>
        {
            Assert.True(door.GetComponent<SpriteRenderer>().enabled);
            Assert.Equal("open door", door.GetComponent<SpriteRenderer>().sprite.name);
        });
    }

    [Fact]
    public void SpawnersSpendTheStageBudgetWithoutExceedingIt()
    {
        // Budgets are indexed as budgets[zone - 1][stage - 1], so zone 2, stage 3 gives 7.
        int[][] budgets = { new[] { 3, 4, 5, 6 }, new[] { 5, 6, 7, 8 } };

        for (int zone = 1; zone <= 2; zone++)
        {
            for (int stage = 1; stage <= 4; stage++)
            {
                for (int seed = 1; seed <= 3; seed++)
                {
                    Play.Start("Game", seed);
                    PlayerPrefs.SetInt("CHECKPOINT_ZONE", zone);
                    Play.Load("Game");
                    // NextStage is called stage - 1 times, so stage 1 is tested on the freshly
                    // loaded dungeon.
                    for (int i = 1; i < stage; i++)
                        RunTests.NextStage();

                    // Every room except the one at the origin is entered in turn.
                    foreach (RoomController room in Play.FindAll<RoomController>().Where(room => room.transform.position != Vector3.zero))
                    {
                        Health[] before = Enemies();
                        Play.Player.transform.position = room.transform.position;
                        Play.Frames(1);
                        // Enemies from rooms entered earlier are still alive, so only those that
                        // appeared this frame count toward this room.
                        Health[] spawned = Enemies().Except(before).ToArray();

                        int budget = budgets[zone - 1][stage - 1];
                        int cost = spawned.Sum(Cost);
                        // The spend must hit the budget exactly, or fall short only when four
                        // enemies spawned. For example, four frogs against a budget of 8 cost 4
                        // and pass, while three frogs against a budget of 4 fail.
                        Assert.True(cost == budget || (cost < budget && spawned.Length == 4), $"{zone}-{stage}: {cost} of {budget}");
                        Assert.All(spawned, enemy => Assert.True(Inside(enemy.transform.position, room)));
                        if (zone == 1)
                            Assert.DoesNotContain(spawned, enemy => enemy.name == "Scorpion(Clone)");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits up to 200 frames for an enemy whose collider is off and returns it, or null if none
    /// turns up. The frog tests treat that state as the frog being off the ground.
    /// </summary>
    private static Health FirstJumper()
    {
        Health jumper = null;
        for (int i = 0; i < 200 && jumper == null; i++)
        {
            Play.Frames(1);
            jumper = Enemies().FirstOrDefault(enemy => !enemy.GetComponent<Collider2D>().enabled);
        }

        return jumper;
    }

    [Fact]
    public void FrogLandsOnThePlayersSpotAndHurtsThePlayerStandingThere()
    {
        StartInRoomWith(1, enemies => enemies.All(enemy => enemy.name == "Frog(Clone)"));
        Health player = Play.Player.GetComponent<Health>();
        Collider2D frog = FirstJumper().GetComponent<Collider2D>();

        // The collider coming back on marks the landing. The frog then sits on the player, who has
        // gone from 3 to 2 health.
        for (int i = 0; i < 200 && !frog.enabled; i++)
            Play.Frames(1);

        Assert.True(Play.Player.transform.position == frog.transform.position);
        Assert.Equal(2, player.CurrentHealth);
    }

    [Fact]
    public void FrogMissesAPlayerWhoStepsAwayOnceTheShadowShows()
    {
        StartInRoomWith(1, enemies => enemies.All(enemy => enemy.name == "Frog(Clone)"));
        Health player = Play.Player.GetComponent<Health>();
        Health frog = FirstJumper();
        GameObject visual = frog.transform.GetChild(0).gameObject;

        // The frog's first child is waited on until it is hidden and then shown again. Only after
        // that does the player step right for 0.4 s, and the frog still lands on the spot recorded
        // just before, leaving the player at 3.
        for (int i = 0; i < 200 && visual.activeSelf; i++)
            Play.Frames(1);
        for (int i = 0; i < 200 && !visual.activeSelf; i++)
            Play.Frames(1);
        Vector3 spot = Play.Player.transform.position;
        Play.Hold("d", 0.4f);
        Play.Seconds(0.6f);

        Assert.True(frog.GetComponent<Collider2D>().enabled);
        Assert.True(spot == frog.transform.position);
        Assert.Equal(3, player.CurrentHealth);
    }

    /// <summary>
    /// Follows the one shot in flight until it is gone; gives the frames it flew and the player's
    /// health lost in the frame it went.
    /// </summary>
    private static int Flight(Health player, out int lost)
    {
        // Single throws unless exactly one shot exists. The loop ends once the destroyed shot
        // compares equal to null, or after 300 frames. Lost is measured anew each frame, so it
        // holds only the final frame's loss.
        PaperProjectile shot = Shots().Single();
        int frames = 0;
        lost = 0;
        while (shot != null && frames < 300)
        {
            int health = player.CurrentHealth;
            Play.Frames(1);
            lost = health - player.CurrentHealth;
            frames++;
        }

        return frames;
    }

    [Fact]
    public void ShooterChargesAndFiresOnlyInRangeAndItsShotHurtsThePlayerOrBreaksOnAWall()
    {
        RoomController room = StartInRoomWith(1, enemies => enemies.Any(enemy => enemy.name == "Shooter(Clone)"));
        Health player = Play.Player.GetComponent<Health>();
        Transform shooter = Find("Shooter").transform;
        GameObject charge = shooter.GetChild(0).GetChild(2).gameObject;
        // From the origin, the shooter neither charges nor fires for 1.5 s.
        Play.Player.transform.position = Vector3.zero;
        Play.Seconds(1.5f);
        Assert.Empty(Shots());
        Assert.False(charge.activeSelf);

        // The player is placed in line with the shooter, 6 units above or below the room's centre
        // on the shooter's side, which is past the 4 units Inside allows. The shot must then end
        // within 25 frames without hurting.
        float side = Mathf.Sign(shooter.position.y - room.transform.position.y);
        Play.Player.transform.position = new Vector3(shooter.position.x, room.transform.position.y + side * 6f, 0f);
        bool charged = false;
        // Charged records whether the charge child was seen active in any frame before the first
        // shot appears.
        for (int i = 0; i < 100 && Shots().Length == 0; i++)
        {
            Play.Frames(1);
            charged |= charge.activeSelf;
        }

        Assert.True(charged);
        Assert.InRange(Flight(player, out int lost), 1, 25);
        Assert.Equal(0, lost);

        // From 2 units to the shooter's right, the next shot hits for exactly one point.
        Play.Player.transform.position = shooter.position + new Vector3(2f, 0f, 0f);
        for (int i = 0; i < 200 && Shots().Length == 0; i++)
            Play.Frames(1);
        Flight(player, out lost);
        Assert.Equal(1, lost);

        // Turning the shooter off mid-charge and back on must not leave it unable to fire again.
        for (int i = 0; i < 200 && !charge.activeSelf; i++)
            Play.Frames(1);
        shooter.gameObject.SetActive(false);
        Play.Frames(1);
        shooter.gameObject.SetActive(true);
        for (int i = 0; i < 200 && Shots().Length == 0; i++)
            Play.Frames(1);
        Assert.NotEmpty(Shots());
    }

    [Fact]
    public void ScorpionFiresThreeShotsInAFanAtThePlayer()
    {
        StartInRoomWith(2, enemies => enemies.Any(enemy => enemy.name == "Scorpion(Clone)"));
        Play.Player.transform.position = Vector3.zero;
        Transform scorpion = Find("Scorpion").transform;
        HashSet<PaperProjectile> seen = new HashSet<PaperProjectile>();
        PaperProjectile[] fan = new PaperProjectile[0];

        // Seen.Add is true only for a shot not met before, so fresh holds the shots that appeared
        // this frame. The fan is the first such batch with a shot within 1 unit of the scorpion,
        // which leaves out other enemies' shots.
        for (int i = 0; i < 300 && fan.Length == 0; i++)
        {
            Play.Frames(1);
            PaperProjectile[] fresh = Shots().Where(shot => seen.Add(shot)).ToArray();
            if (fresh.Any(shot => (shot.transform.position - scorpion.position).magnitude < 1f))
                fan = fresh;
        }

        Assert.Equal(3, fan.Length);
        // Each shot's turn from the aim line to its velocity is atan2 of their cross and dot
        // products, in degrees, positive counterclockwise. Sorted, the fan must read -20, 0 and 20
        // to one decimal place.
        Vector2 aim = Play.Player.transform.position - fan[0].transform.position;
        float[] turns = fan
            .Select(shot => shot.GetComponent<Rigidbody2D>().linearVelocity)
            .Select(way => Mathf.Atan2(aim.x * way.y - aim.y * way.x, Vector2.Dot(aim, way)) * Mathf.Rad2Deg)
            .OrderBy(turn => turn)
            .ToArray();
        Assert.Equal(-20f, turns[0], 1);
        Assert.Equal(0f, turns[1], 1);
        Assert.Equal(20f, turns[2], 1);
    }

    [Fact]
    public void HitFlashesRedPlaysParticlesAndDeathComesOnce()
    {
        StartInRoomWith(1, enemies => true);
        Health frog = Find("Frog");
        SpriteRenderer look = frog.GetComponentInChildren<SpriteRenderer>();
        int deaths = 0;
        bool presentAtDeath = false;
        // The handler counts deaths and notes whether a health object was passed to it.
        frog.Died += health =>
        {
            deaths++;
            presentAtDeath = health != null;
        };
        Play.Player.transform.position = frog.transform.position;

        // The first hit tints the frog red and starts a damage particle system at once, without
        // the hurt sound, and 0.6 s later the tint is white again.
        Play.Click();
        Assert.Equal(Color.red, look.color);
        Assert.True(RunTests.Named("DamageParticles(Clone)").GetComponent<ParticleSystem>().isPlaying);
        Assert.DoesNotContain("SFX_hurt", RunTests.Sounds());
        Play.Seconds(0.6f);
        Assert.Equal(Color.white, look.color);

        // The second click kills the frog: Died has run once, and afterwards the frog compares
        // equal to null as a destroyed object.
        Play.Click();
        Assert.Equal(1, deaths);
        Assert.True(presentAtDeath);
        Assert.True(frog == null);

        Health player = Play.Player.GetComponent<Health>();
        // Waits up to 500 frames for the player to drop below 3 health, which must tint the player
        // red and play SFX_hurt.
        for (int i = 0; i < 500 && player.CurrentHealth == 3; i++)
            Play.Frames(1);
        Assert.Equal(Color.red, Play.Player.GetComponentInChildren<SpriteRenderer>().color);
        Assert.Contains("SFX_hurt", RunTests.Sounds());
    }

    [Fact]
    public void DamageBeyondHealthStopsAtZeroAndDiesOnceAtTheEndOfTheFrame()
    {
        StartInRoomWith(1, enemies => true);
        Health enemy = Enemies()[0];
        int deaths = 0;
        enemy.Died += health => deaths++;

        // Damage of 5 and then 1 leaves health at 0, not below. Died fires once even though the
        // second hit lands on a dead enemy, and the object is destroyed only once the next frame
        // runs.
        enemy.TakeDamage(5);
        enemy.TakeDamage(1);
        Assert.Equal(0, enemy.CurrentHealth);
        Assert.Equal(1, deaths);
        Assert.True(enemy != null);

        Play.Frames(1);
        Assert.True(enemy == null);
    }
}
