/*
 * Applies an OrigamiForm to the player by pushing its sprite, weapon offset, move speed and max
 * health into the referenced components; the starting form is applied in Start.
 */
using UnityEngine;

public class PlayerFormController : MonoBehaviour
{
    public OrigamiForm CurrentForm { get; private set; }

    [SerializeField] private OrigamiForm startingForm;

    [Header("References")]
    [SerializeField] private SpriteRenderer playerSprite;
    [SerializeField] private PlayerMovement movement;
    [SerializeField] private Health health;
    [SerializeField] private Transform weaponPivot;

    private void Start()
    {
        ApplyForm(startingForm);
    }

    public void ApplyForm(OrigamiForm newForm)
    {
        if (newForm == null)
            return;

        CurrentForm = newForm;

        playerSprite.sprite = newForm.sprite;

        weaponPivot.localPosition = newForm.weaponOffset;

        movement.SetMoveSpeed(newForm.moveSpeed);

        // Every form change refills health to the new maximum.
        health.SetMaxHealthAndHeal(newForm.maxHealth);

        // Reaching a final form shows the victory screen, if a GameResultUI exists in the scene.
        if (newForm.IsFinalForm)
        {
            GameResultUI result =
                FindFirstObjectByType<GameResultUI>();

            if (result != null)
            {
                result.ShowVictory();
            }
        }
    }
}
