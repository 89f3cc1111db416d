/*
 * Lets the player open the form comparison panel by pressing E while standing in this object's 2D
 * trigger. Trigger enter and exit track the nearby player and toggle the hint. Update opens
 * InstructionComparisonUI once and passes this pickup, so the panel can later call Consume or
 * AllowReopen.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InstructionPickup : MonoBehaviour
{
    [SerializeField] private OrigamiForm form;
    [SerializeField] private InstructionComparisonUI comparisonUI;
    [SerializeField] private GameObject interactionHint;

    private PlayerFormController player;
    private bool playerNearby;
    /// <summary>
    /// opened stops repeated E presses from reopening the panel. Decline clears it through
    /// AllowReopen, and Accept destroys the pickup.
    /// </summary>
    private bool opened;

    public OrigamiForm Form => form;

    private void Awake()
    {
        // Falls back to the first InstructionComparisonUI in the scene when none is assigned in
        // the inspector.
        if (comparisonUI == null)
            comparisonUI = Object.FindFirstObjectByType<InstructionComparisonUI>();
    }

    private void Start()
    {
        if (interactionHint != null)
            interactionHint.SetActive(false);
    }

    private void Update()
    {
        if (!playerNearby || opened)
            return;

        if (Keyboard.current.eKey.wasPressedThisFrame)
        {
            opened = true;
            comparisonUI.Open(player, form, this);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        // The PlayerFormController must be on the same object as the entering collider, or the
        // pickup stays inactive.
        player = other.GetComponent<PlayerFormController>();

        if (player == null)
            return;

        playerNearby = true;

        if (interactionHint != null)
            interactionHint.SetActive(true);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        playerNearby = false;
        // Leaving drops the player reference but keeps the opened flag.
        player = null;

        if (interactionHint != null)
            interactionHint.SetActive(false);
    }

    public void Consume()
    {
        Destroy(gameObject);
    }

    public void AllowReopen()
    {
        opened = false;
    }
}
