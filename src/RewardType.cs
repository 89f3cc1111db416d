/// <summary>
/// What a reward entry gives: a new form, a new weapon, or health.
/// </summary>
public enum RewardType
{
    OrigamiInstruction,
    WeaponInstruction,
    Heal
}
