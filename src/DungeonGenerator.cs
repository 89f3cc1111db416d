/*
 * Builds a random room layout on a grid. It starts at cell (0,0) and repeatedly grows from a
 * random cell, storing each cell's door bitmask in generatedRooms. SpawnRooms then creates, at
 * each cell's grid position times roomSize, a prefab whose Doors match that mask exactly. It makes
 * the origin room the safe, current room and registers every other room with StageManager as a
 * combat room. A room stops growing once it has 3 doors, and a new cell is added only when its
 * sole existing neighbour is the cell it grows from, so the layout is a tree with no loops.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonGenerator : MonoBehaviour
{
    [Header("Room Prefabs")]
    [SerializeField]
    private RoomTemplate[] roomPrefabs;

    [SerializeField]
    private Vector2 roomSize = new Vector2(20f, 11f);

    private readonly List<RoomController> spawnedRooms = new List<RoomController>();
    /// <summary>
    /// Maps each grid cell to its doors; both sides of every connection get the matching flag.
    /// </summary>
    private readonly Dictionary<Vector2Int, DoorMask> generatedRooms =
        new Dictionary<Vector2Int, DoorMask>();

    private readonly Vector2Int[] directions =
    {
        Vector2Int.up,
        Vector2Int.right,
        Vector2Int.down,
        Vector2Int.left
    };

    public RoomController FirstRoom { get; private set; }

    public void GenerateDungeon(int roomCount)
    {
        // Destroys rooms from any earlier run before the layout is rebuilt.
        ClearDungeon();
        generatedRooms.Clear();

        Vector2Int start = Vector2Int.zero;

        generatedRooms.Add(start, DoorMask.None);

        List<Vector2Int> candidates = new List<Vector2Int>
        {
            start
        };

        // A roomCount of 1 or less leaves only the start room, whose mask is None, so a prefab
        // with no doors is then required.
        while (generatedRooms.Count < roomCount)
        {
            if (candidates.Count == 0)
            {
                Debug.LogError("Не осталось мест для генерации комнат!");
                break;
            }

            Vector2Int current =
                candidates[Random.Range(0, candidates.Count)];

            List<Vector2Int> freeDirections =
                GetFreeDirections(current);

            if (freeDirections.Count == 0)
            {
                // Cells that can no longer grow are removed, so the loop ends once every cell is
                // exhausted.
                candidates.Remove(current);
                continue;
            }

            Vector2Int direction =
                freeDirections[Random.Range(0, freeDirections.Count)];

            Vector2Int nextRoom = current + direction;

            DoorMask currentDoor =
                DirectionToDoor(direction);

            DoorMask oppositeDoor =
                GetOppositeDoor(currentDoor);

            // Both sides get a door. For example, growing right from (0,0) adds Right to (0,0) and
            // creates (1,0) with Left.
            generatedRooms[current] |= currentDoor;

            generatedRooms.Add(nextRoom, oppositeDoor);

            candidates.Add(nextRoom);
        }

        SpawnRooms();
    }

    private void SpawnRooms()
    {
        spawnedRooms.Clear();
        FirstRoom = null;

        foreach (var room in generatedRooms)
        {
            RoomTemplate prefab =
                GetRandomPrefab(room.Value);

            if (prefab == null)
            {
                Debug.LogError(
                    $"КРИТИЧЕСКАЯ ОШИБКА: нет prefab для комнаты " +
                    $"{room.Key} с дверями {room.Value}"
                );

                // Stops the whole spawn. Rooms already created stay in the scene, and StageManager
                // is not updated.
                return;
            }

            // For example, cell (2,-1) with a room size of 20×11 is placed at (40,-11,0).
            Vector3 worldPosition =
                new Vector3(
                    room.Key.x * roomSize.x,
                    room.Key.y * roomSize.y,
                    0f
                );

            GameObject spawned =
                Instantiate(
                    prefab.gameObject,
                    worldPosition,
                    Quaternion.identity
                );

            RoomController roomController =
                spawned.GetComponent<RoomController>();

            // An instance without RoomController stays in the scene but is not tracked or
            // registered.
            if (roomController == null)
                continue;

            roomController.PrepareRoom();

            spawnedRooms.Add(roomController);

            // The first room is chosen by its key, not by order, because dictionary enumeration
            // order is not relied on.
            if (room.Key == Vector2Int.zero)
            {
                FirstRoom = roomController;
            }
        }

        StageManager stageManager =
            Object.FindFirstObjectByType<StageManager>();

        if (stageManager == null)
        {
            Debug.LogError("StageManager не найден!");
            return;
        }

        // Earlier registrations are cleared before this layout's rooms are added.
        stageManager.ResetStageRooms();

        foreach (RoomController room in spawnedRooms)
        {
            if (room == FirstRoom)
            {
                room.SetAsSafeRoom();

                stageManager.SetCurrentRoom(room);

                continue;
            }

            stageManager.RegisterCombatRoom(room);
        }
    }

    public void ClearDungeon()
    {
        foreach (RoomController room in spawnedRooms)
        {
            if (room != null)
            {
                Destroy(room.gameObject);
            }
        }

        spawnedRooms.Clear();
        generatedRooms.Clear();

        FirstRoom = null;
    }

    private List<Vector2Int> GetFreeDirections(Vector2Int position)
    {
        List<Vector2Int> result = new List<Vector2Int>();

        // At 3 doors a room stops growing.
        if (CountDoors(generatedRooms[position]) >= 3)
            return result;

        foreach (Vector2Int direction in directions)
        {
            Vector2Int nextRoom = position + direction;

            if (generatedRooms.ContainsKey(nextRoom))
                continue;

            // The new cell always has the current cell as a neighbour, so a count of 1 or less
            // means the current cell is its only neighbour.
            if (CountGeneratedNeighbours(nextRoom) <= 1)
            {
                result.Add(direction);
            }
        }

        return result;
    }

    private int CountDoors(DoorMask mask)
    {
        int count = 0;

        if ((mask & DoorMask.Top) != 0) count++;
        if ((mask & DoorMask.Right) != 0) count++;
        if ((mask & DoorMask.Bottom) != 0) count++;
        if ((mask & DoorMask.Left) != 0) count++;

        return count;
    }

    private int CountGeneratedNeighbours(Vector2Int position)
    {
        int count = 0;

        foreach (Vector2Int direction in directions)
        {
            if (generatedRooms.ContainsKey(position + direction))
            {
                count++;
            }
        }

        return count;
    }

    private RoomTemplate GetRandomPrefab(DoorMask requiredDoors)
    {
        List<RoomTemplate> valid = new List<RoomTemplate>();

        foreach (RoomTemplate prefab in roomPrefabs)
        {
            if (prefab == null)
                continue;

            // Only an exact mask match counts, so each door combination the generator produces
            // needs its own prefab.
            if (prefab.Doors == requiredDoors)
            {
                valid.Add(prefab);
            }
        }

        if (valid.Count == 0)
            return null;

        return valid[Random.Range(0, valid.Count)];
    }

    private DoorMask DirectionToDoor(Vector2Int direction)
    {
        if (direction == Vector2Int.up)
            return DoorMask.Top;

        if (direction == Vector2Int.right)
            return DoorMask.Right;

        if (direction == Vector2Int.down)
            return DoorMask.Bottom;

        // Any direction that is not up, right or down maps to Left.
        return DoorMask.Left;
    }

    private DoorMask GetOppositeDoor(DoorMask door)
    {
        return door switch
        {
            DoorMask.Top => DoorMask.Bottom,
            DoorMask.Right => DoorMask.Left,
            DoorMask.Bottom => DoorMask.Top,
            DoorMask.Left => DoorMask.Right,
            _ => DoorMask.None
        };
    }
}
