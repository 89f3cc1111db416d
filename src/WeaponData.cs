/*
 * Asset holding one weapon's look, attack point and attack stats, and the comparison panel reads
 * its reach from EffectiveRange and its picture from GetPreviewSprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewWeapon", menuName = "Weapons/Weapon")]
public class WeaponData : ScriptableObject
{
    public string weaponName;
    [Header("Visual")]
    public Sprite sprite; // спрайт-картинка оружия
    public Sprite previewSprite;//спрайт для UI
    public Vector3 weaponScale = Vector3.one;

    [Header("Attack Point")]
    public Vector2 attackPointOffset;
    

    /// <summary>
    /// Reach is the offset's length plus the attack radius, so with the default zero offset and
    /// radius 0.65 it is 0.65.
    /// </summary>
    public float EffectiveRange => attackPointOffset.magnitude + attackRadius;

    public Sprite GetPreviewSprite()
    {
        // Falls back to the in-game sprite when no preview sprite is set.
        return previewSprite != null ? previewSprite : sprite;
    }

    [Header("Attack")]
    public int damage = 1;//наносимый урон
    public float cooldown = 0.35f;//время между атаками
    public float attackRadius = 0.65f;// размер зоны атаки
    public float swingAngle = 75f; // угол взмаха
}
