/*
 * Asset that holds the list of reward entries and is created from the Rewards menu.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(
    fileName = "RewardCatalog",
    menuName = "Rewards/Reward Catalog"
)]

public class RewardCatalog : ScriptableObject
{
    public List<RewardEntry> rewards;
}
