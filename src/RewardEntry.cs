/*
 * Serializable entry pairing a reward prefab with its RewardType and a 0–3 tier.
 */
using UnityEngine;

[System.Serializable]
public class RewardEntry
{
    public GameObject prefab;

    public RewardType type;

    [Range(0, 3)]
    public int tier = 1;
}
