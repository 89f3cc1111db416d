/*
 * Plays the Game scene through the Play helper to check room rewards. Clearing a combat room puts
 * an instruction, weapon or heal pickup under that room's RewardPoint, and pressing e on a pickup
 * opens a comparison panel that stops time until Accept or Decline is pressed. Most tests follow
 * the same path: Play.Start, CombatRooms to pick rooms away from the origin, Clear to enter and
 * kill enemies, then WalkTo and Play.Press. Other tests call RewardSpawner.Configure and
 * SpawnReward directly to sample offers, and ForgetOffered empties the static offeredRewards set
 * first. Part, Text and Arrow find UI pieces by object name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RewardTests
{
    /// <summary>
    /// Arrow expects an improving stat's arrow tinted Better and turned to 90 degrees, and a worse
    /// one tinted Worse and turned to 270.
    /// </summary>
    private static readonly Color Better = new Color32(29, 255, 0, 255);
    private static readonly Color Worse = new Color32(255, 0, 19, 255);

    [Fact]
    public void StageOneRewardRoomSpawnsOneOrigamiInstructionOfZoneOne()
    {
        Play.Start("Game");
        RoomController room = CombatRooms()[0];

        Clear(room);

        // Assert.Single fails on zero or on several pickups, so exactly one instruction must
        // spawn, and its parent must be this room's RewardPoint.
        InstructionPickup pickup = Assert.Single(Play.FindAll<InstructionPickup>());
        Assert.Same(Part("RewardPoint", room.gameObject), pickup.transform.parent);
        Assert.Contains(pickup.Form.formName, new[] { "Crane", "Boat" });
        Assert.Empty(Play.FindAll<WeaponInstructionPickup>());
        Assert.Empty(Play.FindAll<HealPickup>());
    }

    [Fact]
    public void FormInstructionComparesPausesAndAcceptFoldsThePlayer()
    {
        Play.Start("Game");
        RoomController room = CombatRooms()[0];
        Clear(room);
        InstructionPickup pickup = Play.Find<InstructionPickup>();
        OrigamiForm form = pickup.Form;
        Health health = Play.Player.GetComponent<Health>();
        // The player starts on 3 health and drops to 2 here, yet CurrentHealth below still reads
        // "HP: 3", so the panel shows maximum health, not current health.
        health.TakeDamage(1);

        WalkTo(pickup.transform.position);
        Play.Press('e');

        // Opening the panel sets timeScale to 0 until a button closes it.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Paper", Text("CurrentName"));
        Assert.Equal(form.formName, Text("NewName"));
        Assert.Equal("HP: 3", Text("CurrentHealth"));
        Assert.Equal("HP: " + form.maxHealth, Text("NewHealth"));
        Assert.Equal("Speed: 5.0", Text("CurrentSpeed"));
        // Paper moves at 5.0, so a Crane at 5.5 gets the up arrow and a Boat at 4.5 the down arrow
        // on the next lines.
        Assert.Equal(form.formName == "Crane" ? "Speed: 5.5" : "Speed: 4.5", Text("NewSpeed"));
        Arrow("NewHealth", true);
        Arrow("CurrentHealth", false);
        Arrow("NewSpeed", form.moveSpeed > 5f);
        Arrow("CurrentSpeed", form.moveSpeed < 5f);

        // Decline keeps the pickup in the world, so pressing e again reopens the panel.
        Play.Button("Decline");
        Assert.Null(Part("InstructionPanel"));
        Assert.Equal(1f, Time.timeScale);
        Play.Press('e');
        Assert.NotNull(Part("InstructionPanel"));

        Play.Button("Accept");
        Assert.Null(Part("InstructionPanel"));
        Assert.Equal(1f, Time.timeScale);
        // Unity's overloaded == reports a destroyed object as null, which shows that Accept
        // consumes the pickup.
        Assert.True(pickup == null);
        Assert.True(Part("SFX_rebuild").GetComponent<AudioSource>().isPlaying);
        Assert.Same(form.sprite, Part("Body", Play.Player).GetComponent<SpriteRenderer>().sprite);
        Assert.Equal((Vector3)form.weaponOffset, Part("WeaponPivot", Play.Player).localPosition);
        // Both values equal the form's maximum, so Accept also heals away the earlier 1 damage.
        Assert.Equal(form.maxHealth, health.MaxHealth);
        Assert.Equal(form.maxHealth, health.CurrentHealth);

        float start = Play.Player.transform.position.x;
        Play.Hold("d", 1f);
        Play.Frames(1);
        // One second of d at moveSpeed units per second should move the player moveSpeed units,
        // checked to 2 decimal places, after one more frame.
        Assert.Equal(form.moveSpeed, Play.Player.transform.position.x - start, 2);
    }

    [Fact]
    public void FinalHumanFormHasOnlyAcceptAndWinsTheGame()
    {
        Play.Start("Game");
        // The checkpoint is saved and the scene is loaded again, so the run starts in zone 3. Four
        // stage steps then reach stage 5, where the boss room is above the start.
        PlayerPrefs.SetInt("CHECKPOINT_ZONE", 3);
        Play.Load("Game");
        StageManager stages = Play.Find<StageManager>();

        for (int i = 0; i < 4; i++)
        {
            stages.GoToNextStage();
            Play.Seconds(1f);
        }

        Play.Hold("w", 0.4f);
        Play.Seconds(1f);
        KillEnemies();
        Play.Frames(2);

        InstructionPickup human = Assert.Single(Play.FindAll<InstructionPickup>());
        Assert.True(human.Form.IsFinalForm);
        WalkTo(human.transform.position);
        Play.Press('e');

        Assert.Equal("Human", Text("NewName"));
        // The final form can't be declined, and its panel has no stat blocks; the victory panel
        // appears only after Accept.
        Assert.False(Play.HasButton("Decline"));
        Assert.Null(Part("CurrentStats"));
        Assert.Null(Part("NewStats"));
        Assert.Null(Part("VictoryPanel"));

        Play.Button("Accept");
        Assert.NotNull(Part("VictoryPanel"));
        // Winning resets the saved checkpoint to zone 1.
        Assert.Equal(1, PlayerPrefs.GetInt("CHECKPOINT_ZONE", 0));
    }

    [Fact]
    public void StageThreeWeaponInstructionComparesAndAcceptArmsThePlayer()
    {
        Play.Start("Game");
        StageManager stages = Play.Find<StageManager>();

        for (int i = 0; i < 2; i++)
        {
            stages.GoToNextStage();
            Play.Seconds(1f);
        }

        foreach (RoomController room in CombatRooms())
            Clear(room);

        // Health is still 3 because KillEnemies removes enemies before they can hit.
        Assert.Equal(3, Play.Player.GetComponent<Health>().CurrentHealth);
        WeaponInstructionPickup pickup = Assert.Single(Play.FindAll<WeaponInstructionPickup>());
        Assert.Empty(Play.FindAll<InstructionPickup>());
        Assert.Empty(Play.FindAll<HealPickup>());
        WeaponData weapon = pickup.Weapon;
        bool spear = weapon.weaponName == "Spear";

        WalkTo(pickup.transform.position);
        Play.Press('e');

        Assert.Equal(0f, Time.timeScale);
        // The starting weapon is the Paper Sword: damage 1, Long range and Fast attack. A Spear is
        // Long and Medium, and the other offer is Short and Very Fast.
        Assert.Equal("Paper Sword", Text("CurrentWeaponName"));
        Assert.Equal(weapon.weaponName, Text("NewWeaponName"));
        Assert.Equal("Damage: 1", Text("CurrentDamage"));
        Assert.Equal("Damage: 1", Text("NewDamage"));
        Assert.Equal("Range: Long", Text("CurrentRange"));
        Assert.Equal(spear ? "Range: Long" : "Range: Short", Text("NewRange"));
        Assert.Equal("Attack Speed: Fast", Text("CurrentAttackSpeed"));
        Assert.Equal(spear ? "Attack Speed: Medium" : "Attack Speed: Very Fast", Text("NewAttackSpeed"));
        // Equal damage shows no arrows at all.
        Assert.Null(Part("NewDamageArrow"));
        Assert.Null(Part("CurrentDamageArrow"));
        // Arrows follow the underlying numbers, not the band labels: a Spear gets a Better range
        // arrow even though both labels read Long.
        Arrow("NewRange", spear);
        Arrow("CurrentRange", !spear);
        Arrow("NewAttackSpeed", !spear);
        Arrow("CurrentAttackSpeed", spear);

        Play.Button("Decline");
        Assert.Null(Part("WeaponPanel"));
        Assert.Equal(1f, Time.timeScale);
        Play.Press('e');
        Assert.NotNull(Part("WeaponPanel"));

        Play.Button("Accept");
        Assert.Null(Part("WeaponPanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(pickup == null);
        SwordAttack attack = Play.Player.GetComponentInChildren<SwordAttack>();
        // Field reads SwordAttack's private fields by reflection, so renaming them breaks these
        // checks.
        Assert.Equal(weapon.damage, Field(attack, "damage"));
        Assert.Equal(weapon.cooldown, Field(attack, "cooldown"));
        Assert.Equal(weapon.attackRadius, Field(attack, "attackRadius"));
        Assert.Equal(weapon.swingAngle, Field(attack, "swingAngle"));
        Assert.Equal((Vector3)weapon.attackPointOffset, Part("AttackPoint", Play.Player).localPosition);
        Transform sword = Part("Sword", Play.Player);
        Assert.Same(weapon.sprite, sword.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(weapon.weaponScale, sword.localScale);
    }

    [Fact]
    public void HealRoomGivesAHurtPlayerAPickupThatHealsByTwo()
    {
        // A HealPickup shows up only in some stage-two layouts, so seeds 1 to 5 are tried and the
        // first one that gives a pickup is checked. Assert.Fail is reached only if none does.
        for (int seed = 1; seed <= 5; seed++)
        {
            Play.Start("Game", seed);
            Play.Find<StageManager>().GoToNextStage();
            Play.Seconds(1f);
            Health health = Play.Player.GetComponent<Health>();
            // 3 - 2 = 1 health, and touching the pickup must heal by 2 to reach 3.
            health.TakeDamage(2);

            foreach (RoomController room in CombatRooms())
                Clear(room);

            HealPickup pickup = Play.Find<HealPickup>();

            if (pickup == null)
                continue;

            Assert.Equal("RewardPoint", pickup.transform.parent.name);
            Assert.Equal(1, health.CurrentHealth);
            WalkTo(pickup.transform.position);
            Assert.Equal(3, health.CurrentHealth);
            Assert.True(pickup == null);
            return;
        }

        Assert.Fail("No heal room gave a hurt player a pickup");
    }

    [Fact]
    public void HealChanceFollowsMissingHealthAndAFullPlayerLeavesThePickup()
    {
        Play.Start("Game");
        RoomController room = CombatRooms()[0];
        Clear(room);
        RewardSpawner spawner = room.GetComponentInChildren<RewardSpawner>();
        Transform point = Part("RewardPoint", room.gameObject);
        Health health = Play.Player.GetComponent<Health>();
        // The player's health out of 10 leaves 0, 1, 4, 6 or 8 missing, and each maps to the
        // expected heal chance in chances. For example, 6 of 10 means 4 missing, so about 30% of
        // 300 spawns (90 ± 21) should add a child.
        int[] levels = { 10, 9, 6, 4, 2 };
        float[] chances = { 0f, 0.1f, 0.3f, 0.5f, 0.8f };

        for (int i = 0; i < levels.Length; i++)
        {
            health.SetMaxHealthAndHeal(10);
            health.TakeDamage(10 - levels[i]);
            int before = point.childCount;

            Play.Output(() =>
            {
                for (int n = 0; n < 300; n++)
                {
                    // Configure is called before every SpawnReward because each configuration
                    // yields at most one reward.
                    spawner.Configure(1, 1f, true, RewardSpawner.RewardMode.ForceHeal);
                    spawner.SpawnReward();
                }
            });

            Assert.InRange((point.childCount - before) / 300f, chances[i] - 0.07f, chances[i] + 0.07f);
        }

        // A player at full health leaves the pickups in place.
        health.SetMaxHealthAndHeal(10);
        int heals = Play.FindAll<HealPickup>().Length;
        WalkTo(point.position);
        Play.Frames(1);
        Assert.Equal(heals, Play.FindAll<HealPickup>().Length);

        // The player steps 3 units away, drops to 7 health and walks back. Two pickups are used
        // up, 7 to 9 to 10, and the second heal stops at the maximum of 10.
        WalkTo(point.position + new Vector3(0f, -3f, 0f));
        health.TakeDamage(3);
        WalkTo(point.position);
        Play.Frames(1);
        Assert.Equal(10, health.CurrentHealth);
        Assert.Equal(heals - 2, Play.FindAll<HealPickup>().Length);
    }

    [Fact]
    public void InstructionTiersFollowTheZone()
    {
        Play.Start("Game");
        RewardSpawner spawner = CombatRooms()[0].GetComponentInChildren<RewardSpawner>();
        Transform point = spawner.transform.GetChild(0);
        // The first three entries are origami forms and the last three are weapons; i % 3 + 1
        // gives zones 1, 2, 3 for each. Twelve samples per zone should reveal every option, and
        // the SortedSet joins them in alphabetical order.
        string[] allowed = { "Boat Crane", "Fox Frog", "Dragon", "Dagger Spear", "Axe Spear", "Axe Scythe" };

        for (int i = 0; i < allowed.Length; i++)
        {
            RewardSpawner.RewardMode mode = i < 3
                ? RewardSpawner.RewardMode.ForceOrigami
                : RewardSpawner.RewardMode.ForceWeapon;
            Assert.Equal(allowed[i], string.Join(" ", Offers(spawner, i % 3 + 1, mode, 12)));
        }
    }

    [Fact]
    public void UnseenInstructionsComeFirstAndEachConfigurationGivesOneReward()
    {
        Play.Start("Game");
        // This clears any offers recorded by earlier runs in the static set, so every instruction
        // starts unseen.
        ForgetOffered();
        RewardSpawner spawner = CombatRooms()[0].GetComponentInChildren<RewardSpawner>();
        Transform point = spawner.transform.GetChild(0);

        spawner.Configure(1, 1f, true, RewardSpawner.RewardMode.Random);
        spawner.SpawnReward();
        // The second call without a new Configure adds nothing, so the count stays at 1.
        spawner.SpawnReward();
        Assert.Equal(1, point.childCount);

        // Three more random zone-one spawns give three distinct names. Together with the first
        // they cover all four zone-one instructions, which shows unseen ones are chosen before
        // repeats.
        Assert.Equal(3, Offers(spawner, 1, RewardSpawner.RewardMode.Random, 3).Count);
        Assert.Equal(4, point.childCount);
        Assert.Equal("Boat Crane Dagger Spear", string.Join(" ", Names(point)));
        // Once all are seen, a spawn still gives one reward, so repeats are allowed.
        Assert.Single(Offers(spawner, 1, RewardSpawner.RewardMode.Random, 1));
        // Spear was already offered, so Axe is the only unseen zone-two weapon; then only Scythe
        // is unseen in zone three.
        Assert.Equal("Axe", string.Join(" ", Offers(spawner, 2, RewardSpawner.RewardMode.ForceWeapon, 1)));
        Assert.Equal("Scythe", string.Join(" ", Offers(spawner, 3, RewardSpawner.RewardMode.ForceWeapon, 1)));
        Assert.Equal("Fox Frog", string.Join(" ", Offers(spawner, 2, RewardSpawner.RewardMode.ForceOrigami, 2)));

        // With 0 and false passed, nothing spawns: the count stays at 9, that is 4 + 1 + 1 + 1 +
        // 2.
        spawner.Configure(1, 0f, false, RewardSpawner.RewardMode.Random);
        spawner.SpawnReward();
        Assert.Equal(9, point.childCount);
    }

    [Fact]
    public void ComparisonPanelsBandStatsAndHideArrowsForEqualValues()
    {
        Play.Start("Game");
        WeaponComparisonUI weapons = Play.Find<WeaponComparisonUI>();
        PlayerWeaponController player = Play.Player.GetComponent<PlayerWeaponController>();
        // The bands are: radius below 0.8 is Short, 0.8 up to 1.14 is Medium, 1.15 and up is Long.
        // Cooldown up to 0.25 is Very Fast, 0.26 to 0.4 Fast, 0.41 to 0.65 Medium, 0.66 to 0.9
        // Slow, and above that Very Slow. Each pair sits on either side of a boundary. radii is
        // reused through i % 4.
        float[] radii = { 0.79f, 0.8f, 1.14f, 1.15f };
        string[] ranges = { "Short", "Medium", "Medium", "Long" };
        float[] cooldowns = { 0.25f, 0.26f, 0.4f, 0.41f, 0.65f, 0.66f, 0.9f, 0.91f };
        string[] speeds = { "Very Fast", "Fast", "Fast", "Medium", "Medium", "Slow", "Slow", "Very Slow" };

        for (int i = 0; i < cooldowns.Length; i++)
        {
            WeaponData weapon = ScriptableObject.CreateInstance<WeaponData>();
            weapon.attackRadius = radii[i % 4];
            weapon.cooldown = cooldowns[i];
            weapons.Open(player, weapon, null);
            Assert.Equal("Range: " + ranges[i % 4], Text("NewRange"));
            Assert.Equal("Attack Speed: " + speeds[i], Text("NewAttackSpeed"));
            // Only cooldowns 0.25 and 0.26 beat the current weapon's attack speed; from 0.4 up the
            // arrow marks it worse.
            Arrow("NewAttackSpeed", cooldowns[i] < 0.35f);
        }

        // A freshly created form with default fields opens the panel, but none of its health or
        // speed arrows exist.
        OrigamiForm same = ScriptableObject.CreateInstance<OrigamiForm>();
        Play.Find<InstructionComparisonUI>().Open(Play.Player.GetComponent<PlayerFormController>(), same, null);
        Assert.NotNull(Part("InstructionPanel"));

        foreach (string arrow in new[] { "CurrentHealthArrow", "NewHealthArrow", "CurrentSpeedArrow", "NewSpeedArrow" })
            Assert.Null(Part(arrow));
    }

    [Fact]
    public void EachRunStartsWithFreshOfferedRewards()
    {
        // Restarting should clear the offered set. If the set carried over, the restart would
        // always offer the other zone-one form, since unseen forms come first, and no seed could
        // repeat.
        bool repeated = false;

        for (int seed = 1; seed <= 4 && !repeated; seed++)
        {
            Play.Start("Game", seed);
            ForgetOffered();
            string first = StageOneReward();
            Play.Button("Pause");
            Play.Button("Restart");
            Play.Frames(2);
            repeated = StageOneReward() == first;
        }

        Assert.True(repeated);
    }

    private static string StageOneReward()
    {
        Clear(CombatRooms()[0]);
        return Play.Find<InstructionPickup>().Form.formName;
    }

    /// <summary>
    /// The spawner is reconfigured before every spawn, and the newest child of the RewardPoint is
    /// read each time. Stripping the suffix turns a name like "CraneInstruction(Clone)" into
    /// "Crane". The SortedSet drops duplicates, so Count gives the number of distinct offers.
    /// </summary>
    private static SortedSet<string> Offers(RewardSpawner spawner, int zone, RewardSpawner.RewardMode mode, int count)
    {
        Transform point = spawner.transform.GetChild(0);
        SortedSet<string> names = new SortedSet<string>();

        for (int i = 0; i < count; i++)
        {
            spawner.Configure(zone, 1f, true, mode);
            spawner.SpawnReward();
            names.Add(point.GetChild(point.childCount - 1).name.Replace("Instruction(Clone)", ""));
        }

        return names;
    }

    private static SortedSet<string> Names(Transform point)
    {
        SortedSet<string> names = new SortedSet<string>();

        for (int i = 0; i < point.childCount; i++)
            names.Add(point.GetChild(i).name.Replace("Instruction(Clone)", ""));

        return names;
    }

    /// <summary>
    /// Reflection reaches the private static offeredRewards set, so this breaks if that field is
    /// renamed or its type changes.
    /// </summary>
    private static void ForgetOffered()
    {
        FieldInfo offered = typeof(RewardSpawner).GetField("offeredRewards", BindingFlags.Static | BindingFlags.NonPublic);
        ((HashSet<GameObject>)offered.GetValue(null)).Clear();
    }

    private static List<RoomController> CombatRooms()
    {
        List<RoomController> rooms = new List<RoomController>(Play.FindAll<RoomController>());
        // The starting room sits at the origin; every other room is treated as a combat room, in
        // the order FindAll returns them.
        rooms.RemoveAll(room => room.transform.position == Vector3.zero);
        return rooms;
    }

    /// <summary>
    /// The player is placed 5.2 units below the room's centre and walked to 3.6 below, then every
    /// enemy is killed. One frame passes so the reward can spawn.
    /// </summary>
    private static void Clear(RoomController room)
    {
        Play.Player.transform.position = room.transform.position + new Vector3(0f, -5.2f, 0f);
        WalkTo(room.transform.position + new Vector3(0f, -3.6f, 0f));
        KillEnemies();
        Play.Frames(1);
    }

    private static void KillEnemies()
    {
        // Every Health not tagged Player takes 100 damage.
        foreach (Health health in Play.FindAll<Health>())
        {
            if (!health.CompareTag("Player"))
                health.TakeDamage(100);
        }
    }

    /// <summary>
    /// Holds keys in 0.02 s steps, diagonally when both axes are off by more than 0.1, and stops
    /// within 0.2 of the target. For example, a gap of (3, -0.05) holds only "d". It gives up
    /// without failing after 1000 steps.
    /// </summary>
    private static void WalkTo(Vector3 target)
    {
        for (int i = 0; i < 1000; i++)
        {
            Vector3 gap = target - Play.Player.transform.position;

            if (gap.magnitude < 0.2f)
                return;

            string keys = Mathf.Abs(gap.x) > 0.1f ? (gap.x > 0f ? "d" : "a") : "";
            keys += Mathf.Abs(gap.y) > 0.1f ? (gap.y > 0f ? "w" : "s") : "";
            Play.Hold(keys, 0.02f);
        }
    }

    private static void Arrow(string name, bool better)
    {
        Image arrow = Part(name + "Arrow").GetComponent<Image>();
        Assert.Equal(better ? Better : Worse, arrow.color);
        // The angle is compared to 2 decimal places.
        Assert.Equal(better ? 90f : 270f, arrow.transform.localEulerAngles.z, 2);
    }

    private static string Text(string name)
    {
        return Part(name).GetComponent<TMP_Text>().text;
    }

    private static object Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Returns the first Transform whose name matches exactly, searched in the whole scene or under
    /// root, or null when there is none. Tests use that null to show that a panel is closed or an
    /// arrow is hidden.
    /// </summary>
    private static Transform Part(string name, GameObject root = null)
    {
        IEnumerable parts = root == null ? Play.FindAll<Transform>() : root.GetComponentsInChildren<Transform>();

        foreach (Transform part in parts)
        {
            if (part.name == name)
                return part;
        }

        return null;
    }
}
