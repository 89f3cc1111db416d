/*
 * Equips a WeaponData on the player. It sets the weapon sprite, scales the visual when one is
 * assigned, and passes the stats to SwordAttack; the starting weapon is applied in Start.
 */
using UnityEngine;

public class PlayerWeaponController : MonoBehaviour
{
    public WeaponData CurrentWeapon { get; private set; }

    [SerializeField] private WeaponData startingWeapon;

    [Header("References")]
    [SerializeField] private SpriteRenderer weaponSprite;
    [SerializeField] private Transform weaponVisual;
    [SerializeField] private SwordAttack swordAttack;

    private void Start()
    {
        ApplyWeapon(startingWeapon);
    }

    public void ApplyWeapon(WeaponData newWeapon)
    {
        if (newWeapon == null)
            return;

        CurrentWeapon = newWeapon;

        weaponSprite.sprite = newWeapon.sprite;

        if (weaponVisual != null)
            weaponVisual.localScale = newWeapon.weaponScale;

        swordAttack.ApplyWeapon(newWeapon);
    }
}
