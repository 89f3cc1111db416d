/*
 * Lets the player open the weapon comparison panel by pressing E inside this 2D trigger. Trigger
 * events track the nearby PlayerWeaponController and toggle the hint. Update opens
 * WeaponComparisonUI once and passes this pickup, so Accept can call Consume and Decline can call
 * AllowReopen.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class WeaponInstructionPickup : MonoBehaviour
{
    [SerializeField] private WeaponData weapon;
    [SerializeField] private WeaponComparisonUI comparisonUI;
    [SerializeField] private GameObject interactionHint;

    private PlayerWeaponController player;
    private bool playerNearby;
    /// <summary>
    /// Set when the panel opens so that repeated E presses don't open it again, and cleared only by
    /// AllowReopen.
    /// </summary>
    private bool opened;

    public WeaponData Weapon => weapon;

    private void Awake()
    {
        if (comparisonUI == null)
            comparisonUI = Object.FindFirstObjectByType<WeaponComparisonUI>();
    }

    private void Start()
    {
        if (interactionHint != null)
            interactionHint.SetActive(false);
    }

    private void Update()
    {
        if (!playerNearby)
            return;

        if (opened)
            return;

        if (Keyboard.current.eKey.wasPressedThisFrame)
        {
            if (comparisonUI == null)
            {
                // The flag stays false here, so a later E press tries again.
                Debug.LogError("WeaponComparisonUI не найден!");
                return;
            }

            opened = true;
            comparisonUI.Open(player, weapon, this);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        // Searches the collider's object and then its parents, so the controller can sit on a
        // parent of the collider.
        player = other.GetComponentInParent<PlayerWeaponController>();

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
