/*
 * Shows a paused side-by-side comparison of the player's current origami form and an offered one.
 * Open fills both columns, marks each differing stat with an arrow pair, shows the panel and sets
 * Time.timeScale to 0. Accept and Decline both end in Close, which hides the panel, sets the time
 * scale back to 1 and clears the stored references. Accept applies the form and consumes the
 * pickup, while Decline lets the pickup open the panel again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InstructionComparisonUI : MonoBehaviour
{
    [Header("Panel")]
    [SerializeField] private GameObject panel;

    [Header("Current Form")]
    [SerializeField] private TMP_Text currentName;
    [SerializeField] private TMP_Text currentHealth;
    [SerializeField] private TMP_Text currentSpeed;
    [SerializeField] private Image currentImage;

    [Header("New Form")]
    [SerializeField] private TMP_Text newName;
    [SerializeField] private TMP_Text newHealth;
    [SerializeField] private TMP_Text newSpeed;
    [SerializeField] private Image newImage;

    [Header("Current Arrows")]
    [SerializeField] private Image currentHealthArrow;
    [SerializeField] private Image currentSpeedArrow;

    [Header("New Arrows")]
    [SerializeField] private Image newHealthArrow;
    [SerializeField] private Image newSpeedArrow;

    [Header("Final Form UI")]
    [SerializeField] private GameObject currentStatsRoot;
    [SerializeField] private GameObject newStatsRoot;
    [SerializeField] private GameObject declineButton;
    /// <summary>
    /// Set by Open and cleared by Close, so Accept and Decline act on the offer the panel was
    /// opened for.
    /// </summary>
    private PlayerFormController player;
    private OrigamiForm offeredForm;
    private InstructionPickup instruction;

    private readonly Color betterColor = new Color32(29, 255, 0, 255);
    private readonly Color worseColor = new Color32(255, 0, 19, 255);

    private void Start()
    {
        if (panel != null)
            panel.SetActive(false);
    }

    public void Open(PlayerFormController playerController, OrigamiForm newForm, InstructionPickup pickup)
    {
        // A null player or form leaves the panel closed and time running.
        if (playerController == null || newForm == null)
            return;

        player = playerController;
        offeredForm = newForm;
        instruction = pickup;

        OrigamiForm current = player.CurrentForm;
        if (current == null)
        {
            // With no current form there is nothing to compare against, so the panel stays hidden
            // and time is not paused, but the references set above stay stored.
            Debug.LogError("У игрока нет CurrentForm!");
            return;
        }

        // For a final form the two stat columns and the decline button are hidden, so no stats or
        // arrows show and the panel can't be declined through that button.
        bool isFinal = offeredForm.IsFinalForm;

        if (currentStatsRoot != null)
            currentStatsRoot.SetActive(!isFinal);

        if (newStatsRoot != null)
            newStatsRoot.SetActive(!isFinal);

        if (declineButton != null)
            declineButton.SetActive(!isFinal);

        currentName.text = current.formName;
        currentHealth.text = $"HP: {current.maxHealth}";
        currentSpeed.text = $"Speed: {current.moveSpeed:0.0}";
        currentImage.sprite = current.GetPreviewSprite();
        currentImage.preserveAspect = true;

        newName.text = offeredForm.formName;
        newHealth.text = $"HP: {offeredForm.maxHealth}";
        newSpeed.text = $"Speed: {offeredForm.moveSpeed:0.0}";
        newImage.sprite = offeredForm.GetPreviewSprite();
        newImage.preserveAspect = true;

        // Example: a current maxHealth of 3 against an offered 5 marks the new arrow as better and
        // the current one as worse, and equal values hide both arrows.
        UpdateArrowPair(
            currentHealthArrow,
            newHealthArrow,
            current.maxHealth,
            offeredForm.maxHealth
        );

        UpdateArrowPair(
            currentSpeedArrow,
            newSpeedArrow,
            current.moveSpeed,
            offeredForm.moveSpeed
        );

        panel.SetActive(true);
        // Gameplay stays stopped until Close sets timeScale back to 1, and PauseMenuUI.OpenPause
        // refuses to open while it is 0.
        Time.timeScale = 0f;
    }

    public void Accept()
    {
        if (player == null || offeredForm == null)
            return;

        SFXManager.Instance?.PlayRebuild();

        player.ApplyForm(offeredForm);

        if (instruction != null)
        {
            // The pickup destroys itself here, so the same instruction can't be accepted twice.
            instruction.Consume();
        }

        Close();
    }

    public void Decline()
    {
        if (instruction != null)
        {
            instruction.AllowReopen();
        }

        Close();
    }

    private void Close()
    {
        panel.SetActive(false);
        Time.timeScale = 1f;

        player = null;
        offeredForm = null;
        instruction = null;
    }

    /// <summary>
    /// Both stats count higher as better, and Mathf.Approximately treats nearly equal floats as
    /// unchanged, which hides both arrows.
    /// </summary>
    private void UpdateArrowPair(Image currentArrow, Image newArrow, float currentValue, float newValue)
    {
        if (Mathf.Approximately(currentValue, newValue))
        {
            currentArrow.gameObject.SetActive(false);
            newArrow.gameObject.SetActive(false);
            return;
        }

        currentArrow.gameObject.SetActive(true);
        newArrow.gameObject.SetActive(true);

        if (newValue > currentValue)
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
    /// A better arrow gets betterColor and a +90° rotation about Z, and a worse one gets worseColor
    /// and -90°, so the two arrows of a pair point opposite ways.
    /// </summary>
    private void SetArrow(Image arrow, bool better)
    {
        arrow.color = better ? betterColor : worseColor;
        arrow.rectTransform.localRotation =
            Quaternion.Euler(0f, 0f, better ? 90f : -90f);
    }
}
