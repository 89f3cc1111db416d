/*
 * Pauses the game with a side-by-side comparison of the player's current weapon and an offered
 * one. Open fills both columns, turns range and cooldown into word ratings, sets an arrow pair for
 * each stat and sets Time.timeScale to 0. Accept or Decline then acts on the stored player and
 * pickup and calls Close, which hides the panel, sets time back to 1 and clears the references.
 * Open, Accept and Decline need a non-null player, weapon and pickup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponComparisonUI : MonoBehaviour
{
    [SerializeField] private GameObject panel;

    [Header("Current Weapon")]
    [SerializeField] private TMP_Text currentName;
    [SerializeField] private TMP_Text currentDamage;
    [SerializeField] private TMP_Text currentRange;
    [SerializeField] private TMP_Text currentAttackSpeed;
    [SerializeField] private Image currentImage;

    [Header("New Weapon")]
    [SerializeField] private TMP_Text newName;
    [SerializeField] private TMP_Text newDamage;
    [SerializeField] private TMP_Text newRange;
    [SerializeField] private TMP_Text newAttackSpeed;
    [SerializeField] private Image newImage;

    [Header("Current Arrows")]
    [SerializeField] private Image currentDamageArrow;
    [SerializeField] private Image currentRangeArrow;
    [SerializeField] private Image currentAttackSpeedArrow;

    [Header("New Arrows")]
    [SerializeField] private Image newDamageArrow;
    [SerializeField] private Image newRangeArrow;
    [SerializeField] private Image newAttackSpeedArrow;
    
    private PlayerWeaponController player;
    private WeaponData offeredWeapon;
    private WeaponInstructionPickup instruction;

    private readonly Color betterColor = new Color32(29, 255, 0, 255);
    private readonly Color worseColor = new Color32(255, 0, 19, 255);

    public void Open(PlayerWeaponController playerController, WeaponData newWeapon, WeaponInstructionPickup pickup)
    {
        player = playerController;
        offeredWeapon = newWeapon;
        instruction = pickup;

        // The player must already hold a weapon, since its data fills the left column.
        WeaponData current = player.CurrentWeapon;

        currentName.text = current.weaponName;
        currentDamage.text = $"Damage: {current.damage}";
        currentRange.text = $"Range: {GetRangeText(current.EffectiveRange)}";
        currentAttackSpeed.text = $"Attack Speed: {GetAttackSpeedText(current.cooldown)}";
        currentImage.sprite = current.GetPreviewSprite();

        newName.text = offeredWeapon.weaponName;
        newDamage.text = $"Damage: {offeredWeapon.damage}";
        newRange.text = $"Range: {GetRangeText(offeredWeapon.EffectiveRange)}";
        newAttackSpeed.text = $"Attack Speed: {GetAttackSpeedText(offeredWeapon.cooldown)}";
        newImage.sprite = offeredWeapon.GetPreviewSprite();

        UpdateArrowPair(
            currentDamageArrow,
            newDamageArrow,
            current.damage,
            offeredWeapon.damage,
            true
        );

        UpdateArrowPair(
            currentRangeArrow,
            newRangeArrow,
            current.EffectiveRange,
            offeredWeapon.EffectiveRange,
            true
        );

        // Attack speed compares raw cooldown with higherIsBetter false, because a shorter cooldown
        // means faster attacks. Example: 0.35 against an offered 0.50 marks the new weapon as
        // worse.
        UpdateArrowPair(
            currentAttackSpeedArrow,
            newAttackSpeedArrow,
            current.cooldown,
            offeredWeapon.cooldown,
            false
        );

        panel.SetActive(true);
        Time.timeScale = 0f;
    }

    public void Accept()
    {
        SFXManager.Instance?.PlayRebuild();

        player.ApplyWeapon(offeredWeapon);
        // Destroys the pickup object, so this offer can't be opened again.
        instruction.Consume();
        Close();
    }

    public void Decline()
    {
        // Lets the pickup open the panel again on the next E press.
        instruction.AllowReopen();
        Close();
    }

    private void Close()
    {
        panel.SetActive(false);
        Time.timeScale = 1f;

        player = null;
        offeredWeapon = null;
        instruction = null;
    }

    private void UpdateArrowPair(Image currentArrow, Image newArrow, float currentValue, float newValue, bool higherIsBetter)
    {
        if (Mathf.Approximately(currentValue, newValue))
        {
            currentArrow.gameObject.SetActive(false);
            newArrow.gameObject.SetActive(false);
            return;
        }

        currentArrow.gameObject.SetActive(true);
        newArrow.gameObject.SetActive(true);

        // Example: damage 2 against 3 with higherIsBetter true makes the new arrow better, and
        // cooldown 0.35 against 0.25 with false also makes it better.
        bool newIsBetter =
            higherIsBetter
                ? newValue > currentValue
                : newValue < currentValue;

        if (newIsBetter)
        {
            SetArrow(newArrow, true);
            SetArrow(currentArrow, false);
        }
        else
        {
            SetArrow(newArrow, false);
            SetArrow(currentArrow, true);
        }
    }

    /// <summary>
    /// Better arrows use betterColor and a +90° rotation about Z, and worse ones use worseColor and
    /// -90°, so the two arrows of a pair point opposite ways.
    /// </summary>
    private void SetArrow(Image arrow, bool better)
    {
        arrow.color = better ? betterColor : worseColor;
        arrow.rectTransform.localRotation =
            Quaternion.Euler(0f, 0f, better ? 90f : -90f);
    }

    /// <summary>
    /// The thresholds are inclusive upper bounds checked in order. Example: 0.35 fails &lt;= 0.25
    /// and passes &lt;= 0.40, so it gives "Fast", and anything above 0.90 is "Very Slow".
    /// </summary>
    private string GetAttackSpeedText(float cooldown)
    {
        if (cooldown <= 0.25f)
            return "Very Fast";

        if (cooldown <= 0.40f)
            return "Fast";

        if (cooldown <= 0.65f)
            return "Medium";

        if (cooldown <= 0.90f)
            return "Slow";

        return "Very Slow";
    }

    /// <summary>
    /// These upper bounds are exclusive. Example: an offset of (0.3, 0.4) has magnitude 0.5, and
    /// adding radius 0.65 gives 1.15, which is not below 1.15, so the result is "Long".
    /// </summary>
    private string GetRangeText(float range)
    {
        if (range < 0.80f)
            return "Short";

        if (range < 1.15f)
            return "Medium";

        return "Long";
    }
}
