/*
 * Drives the run through zones and stages. Stages 1 to 4 of a zone generate a dungeon whose room
 * count grows with the stage, and stage 5 instantiates that zone's boss room. Start resumes at the
 * saved checkpoint zone and calls StartCurrentStage, which saves the checkpoint, updates music,
 * tutorial and background, then builds the stage. RegisterCombatRoom fills combatRooms and
 * ReportRoomCleared counts clears; once every registered room is cleared, a portal appears.
 * GoToNextStage fades out, tears down the stage, advances the stage or zone, and builds the next
 * one. combatRooms, clearedRooms, currentRoom and the portal fields hold the per-stage state.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;



public class StageManager : MonoBehaviour

{

    [Header("References")]

    [SerializeField] private DungeonGenerator dungeonGenerator;

    [SerializeField] private CameraFilterScaler cameraFilterScaler;

    private Camera mainCamera;



    [Header("Progress")]

    [SerializeField] private int currentZone = 1;

    [SerializeField] private int currentStage = 1;



    [Header("Portal")]

    [SerializeField] private GameObject portalPrefab;



    [Header("Boss Rooms")]

    [SerializeField] private BossRoomController zone1BossRoomPrefab;

    [SerializeField] private BossRoomController zone2BossRoomPrefab;

    [SerializeField] private BossRoomController zone3BossRoomPrefab;

    [SerializeField] private MusicManager musicManager;



    [Header("Transition")]

    [SerializeField] private ScreenFader screenFader;



    [Header("Enemy Budgets")]

    [SerializeField] private int[] zone1EnemyBudgets = { 3, 4, 5, 6, 0 };

    [SerializeField] private int[] zone2EnemyBudgets = { 5, 6, 7, 8, 0 };

    [SerializeField] private int[] zone3EnemyBudgets = { 7, 8, 9, 10, 0 };

    [Header("Tutorial")]

    [SerializeField] private GameObject tutorialPanel;

    /// <summary>
    /// Set the first time the current room in 1-1 is not the first room. From then on both
    /// UpdateTutorial and SetCurrentRoom keep the panel hidden.
    /// </summary>
    private bool tutorialDismissed;



    private readonly List<RoomController> combatRooms = new List<RoomController>();



    private RoomController currentRoom;

    private GameObject currentPortal;

    private BossRoomController currentBossRoom;



    /// <summary>
    /// Counts clear reports for the current stage and is compared with combatRooms.Count to decide
    /// when the portal appears.
    /// </summary>
    private int clearedRooms;

    /// <summary>
    /// Limits each stage to one portal, whether it comes from room clears or from SpawnBossPortal.
    /// ResetStageRooms clears it.
    /// </summary>
    private bool portalSpawned;

    private bool transitioning;

    private const string CheckpointKey = "CHECKPOINT_ZONE";



    public int CurrentZone => currentZone;

    public int CurrentStage => currentStage;

    public static int GetCheckpointZone()

    {

        return PlayerPrefs.GetInt(CheckpointKey, 1);

    }



    public static void ResetCheckpoint()

    {

        PlayerPrefs.SetInt(CheckpointKey, 1);

        PlayerPrefs.Save();
    }



    /// <summary>
    /// Only the first stage of a zone is saved, and only when that zone is higher than the stored
    /// one, so the checkpoint never moves back. Entering 3-1 with 2 stored saves 3, while entering
    /// 2-1 with 3 stored changes nothing.
    /// </summary>
    private void SaveCheckpoint()

    {

        if (currentStage != 1)

            return;



        int savedZone = GetCheckpointZone();



        if (currentZone <= savedZone)

            return;



        PlayerPrefs.SetInt(CheckpointKey, currentZone);

        PlayerPrefs.Save();



        Debug.Log($"CHECKPOINT SAVED: {currentZone}-1");

    }



    private void Awake()

    {

        if (dungeonGenerator == null)

        {

            dungeonGenerator = FindFirstObjectByType<DungeonGenerator>();

        }



        mainCamera = Camera.main;



        if (musicManager == null)

        {

            musicManager = FindFirstObjectByType<MusicManager>();

        }

    }



    private void Start()

    {
        
        // The serialized currentZone and currentStage are overwritten, so a run always begins at
        // stage 1 of the checkpoint zone.
        currentZone = GetCheckpointZone();

        RewardSpawner.ResetOfferedRewards();

        currentStage = 1;

        StartCurrentStage();

    }



    private void StartCurrentStage()

    {
        // The checkpoint is saved before any generation step, so it is stored even if a step below
        // logs an error and returns.
        SaveCheckpoint();
        // The boss stage does not change the track here, so the zone music started earlier keeps
        // playing.
        if (musicManager != null && currentStage != 5)

        {

            musicManager.PlayZone(currentZone);

        }



        UpdateTutorial();

        ApplyZoneBackground();



        if (currentStage == 5)

        {

            StartBossStage();

            return;

        }



        if (dungeonGenerator == null)

        {

            Debug.LogError("DungeonGenerator not found!");

            return;

        }



        int roomCount = GetRoomCount();
        // ConfigureStageCombat and ConfigureStageReward only see rooms already in combatRooms, so
        // rooms must be registered while GenerateDungeon runs.
        Debug.Log($"START {currentZone}-{currentStage} | Rooms: {roomCount}");

        dungeonGenerator.GenerateDungeon(roomCount);

        ConfigureStageCombat();
        ConfigureStageReward();

        MovePlayerToFirstRoom();

    }

    private void UpdateTutorial()
    {
        if (tutorialPanel == null)
            return;

        bool show = currentZone == 1
                 && currentStage == 1
                 && !tutorialDismissed;

        tutorialPanel.SetActive(show);
    }

    private void ApplyZoneBackground()

    {

        if (mainCamera == null)

        {

            mainCamera = Camera.main;

        }



        if (mainCamera == null)

            return;



        Color color;



        // Zones outside 1 to 3 use the same colour as zone 1.
        switch (currentZone)

        {

            case 1:

                if (ColorUtility.TryParseHtmlString("#0E762E", out color))

                {

                    mainCamera.backgroundColor = color;

                }

                break;



            case 2:

                if (ColorUtility.TryParseHtmlString("#B40900", out color))

                {

                    mainCamera.backgroundColor = color;

                }

                break;



            case 3:

                if (ColorUtility.TryParseHtmlString("#160E76", out color))

                {

                    mainCamera.backgroundColor = color;

                }

                break;



            default:

                if (ColorUtility.TryParseHtmlString("#0E762E", out color))

                {

                    mainCamera.backgroundColor = color;

                }

                break;

        }

    }



    private void ConfigureStageCombat()

    {

        int budget = GetCurrentEnemyBudget();



        foreach (RoomController room in combatRooms)

        {

            if (room == null)

                continue;



            room.ConfigureCombat(currentZone, budget);

        }



        Debug.Log(
            "ENEMY CONFIG | " +
            $"Zone={currentZone} | " +
            $"Stage={currentStage} | " +
            $"Budget={budget}");

    }



    private int GetCurrentEnemyBudget()

    {

        int[] budgets;



        switch (currentZone)

        {

            case 1:
                budgets = zone1EnemyBudgets;
                break;



            case 2:
                budgets = zone2EnemyBudgets;
                break;



            case 3:
                budgets = zone3EnemyBudgets;
                break;



            default:
                budgets = zone1EnemyBudgets;
                break;
        }



        // Clamping makes a stage below 1 read the first entry and a stage past the end read the
        // last. With the default arrays, 2-3 reads zone2EnemyBudgets[2], which is 7.
        int index = Mathf.Clamp(currentStage - 1, 0, budgets.Length - 1);

        return budgets[index];

    }



    private void StartBossStage()

    {

        // Clears the previous stage's room list and portal state. No combat rooms are registered
        // here, so the portal for this stage can only come through SpawnBossPortal.
        ResetStageRooms();



        BossRoomController bossPrefab = GetBossRoomPrefab();



        if (bossPrefab == null)

        {

            Debug.LogError($"Boss Room prefab is not assigned for Zone {currentZone}!");

            return;

        }



        // The boss room is placed at the world origin and kept in currentBossRoom so
        // NextStageRoutine can destroy it.
        currentBossRoom = Instantiate(

            bossPrefab,

            Vector3.zero,

            Quaternion.identity);



        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();

        if (player == null)

        {

            Debug.LogError("PlayerMovement not found!");

            return;

        }



        Debug.Log($"START BOSS {currentZone}-5");



        currentBossRoom.PrepareBossRoom(currentZone, player);

    }



    private BossRoomController GetBossRoomPrefab()

    {

        // Zones above 3 get null, which StartBossStage logs as an error.
        return currentZone switch

        {

            1 => zone1BossRoomPrefab,

            2 => zone2BossRoomPrefab,

            3 => zone3BossRoomPrefab,

            _ => null

        };

    }



    private int GetRoomCount()

    {

        // Stages 1 to 4 get one more room than their number, from 2 up to 5; any other value gets
        // 1.
        return currentStage switch

        {

            1 => 2,

            2 => 3,

            3 => 4,

            4 => 5,

            _ => 1

        };

    }

    private void ConfigureStageReward()

    {
        // With no registered rooms, neither a reward room nor a heal room is chosen.
        if (combatRooms.Count == 0)
            return;

        // reset semua room
        foreach (RoomController room in combatRooms)
        {
            if (room == null)
                continue;

            room.ConfigureReward(currentZone, 0f, false, RewardSpawner.RewardMode.Random);
        }

        // pilih reward room random
        RoomController rewardRoom =
            combatRooms[Random.Range(0, combatRooms.Count)];

        RewardSpawner.RewardMode rewardMode;

        // Stage 1 forces an origami reward and stage 3 a weapon; stages 2 and 4 use the random
        // mode.
        if (currentStage == 1)
            rewardMode = RewardSpawner.RewardMode.ForceOrigami;
        else if (currentStage == 3)
            rewardMode = RewardSpawner.RewardMode.ForceWeapon;
        else
            rewardMode = RewardSpawner.RewardMode.Random;

        rewardRoom.ConfigureReward(currentZone, 1f, true, rewardMode);

        Debug.Log($"REWARD ROOM | {rewardRoom.name} | {currentZone}-{currentStage} | {rewardMode}");

        // A heal room needs a second room. Candidates exclude the reward room and null entries, so
        // the heal room is never the reward room.
        if (combatRooms.Count <= 1)
            return;

        List<RoomController> healCandidates = new List<RoomController>();

        foreach (RoomController room in combatRooms)
        {
            if (room == null || room == rewardRoom)
                continue;

            healCandidates.Add(room);
        }

        if (healCandidates.Count == 0)
            return;

        RoomController healRoom =
            healCandidates[Random.Range(0, healCandidates.Count)];

        healRoom.ConfigureReward(currentZone, 1f, true, RewardSpawner.RewardMode.ForceHeal);

        Debug.Log($"HEAL ROOM | {healRoom.name} | {currentZone}-{currentStage}");
    }



    private void MovePlayerToFirstRoom()

    {

        if (dungeonGenerator.FirstRoom == null)

        {

            Debug.LogError("FirstRoom not found!");

            return;

        }



        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();



        if (player == null)

        {

            Debug.LogError("PlayerMovement not found!");

            return;

        }



        // The player is moved to the first room's spawn point, and that room becomes current,
        // which the tutorial check and the normal portal position both use.
        player.transform.position = dungeonGenerator.FirstRoom.PlayerSpawnPosition;

        SetCurrentRoom(dungeonGenerator.FirstRoom);

    }



    public void ResetStageRooms()

    {

        combatRooms.Clear();



        currentRoom = null;

        clearedRooms = 0;

        portalSpawned = false;



        if (currentPortal != null)

        {

            Destroy(currentPortal);

            currentPortal = null;

        }

    }



    public void RegisterCombatRoom(RoomController room)

    {

        // Null and repeated registrations are ignored, so each room counts once toward the clear
        // total.
        if (room == null || combatRooms.Contains(room))

            return;



        combatRooms.Add(room);

    }



    public void SetCurrentRoom(RoomController room)

    {

        currentRoom = room;
        if (tutorialDismissed)
            return;

        // The checks above limit this to stage 1-1 while the tutorial is still open. Moving into
        // any room other than the first one closes it for good.
        if (currentZone != 1 || currentStage != 1)
            return;

        if (dungeonGenerator == null ||
            dungeonGenerator.FirstRoom == null)

            return;

        if (room != dungeonGenerator.FirstRoom)

        {

            tutorialDismissed = true;

            if (tutorialPanel != null)

            {

                tutorialPanel.SetActive(false);

            }

        }
    }



    public void ReportRoomCleared(RoomController room)

    {

        // Reports from rooms not in this stage's list are ignored. Each accepted report adds one,
        // so with 3 rooms the third report opens the portal.
        if (room == null || !combatRooms.Contains(room))

            return;



        clearedRooms++;



        Debug.Log($"Rooms cleared: {clearedRooms}/{combatRooms.Count}");



        if (clearedRooms >= combatRooms.Count)

        {

            SpawnNormalStagePortal();

        }

    }



    private void SpawnNormalStagePortal()

    {

        // The normal portal appears in whichever room was last passed to SetCurrentRoom when the
        // final clear is reported.
        if (currentRoom == null)

        {

            Debug.LogError("StageManager does not know current room!");

            return;

        }



        SpawnPortalAt(currentRoom.PortalSpawnPosition);

    }



    public void SpawnBossPortal(Vector3 position)

    {

        SpawnPortalAt(position);

    }



    private void SpawnPortalAt(Vector3 position)

    {

        if (portalSpawned)

            return;



        if (portalPrefab == null)

        {

            Debug.LogError("Portal Prefab is not assigned!");

            return;

        }



        // The flag is set only after the prefab check, so a missing prefab does not block a later
        // attempt.
        portalSpawned = true;



        currentPortal = Instantiate(

            portalPrefab,

            position,

            Quaternion.identity);

    }



    public void GoToNextStage()

    {

        // While a transition runs, further calls return here, so two NextStageRoutine coroutines
        // never overlap.
        if (transitioning)

            return;



        StartCoroutine(NextStageRoutine());

    }



    private IEnumerator NextStageRoutine()

    {

        transitioning = true;



        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();



        if (player != null)

        {

            // Movement stays off until the fade-in finishes, so the player cannot act while the
            // stage is rebuilt.
            player.SetMovementEnabled(false);

        }



        if (screenFader != null)

        {

            yield return screenFader.FadeOut();

        }



        if (cameraFilterScaler != null)

        {

            cameraFilterScaler.RestoreNormalCamera();

        }



        if (currentPortal != null)

        {

            Destroy(currentPortal);

            currentPortal = null;

        }



        currentStage++;



        // After the boss stage the zone advances, so 1-5 becomes 2-1. The zone has no upper limit
        // here, and zones above 3 have no boss prefab.
        if (currentStage > 5)

        {

            currentStage = 1;

            currentZone++;

        }



        Debug.Log($"NEXT STAGE: {currentZone}-{currentStage}");



        if (dungeonGenerator != null)

        {

            dungeonGenerator.ClearDungeon();

        }



        if (currentBossRoom != null)

        {

            Destroy(currentBossRoom.gameObject);

            currentBossRoom = null;

        }



        // Destroy takes effect at the end of the frame, so this wait removes the old stage's
        // objects before the new dungeon is generated.
        yield return null;



        StartCurrentStage();



        // This wait gives the new stage one frame to set itself up before it fades into view.
        yield return null;



        if (screenFader != null)

        {

            yield return screenFader.FadeIn();

        }



        if (player != null)

        {

            player.SetMovementEnabled(true);

        }



        transitioning = false;

    }

}
