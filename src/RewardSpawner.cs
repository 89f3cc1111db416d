/*
 * Picks one reward prefab from a RewardCatalog and instantiates it at a reward point, either after
 * a room is cleared (SpawnReward) or for a boss at an exact tier (SpawnBossReward). Catalog
 * entries are filtered by type, by a zone-based tier rule and by the player's current form or
 * weapon. Prefabs missing from the static offeredRewards set are then preferred. A weighted roll
 * picks origami or weapon, and then a uniform roll picks an entry from that pool. The
 * rewardSpawned flag lets each spawner spawn at most once until Configure clears it.
 * offeredRewards is shared by every instance and persists until ResetOfferedRewards empties it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardSpawner : MonoBehaviour
{
    /// <summary>
    /// Random draws only between origami and weapon instructions, so heal entries can only be
    /// offered through ForceHeal.
    /// </summary>
    public enum RewardMode
    {
        Random,
        ForceOrigami,
        ForceWeapon,
        ForceHeal
    }

    //
    // ВСЕ НАГРАДЫ УЖЕ ПОКАЗАННЫЕ В ЭТОМ RUN
    //

    private static readonly HashSet<GameObject> offeredRewards =
        new HashSet<GameObject>();

    /// <summary>
    /// Used only by IsTierAllowed. Tiered origami and heal need tier equal to zone, and any zone
    /// outside 1–3 rejects every tiered weapon. Configure can set values outside the inspector
    /// range.
    /// </summary>
    [Header("Progress")]
    [Range(1, 3)]
    [SerializeField]
    private int zone = 1;

    /// <summary>
    /// SpawnReward stops when Random.value exceeds this, so 0.7 spawns roughly 70% of the time
    /// unless guaranteedReward is set.
    /// </summary>
    [Header("Spawn")]
    [Range(0f, 1f)]
    [SerializeField]
    private float rewardChance = 0.7f;

    /// <summary>
    /// Weights are relative and are read only by ChooseRandomInstructionType. With 50/50, each type
    /// is picked about half the time when both have candidates.
    /// </summary>
    [Header("Random Instruction Weights")]
    [SerializeField]
    private int origamiWeight = 50;

    [SerializeField]
    private int weaponWeight = 50;

    [Header("References")]
    [SerializeField]
    private RewardCatalog catalog;

    [SerializeField]
    private Transform rewardPoint;

    /// <summary>
    /// Skips only the chance roll; an empty pool, a failed heal roll or a missing reward point can
    /// still yield nothing.
    /// </summary>
    [SerializeField]
    private bool guaranteedReward = false;

    [SerializeField]
    private RewardMode mode = RewardMode.Random;

    /// <summary>
    /// Set as soon as a spawn is attempted, even one that ends with nothing spawned; only Configure
    /// clears it.
    /// </summary>
    private bool rewardSpawned;

    /// <summary>
    /// Read by IsDifferentFromCurrent; when a controller is null, nothing is excluded for matching
    /// the current form or weapon.
    /// </summary>
    private PlayerFormController playerForm;
    private PlayerWeaponController playerWeapon;

    private void Awake()
    {
        playerForm =
            FindFirstObjectByType<PlayerFormController>();

        playerWeapon =
            FindFirstObjectByType<PlayerWeaponController>();

        FindRewardPoint();
    }

    /// <summary>
    /// A point assigned here is used as-is, because FindRewardPoint searches only while rewardPoint
    /// is null.
    /// </summary>
    public void SetRewardPoint(Transform newRewardPoint)
    {
        rewardPoint = newRewardPoint;
    }

    /// <summary>
    /// Searches from the nearest RoomController ancestor, else a BossRoomController ancestor, else
    /// this object, and takes the first transform named exactly "RewardPoint". If none is found, it
    /// logs an error and leaves the field null.
    /// </summary>
    private void FindRewardPoint()
    {
        if (rewardPoint != null)
            return;

        RoomController room =
            GetComponentInParent<RoomController>();

        BossRoomController bossRoom =
            GetComponentInParent<BossRoomController>();

        Transform root;

        if (room != null)
        {
            root = room.transform;
        }
        else if (bossRoom != null)
        {
            root = bossRoom.transform;
        }
        else
        {
            root = transform;
        }

        // The true argument includes inactive children, so a disabled RewardPoint object is still
        // found; the root itself is part of the array.
        Transform[] all =
            root.GetComponentsInChildren<Transform>(true);

        foreach (Transform t in all)
        {
            if (t.name == "RewardPoint")
            {
                rewardPoint = t;
                return;
            }
        }

        Debug.LogError(
            $"{name}: RewardPoint not found!"
        );
    }

    /// <summary>
    /// The flow is: latch, chance roll, heal need check, candidate lists, pool choice by mode,
    /// preference for unseen prefabs, uniform pick, reward point check, marking as offered, then
    /// instantiation.
    /// </summary>
    public void SpawnReward()
    {
        if (rewardSpawned)
            return;

        // Latching before the chance roll means a lost roll or any early return below still uses
        // up this spawner.
        rewardSpawned = true;

        // Re-fetched so the filters compare against the controllers present at spawn time, not the
        // ones found in Awake.
        playerForm =
            FindFirstObjectByType<PlayerFormController>();

        playerWeapon =
            FindFirstObjectByType<PlayerWeaponController>();

        //
        // Шанс награды
        //

        if (!guaranteedReward &&
            Random.value > rewardChance)
            return;

        // GetCandidates iterates catalog.rewards, so this check must come before any candidate
        // lookup.
        if (catalog == null)
        {
            Debug.LogError(
                $"{name}: RewardCatalog не назначен!"
            );

            return;
        }

        //
        // HEAL проверяется ДО identity-pool.
        // Healing всегда может появиться и никогда не помечается offered.
        //

        if (mode == RewardMode.ForceHeal && !CanSpawnHeal())
            return;

        //
        // Кандидаты
        //

        var origami =
            GetCandidates(
                RewardType.OrigamiInstruction
            );

        // Each list holds non-null entries of one type that pass IsTierAllowed and differ from the
        // player's current form or weapon.
        var weapons =
            GetCandidates(
                RewardType.WeaponInstruction
            );

        // Builds a diagnostic string of prefab names and tiers; it does not affect selection.
        string weaponDiag = "";

        foreach (var c in weapons)
        {
            weaponDiag +=
                $"{c.prefab.name}(T{c.tier}) ";
        }

        Debug.Log(
            $"[WEAPON POOL] Zone={zone} | {weaponDiag}"
        );

        // Only used when mode is ForceHeal; Random never draws from heals.
        var heals =
            GetCandidates(
                RewardType.Heal
            );

        // Stays null if ChooseRandomInstructionType finds no usable list, which the empty-pool
        // check below catches.
        List<RewardEntry> pool = null;

        //
        // ВЫБОР ПУЛА
        //

        switch (mode)
        {
            case RewardMode.ForceOrigami:
                pool = origami;
                break;

            case RewardMode.ForceWeapon:
                pool = weapons;
                break;

            case RewardMode.ForceHeal:
                pool = heals;
                break;

            // A type with no unseen entries gets weight 0 in the unseen draw. For example, with
            // all 3 origami already offered and 1 of 2 weapons unseen, the pool is that single
            // weapon, even though origami exist.
            case RewardMode.Random:
            {
                var unseenOrigami =
                    new List<RewardEntry>();

                foreach (var o in origami)
                {
                    if (o == null || o.prefab == null)
                        continue;

                    if (!offeredRewards.Contains(o.prefab))
                        unseenOrigami.Add(o);
                }

                var unseenWeapons =
                    new List<RewardEntry>();

                foreach (var w in weapons)
                {
                    if (w == null || w.prefab == null)
                        continue;

                    if (!offeredRewards.Contains(w.prefab))
                        unseenWeapons.Add(w);
                }

                if (unseenOrigami.Count > 0 ||
                    unseenWeapons.Count > 0)
                {
                    pool =
                        ChooseRandomInstructionType(
                            unseenOrigami,
                            unseenWeapons
                        );
                }
                else
                {
                    // Reached only when every candidate of both types has already been offered, so
                    // repeats become allowed.
                    pool =
                        ChooseRandomInstructionType(
                            origami,
                            weapons
                        );
                }

                break;
            }
        }

        //
        // Для инструкций предпочитаем награды,
        // которых игрок еще не видел в этом запуске.
        // Если такой пул существует, он становится приоритетным.
        // Если его нет, выбор произойдет по старому общему пулу.
        //

        if (mode == RewardMode.ForceOrigami
            || mode == RewardMode.ForceWeapon)
        {
            // Forced instruction modes narrow to unseen prefabs too; ForceHeal is excluded because
            // heals are never added to offeredRewards.
            var unseenPool = new List<RewardEntry>();

            // Pool is non-null here because forced modes take a list straight from GetCandidates.
            foreach (var entry in pool)
            {
                if (entry == null || entry.prefab == null)
                    continue;

                if (!offeredRewards.Contains(entry.prefab))
                    unseenPool.Add(entry);
            }

            // If every entry was already offered, the full pool is kept so something can still
            // spawn.
            if (unseenPool.Count > 0)
            {
                pool = unseenPool;
            }
        }

        //
        // Защита
        //

        if (pool == null || pool.Count == 0)
        {
            // Logged when no entry survives the filters, or when both instruction weights end up
            // at zero.
            Debug.LogError(
                "[REWARD] Нет подходящих наград! " +
                $"Zone={zone}, Mode={mode}"
            );

            return;
        }

        //
        // Выбор
        //

        RewardEntry selected =
            pool[
                Random.Range(
                    0,
                    pool.Count
                )
            ];
        // Random.Range with int arguments excludes its maximum, so the index is always in the
        // range 0 to Count-1.
        if (selected == null ||
            selected.prefab == null)
        {
            Debug.LogError(
                "[REWARD] Выбрана пустая награда!"
            );

            return;
        }

        //
        // RewardPoint
        //

        if (rewardPoint == null)
        {
            // Retries the search at spawn time in case the reward point was missing in Awake.
            FindRewardPoint();

            if (rewardPoint == null)
            {
                Debug.LogError(
                    $"{name}: RewardPoint отсутствует!"
                );

                return;
            }
        }

        // Healing никогда не постоянно исчезает из пула.
        if (mode != RewardMode.ForceHeal)
        {
            // Marking happens only after every check has passed, so an aborted spawn never hides a
            // prefab from later draws.
            offeredRewards.Add(
                selected.prefab
            );
        }

        Debug.Log(
            "[REWARD] " +
            $"Zone={zone} | " +
            $"Mode={mode} | " +
            "Selected=" +
            selected.prefab.name
        );

        // Spawns at the reward point's world position with no rotation.
        GameObject reward =
            Instantiate(
                selected.prefab,
                rewardPoint.position,
                Quaternion.identity
            );

        // Passing true keeps the world position while parenting, so the reward follows and is
        // destroyed with the reward point's hierarchy.
        reward.transform.SetParent(
            rewardPoint,
            true
        );
    }
    /// <summary>
    /// Returns the non-null entries not yet offered. If there are none, the original list is
    /// returned unchanged, including any null entries.
    /// </summary>
    List<RewardEntry> PreferFreshRewards(
        List<RewardEntry> candidates
    )
    {
        List<RewardEntry> fresh =
            new List<RewardEntry>();

        foreach (RewardEntry entry in candidates)
        {
            if (entry == null ||
                entry.prefab == null)
                continue;

            if (!offeredRewards.Contains(
                    entry.prefab))
            {
                fresh.Add(entry);
            }
        }

        if (fresh.Count > 0)
            return fresh;

        return candidates;
    }

    /// <summary>
    /// Repeats the controller lookups done in Awake and at the start of each spawn method.
    /// </summary>
    void RefreshPlayerReferences()
    {
        playerForm =
            FindFirstObjectByType
                <PlayerFormController>();

        playerWeapon =
            FindFirstObjectByType
                <PlayerWeaponController>();
    }

    //
    // Проверка нужен ли HP
    //

    private bool CanSpawnHeal()
    {
        // Used only for ForceHeal, as a second roll after rewardChance. The player is found by its
        // "Player" tag, and Health may sit on that object or any ancestor.
        GameObject player =
            GameObject.FindGameObjectWithTag("Player");

        if (player == null)
            return false;

        Health health =
            player.GetComponentInParent<Health>();

        if (health == null)
            return false;

        if (health.MaxHealth <= 0)
            return false;

        // A player at full health never gets a heal.
        if (health.CurrentHealth >= health.MaxHealth)
            return false;

        // The integer values are cast to float before dividing, so 40 of 100 gives 0.4 rather than
        // 0.
        float hpPercent =
            (float)health.CurrentHealth /
            health.MaxHealth;

        float chance;

        // Lower health gives better odds. For example, 0.4 falls in the under-0.5 band, giving a
        // 0.5 chance; 0.8 gets only 0.1.
        if (hpPercent < 0.3f)
            chance = 0.8f;
        else if (hpPercent < 0.5f)
            chance = 0.5f;
        else if (hpPercent < 0.75f)
            chance = 0.3f;
        else
            chance = 0.1f;

        return Random.value < chance;
    }

    //
    // Random = Origami или Weapon
    //

    private List<RewardEntry>
        ChooseRandomInstructionType(
            List<RewardEntry> origami,
            List<RewardEntry> weapons
        )
    {
        // A null or empty list contributes zero weight, so that type can never be returned.
        int availableOrigamiWeight =
            origami != null &&
            origami.Count > 0
            ? origamiWeight : 0;

        int availableWeaponWeight =
            weapons != null &&
            weapons.Count > 0
            ? weaponWeight : 0;

        int totalWeight =
            availableOrigamiWeight +
            availableWeaponWeight;

        // Returning null here makes the callers log "no reward" and spawn nothing.
        if (totalWeight <= 0)
            return null;

        // With weights 30 and 70, the roll is 0–99: values 0–29 return origami (30%) and values
        // 30–99 return weapons.
        int roll =
            Random.Range(
                0,
                totalWeight
            );

        if (roll < availableOrigamiWeight)
            return origami;

        return weapons;
    }

    //
    // ИГНОРИРУЕТ:
    // - тип уже надетый
    // - оружие уже в руке
    //

    private List<RewardEntry>
        GetCandidates(RewardType type)
    {
        // Always returns a list, possibly empty. Null entries, entries of the wrong type, tier
        // mismatches and duplicates of the current form or weapon are skipped.
        List<RewardEntry> result =
            new List<RewardEntry>();

        foreach (var entry in catalog.rewards)
        {
            if (entry == null ||
                entry.prefab == null)
                continue;

            if (entry.type != type)
                continue;

            if (!IsTierAllowed(entry, type))
                continue;

            if (!IsDifferentFromCurrent(entry, type))
                continue;

            result.Add(entry);
        }
        return result;
    }

    private List<RewardEntry>
        GetBossCandidates(
            RewardType type,
            int tier
        )
    {
        // Matches the exact tier instead of applying the zone rule, and applies no unseen filter.
        List<RewardEntry> result =
            new List<RewardEntry>();

        foreach (var entry in catalog.rewards)
        {
            if (entry == null ||
                entry.prefab == null)
                continue;

            if (entry.type != type)
                continue;

            if (entry.tier != tier)
                continue;

            if (!IsDifferentFromCurrent(entry, type))
                continue;

            result.Add(entry);
        }

        return result;
    }

    /// <summary>
    /// A prefab without the expected pickup component is rejected. Heal entries always pass because
    /// neither branch applies to them.
    /// </summary>
    private bool IsDifferentFromCurrent(
        RewardEntry reward,
        RewardType type
    )
    {
        if (type == RewardType.OrigamiInstruction)
        {
            InstructionPickup pickup =
                reward.prefab
                .GetComponentInChildren<InstructionPickup>(true);

            if (pickup == null)
                return false;

            if (playerForm != null &&
                pickup.Form ==
                playerForm.CurrentForm)
            {
                return false;
            }
        }

        if (type == RewardType.WeaponInstruction)
        {
            WeaponInstructionPickup pickup =
                reward.prefab
                .GetComponentInChildren<WeaponInstructionPickup>(true);

            if (pickup == null)
                return false;

            if (playerWeapon != null &&
                pickup.Weapon ==
                playerWeapon.CurrentWeapon)
            {
                return false;
            }
        }

        return true;
    }

    //
    // Tier progression
    //

    private bool IsTierAllowed(
        RewardEntry reward,
        RewardType type
    )
    {
        // Instructions without Tier
        // always appear everywhere.
        if (reward.tier == 0)
            return true;

        // Origami
        if (type == RewardType.OrigamiInstruction)
        {
            // Tiered origami appear only in the zone equal to their tier; heal entries follow the
            // same rule at the end.
            return reward.tier == zone;
        }

        // Weapon
        if (type == RewardType.WeaponInstruction)
        {
            // A tiered weapon whose prefab has no pickup or no Weapon reference is rejected.
            WeaponInstructionPickup pickup =
                reward.prefab
                .GetComponentInChildren
                    <WeaponInstructionPickup>(true);

            if (pickup == null ||
                pickup.Weapon == null)
            {
                return false;
            }

            // Zone 1
            if (zone == 1)
            {
                // Zone 1 allows only tier-1 weapons.
                return reward.tier == 1;
            }

            // Zone 2
            if (zone == 2)
            {
                // In zone 2, a tier-1 weapon passes only when its weaponName is "Spear"; any other
                // tier-1 weapon, and every tier-3 weapon, fails.
                if (reward.tier == 2)
                    return true;

                return
                    reward.tier == 1 &&
                    pickup.Weapon.weaponName == "Spear";
            }

            // Zone 3
            // Weapons Tier 2-3
            if (zone == 3)
            {
                // Zone 3 drops tier 1 entirely.
                return
                    reward.tier == 2 ||
                    reward.tier == 3;
            }

            // Reached for zones outside 1–3, rejecting every tiered weapon there.
            return false;
        }

        // Healing
        return reward.tier == zone;
    }
    //
    // BOSS REWARD
    // Выбирает награду ТОЛЬКО указанного Tier.
    // Случайно выбирает между Origami и Weapon,
    // если обе доступны.
    //

    public void SpawnBossReward(int tier)
    {
        // Shares the rewardSpawned latch with SpawnReward, so a spawner yields either a room
        // reward or a boss reward per Configure.
        if (rewardSpawned)
            return;

        // Unlike SpawnReward, there is no chance roll and mode is ignored; heal entries are never
        // considered.
        rewardSpawned = true;

        playerForm =
            FindFirstObjectByType<PlayerFormController>();

        playerWeapon =
            FindFirstObjectByType<PlayerWeaponController>();

        if (catalog == null)
        {
            Debug.LogError(
                "[BOSS REWARD] RewardCatalog не назначен!"
            );

            return;
        }

        // The reward point is resolved before selection, so a failure here leaves offeredRewards
        // untouched.
        if (rewardPoint == null)
        {
            FindRewardPoint();

            if (rewardPoint == null)
            {
                Debug.LogError(
                    "[BOSS REWARD] RewardPoint не найден!"
                );

                return;
            }
        }

        // Собираем кандидатов из catalog:
        // только указанный Tier
        // только отличные от текущей формы / оружия

        List<RewardEntry> origami =
            new List<RewardEntry>();

        List<RewardEntry> weapons =
            new List<RewardEntry>();

        // Candidates are collected with the same rules as GetBossCandidates, but inline.
        foreach (var entry in catalog.rewards)
        {
            if (entry.prefab == null)
                continue;

            // Only the exact tier passes, so tier-0 entries are excluded unless tier is 0; zone
            // plays no part.
            if (entry.tier != tier)
                continue;

            // Origami
            if (entry.type ==
                RewardType.OrigamiInstruction)
            {
                InstructionPickup pickup =
                    entry.prefab
                    .GetComponentInChildren
                        <InstructionPickup>(true);

                if (pickup == null)
                    continue;

                if (playerForm != null &&
                    pickup.Form ==
                        playerForm.CurrentForm)
                {
                    continue;
                }

                origami.Add(entry);
            }

            // Weapon
            if (entry.type ==
                RewardType.WeaponInstruction)
            {
                WeaponInstructionPickup pickup =
                    entry.prefab
                    .GetComponentInChildren
                        <WeaponInstructionPickup>(true);

                if (pickup == null)
                    continue;

                if (playerWeapon != null &&
                    pickup.Weapon ==
                        playerWeapon.CurrentWeapon)
                {
                    continue;
                }

                weapons.Add(entry);
            }
        }

        // Предпочитаем те награды,
        // которые игрок еще не видел в этом запуске.
        // Если игрок уже видел доступные награды,
        // используем старый общий пул.

        List<RewardEntry> unseenOrigami =
            new List<RewardEntry>();

        // Same unseen-first rule as the Random mode in SpawnReward, with a fallback to all
        // candidates once every one has been offered.
        foreach (var o in origami)
        {
            if (!offeredRewards.Contains(o.prefab))
            {
                unseenOrigami.Add(o);
            }
        }

        List<RewardEntry> unseenWeapons =
            new List<RewardEntry>();

        foreach (var w in weapons)
        {
            if (!offeredRewards.Contains(w.prefab))
            {
                unseenWeapons.Add(w);
            }
        }

        List<RewardEntry> pool;

        if (unseenOrigami.Count > 0 ||
            unseenWeapons.Count > 0)
        {
            pool =
                ChooseRandomInstructionType(
                    unseenOrigami,
                    unseenWeapons
                );
        }
        else
        {
            pool =
                ChooseRandomInstructionType(
                    origami,
                    weapons
                );
        }

        // Empty when the catalog has no instruction of this tier other than the player's current
        // form or weapon.
        if (pool == null ||
            pool.Count == 0)
        {
            Debug.LogError(
                $"[BOSS REWARD] Нет награды Tier {tier}!"
            );

            return;
        }

        // Выбираем случайную награду
        RewardEntry selected =
            pool[
                Random.Range(
                    0,
                    pool.Count
                )
            ];

        // Сохраняем в память,
        // чтобы больше не выпадала
        offeredRewards.Add(selected.prefab);

        Debug.Log(
            "[BOSS REWARD] " +
            $"Tier={tier} | " +
            "Selected=" +
            selected.prefab.name
        );

        // Same placement and parenting as in SpawnReward.
        GameObject reward =
            Instantiate(
                selected.prefab,
                rewardPoint.position,
                Quaternion.identity
            );

        reward.transform.SetParent(
            rewardPoint,
            true
        );
    }
    /// <summary>
    /// Clears rewardSpawned so the spawner can spawn again; offeredRewards is not touched. Zone is
    /// not clamped to the inspector range.
    /// </summary>
    public void Configure(
        int newZone,
        float newRewardChance,
        bool guaranteed,
        RewardMode newMode
    )
    {
        zone = newZone;

        rewardChance = newRewardChance;

        guaranteedReward = guaranteed;

        mode = newMode;

        rewardSpawned = false;
    }
    /// <summary>
    /// Clears the set shared by every spawner, so all prefabs count as unseen again.
    /// </summary>
    public static void ResetOfferedRewards()
    {
        offeredRewards.Clear();
    }
}
