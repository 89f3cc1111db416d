/*
 * A project asset that holds the list of enemy spawn entries.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(
    fileName = "EnemyCatalog",
    menuName = "Enemies/Enemy Catalog"
)]

public class EnemyCatalog : ScriptableObject
{
    public List<EnemySpawnEntry> enemies;
}
