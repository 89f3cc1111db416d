/*
 * Shows a door in one of three states: closed, open or hidden, switching its sprite and enabling
 * or disabling its collider to match. Awake records the closed local rotation and position. Open
 * sets a rotation and an offset chosen by direction, measured from that closed pose, and Close
 * restores it, so Awake must run before Open or Close.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
    public enum DoorDirection
    {
        Top,
        Bottom,
        Left,
        Right
    }

    [Header("Direction")]
    [SerializeField] private DoorDirection direction;

    [Header("Sprites")]
    [SerializeField] private Sprite closedSprite;
    [SerializeField] private Sprite openSprite;

    [Header("References")]
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Collider2D doorCollider;

    [Header("Open Offsets")]
    [SerializeField] private Vector2 topOpenOffset;
    [SerializeField] private Vector2 bottomOpenOffset;
    [SerializeField] private Vector2 leftOpenOffset;
    [SerializeField] private Vector2 rightOpenOffset;

    private Quaternion closedRotation;
    private Vector3 closedLocalPosition;

    private void Awake()
    {
        // Captured once, as the closed pose that Close returns to and that Open offsets from.
        closedRotation = transform.localRotation;
        closedLocalPosition = transform.localPosition;
    }

    public void Open()
    {
        spriteRenderer.enabled = true;
        spriteRenderer.sprite = openSprite;
        doorCollider.enabled = false;

        // The rotation replaces the closed rotation instead of adding to it; Bottom uses 0, the
        // same as the fallback.
        transform.localRotation = Quaternion.Euler(0f, 0f, GetOpenRotation());

        Vector2 offset = GetOpenOffset();
        // The offset is added to the stored closed position, not the current one, so calling Open
        // again does not move the door further.
        transform.localPosition = closedLocalPosition + new Vector3(offset.x, offset.y, 0f);
    }

    public void Close()
    {
        spriteRenderer.enabled = true;
        spriteRenderer.sprite = closedSprite;
        doorCollider.enabled = true;

        transform.localRotation = closedRotation;
        transform.localPosition = closedLocalPosition;
    }

    public void Hide()
    {
        // Hide leaves the sprite, rotation and position as they are; both Open and Close turn the
        // renderer back on.
        spriteRenderer.enabled = false;
        doorCollider.enabled = false;
    }

    private float GetOpenRotation()
    {
        return direction switch
        {
            DoorDirection.Right => 90f,
            DoorDirection.Left => -90f,
            DoorDirection.Top => 180f,
            DoorDirection.Bottom => 0f,
            _ => 0f
        };
    }

    private Vector2 GetOpenOffset()
    {
        return direction switch
        {
            DoorDirection.Top => topOpenOffset,
            DoorDirection.Bottom => bottomOpenOffset,
            DoorDirection.Left => leftOpenOffset,
            DoorDirection.Right => rightOpenOffset,
            _ => Vector2.zero
        };
    }
}
