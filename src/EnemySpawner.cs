/*
 * Spawns a single wave of enemies. It spends a budget on random catalog entries that are allowed
 * in the zone, placing each at a different spawn point. It tracks how many spawned enemies are
 * alive through their Health death events, and raises AllEnemiesDefeated when that count reaches
 * zero. The event fires at once if the catalog is missing or no enemy was tracked. Configure only
 * takes effect if it runs before SpawnEnemies, because hasSpawned blocks every later spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private EnemyCatalog enemyCatalog;

    [Header("Difficulty")]
    [SerializeField] private int zone = 1;
    [SerializeField] private int budget = 3;

    [Header("Spawn")]
    [SerializeField] private Transform[] spawnPoints;

    /// <summary>
    /// Counts only enemies that have Health and were subscribed to.
    /// </summary>
    private int enemiesAlive = 0;
    private bool hasSpawned = false;

    public event Action AllEnemiesDefeated;

    public void SpawnEnemies()
    {
        // Nothing in this class resets the flag, so a spawner spawns once.
        if (hasSpawned)
            return;

        hasSpawned = true;

        if (enemyCatalog == null)
        {
            Debug.LogError($"EnemyCatalog не назначен у {name}");

            // A missing catalog is treated as a cleared wave, so the event still fires.
            AllEnemiesDefeated?.Invoke();
            return;
        }

        // Working on a copy leaves spawnPoints unchanged and uses each point at most once.
        List<Transform> availableSpawns = new List<Transform>(spawnPoints);

        int remainingBudget = budget;

        // Ends when the budget is spent, the points run out, or nothing is affordable. For
        // example, with budget 3 and costs 1 and 2: picking 2 leaves 1, then only cost-1 entries
        // qualify, which leaves 0.
        while (remainingBudget > 0 && availableSpawns.Count > 0)
        {
            List<EnemySpawnEntry> availableEnemies =
                GetAvailableEnemies(remainingBudget);

            if (availableEnemies.Count == 0)
                break;

            EnemySpawnEntry selectedEnemy =
                availableEnemies[
                    UnityEngine.Random.Range(
                        0,
                        availableEnemies.Count
                    )
                ];

            int spawnIndex =
                UnityEngine.Random.Range(
                    0,
                    availableSpawns.Count
                );

            Transform spawnPoint =
                availableSpawns[spawnIndex];

            availableSpawns.RemoveAt(spawnIndex);

            SpawnEnemy(selectedEnemy, spawnPoint);

            // The cost is charged even if SpawnEnemy destroyed the instance for lacking Health.
            remainingBudget -= selectedEnemy.cost;
        }

        // Nothing alive is being tracked, so no death event will come; the wave counts as cleared
        // now.
        if (enemiesAlive == 0)
        {
            AllEnemiesDefeated?.Invoke();
        }
    }

    private List<EnemySpawnEntry> GetAvailableEnemies(
        int remainingBudget)
    {
        List<EnemySpawnEntry> result = new List<EnemySpawnEntry>();

        foreach (EnemySpawnEntry enemy in enemyCatalog.enemies)
        {
            // Both zone bounds are inclusive.
            bool matchesZone =
                zone >= enemy.minZone &&
                zone <= enemy.maxZone;

            bool matchesBudget =
                enemy.cost <= remainingBudget;

            bool hasPrefab =
                enemy.prefab != null;

            if (!matchesZone || !matchesBudget || !hasPrefab)
                continue;

            result.Add(enemy);
        }

        return result;
    }

    private void SpawnEnemy(
        EnemySpawnEntry enemyData,
        Transform point)
    {
        GameObject enemy =
            Instantiate(
                enemyData.prefab,
                point.position,
                Quaternion.identity
            );

        Health health = enemy.GetComponent<Health>();

        if (health == null)
        {
            Debug.LogError(
                $"{enemy.name} не имеет Health!"
            );

            Destroy(enemy);
            return;
        }

        enemiesAlive++;

        // The handler unsubscribes itself when the enemy dies, so each death is counted once.
        health.Died += OnEnemyDied;
    }

    private void OnEnemyDied(Health health)
    {
        health.Died -= OnEnemyDied;

        enemiesAlive--;

        // The count is clamped at zero before the event is raised.
        if (enemiesAlive <= 0)
        {
            enemiesAlive = 0;

            AllEnemiesDefeated?.Invoke();
        }
    }

    public void Configure(int newZone, int newBudget)
    {
        zone = newZone;
        budget = newBudget;
    }
}
