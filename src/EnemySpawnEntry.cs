using UnityEngine;

/// <summary>
/// One enemy option: the prefab to spawn, its cost from the room's budget, and the zones it appears
/// in, both ends included.
/// </summary>
[System.Serializable]
public class EnemySpawnEntry
{
    public GameObject prefab;

    public int cost = 1;

    [Range(1, 3)]
    public int minZone = 1;

    [Range(1, 3)]
    public int maxZone = 3;
}
