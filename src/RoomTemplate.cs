/*
 * Exposes the room prefab's inspector-set DoorMask as a read-only property.
 */
using UnityEngine;

public class RoomTemplate : MonoBehaviour
{
    [SerializeField]
    private DoorMask doors;

    public DoorMask Doors
    {
        get
        {
            return doors;
        }
    }
}
