/// <summary>
/// A boss that stays inert until its room turns the fight on.
/// </summary>
public interface IBossFightController
{
    void SetFightActive(bool active);
}
