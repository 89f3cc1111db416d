/*
 * Starts a boss fight the first time a Player-tagged collider enters, then disarms itself by flag
 * and by disabling its collider until ResetTrigger re-arms it. If Configure was never called, it
 * finds its room among its parents.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class BossFightTrigger : MonoBehaviour
{
    private BossRoomController room;
    private Collider2D triggerCollider;
    private bool used;

    void Awake()
    {
        triggerCollider = GetComponent<Collider2D>();
        triggerCollider.isTrigger = true;
    }

    public void Configure(BossRoomController bossRoom)
    {
        room = bossRoom;
    }

    public void ResetTrigger()
    {
        used = false;

        if (triggerCollider != null)
        {
            triggerCollider.enabled = true;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (used || !other.CompareTag("Player"))
        {
            return;
        }

        used = true;

        if (triggerCollider != null)
        {
            triggerCollider.enabled = false;
        }

        if (room == null)
        {
            room = GetComponentInParent<BossRoomController>();
        }

        if (room != null)
        {
            room.BeginBossFight();
        }
    }
}
