/*
 * Data asset for one player form: sprite, weapon offset, max health, move speed and whether it is
 * the final form. GetPreviewSprite falls back to the main sprite when no preview is set.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "NewOrigamiForm",
    menuName = "Origami/Form"
)]
public class OrigamiForm : ScriptableObject
{
    public string formName;

    public Sprite sprite;

    [Header("Special")]
    [SerializeField] private bool finalForm;

    [Header("UI")]
    public Sprite previewSprite;

    [Header("Weapon")]
    public Vector2 weaponOffset;

    [TextArea]
    public string description;

    public int maxHealth = 3;
    public float moveSpeed = 5f;

    public bool IsFinalForm => finalForm;

    public Sprite GetPreviewSprite()
    {
        return previewSprite != null
            ? previewSprite
            : sprite;
    }
}
