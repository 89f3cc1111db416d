/*
 * Runs one room. When the player enters its trigger, the room registers with StageManager, the
 * camera moves, and the first entry closes the doors and spawns enemies. When the EnemySpawner
 * raises AllEnemiesDefeated, or if there is no spawner, ClearRoom opens the doors, spawns the
 * reward and reports the clear. Leaving the trigger hides the doors after doorHideDelay, and
 * re-entering cancels that timer. The roomStarted and roomCleared flags make starting and clearing
 * happen once each. ConfigureCombat and ConfigureReward forward zone settings to the child
 * spawners.
 */
using System.Collections;
using UnityEngine;

public class RoomController : MonoBehaviour
{
    [Header("Doors")]
    [SerializeField]
    private DoorController[] doors;

    [Header("Enemies")]
    [SerializeField]
    private EnemySpawner enemySpawner;

    [Header("Reward")]
    [SerializeField]
    private RewardSpawner rewardSpawner;

    [SerializeField]
    private Transform rewardPoint;
    /// <summary>
    /// Target passed to CamController.MoveTo on entry; camPoint below serves only the spawn
    /// positions.
    /// </summary>
    [Header("Camera")]
    [SerializeField]
    private Transform cameraPoint;
    [SerializeField]
    private Transform camPoint;
    private StageManager stageManager;
    private bool roomStarted;
    private bool roomCleared;
    private CamController cameraController;
    /// <summary>
    /// Falls back to the room's own origin when camPoint is unset; PlayerSpawnPosition uses the
    /// same rule.
    /// </summary>
    public Vector3 PortalSpawnPosition
    {
        get
        {
            if (camPoint != null)
                return camPoint.position;

            return transform.position;
        }
    }

    public Vector3 PlayerSpawnPosition
    {
        get
        {
            if (camPoint != null)
                return camPoint.position;

            return transform.position;
        }
    }
    /// <summary>
    /// Subscribes ClearRoom to the spawner's event here; OnDestroy removes it.
    /// </summary>
    private void Awake()
    {
        cameraController =
            FindFirstObjectByType<CamController>();
        stageManager =
            FindFirstObjectByType<StageManager>();
        if (rewardSpawner == null)
        {
            rewardSpawner =
                GetComponentInChildren<RewardSpawner>(true);
        }

        if (rewardSpawner == null)
        {
            Debug.LogError(
                $"{name}: RewardSpawner НЕ НАЙДЕН!"
            );
        }

        if (enemySpawner != null)
        {
            enemySpawner.AllEnemiesDefeated +=
                ClearRoom;
        }
    }
    /// <summary>
    /// Lets the starting room begin combat without a trigger entry; it does nothing if the room has
    /// already started or been cleared.
    /// </summary>
    public void StartAsFirstRoom()
    {
        if (roomStarted || roomCleared)
            return;

        StartRoom();
    }
    /// <summary>
    /// Registration and the camera move happen on every entry, while combat starts only on the
    /// first.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (stageManager != null)
        {
            stageManager.SetCurrentRoom(this);
        }
        // Cancels a pending hide so that quickly re-entering keeps the doors visible.
        if (hideDoorsCoroutine != null)
        {
            StopCoroutine(hideDoorsCoroutine);
            hideDoorsCoroutine = null;
        }
        PlayerMovement playerMovement =
            other.GetComponentInParent<PlayerMovement>();

        if (cameraController != null && cameraPoint != null)
        {
            cameraController.MoveTo(cameraPoint, playerMovement);
        }
        // A cleared room reopens its doors on each entry, bringing back doors hidden on exit.
        if (roomCleared)
        {
            SetDoors(false);
            return;
        }

        if (!roomStarted)
        {
            StartRoom();
        }
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        // StartCoroutine cannot run on an inactive object, so the exit is ignored while the room
        // is disabled.
        if (!isActiveAndEnabled ||
            !gameObject.activeInHierarchy)
        {
            return;
        }

        // Restarts the delay so only the latest exit hides the doors.
        if (hideDoorsCoroutine != null)
        {
            StopCoroutine(hideDoorsCoroutine);
        }

        hideDoorsCoroutine =
            StartCoroutine(HideDoorsDelayed());
    }

    /// <summary>
    /// Finds and subscribes to a child EnemySpawner if none was set. Once found, later calls skip
    /// the subscription, so ClearRoom is never subscribed twice.
    /// </summary>
    public void ConfigureCombat(
        int zone,
        int budget
    )
    {
        if (enemySpawner == null)
        {
            enemySpawner =
                GetComponentInChildren<EnemySpawner>(true);

            if (enemySpawner != null)
            {
                enemySpawner.AllEnemiesDefeated +=
                    ClearRoom;
            }
        }

        if (enemySpawner == null)
        {
            Debug.LogError(
                $"{name}: EnemySpawner не найден!"
            );

            return;
        }

        enemySpawner.Configure(
            zone,
            budget
        );
    }

    /// <summary>
    /// The handle is cleared after hiding so the next exit or entry sees no running coroutine.
    /// </summary>
    private IEnumerator HideDoorsDelayed()
    {
        yield return new WaitForSeconds(
            doorHideDelay
        );

        HideDoors();
        hideDoorsCoroutine = null;
    }

    /// <summary>
    /// With no EnemySpawner, the room clears immediately: the doors reopen and a reward is spawned.
    /// </summary>
    private void StartRoom()
    {
        roomStarted = true;

        // Двери закрываются во время боя.
        SetDoors(true);

        if (enemySpawner != null)
        {
            enemySpawner.SpawnEnemies();
        }
        else
        {
            ClearRoom();
        }
    }
    /// <summary>
    /// ClearRoom is never called, so a safe room spawns no reward and reports no clear.
    /// </summary>
    public void SetAsSafeRoom()
    {
        // Комната считается уже пройденной.
        roomStarted = true;
        roomCleared = true;

        // Двери сразу открыты.
        SetDoors(false);
    }
    /// <summary>
    /// Guards against the defeat event firing more than once.
    /// </summary>
    private void ClearRoom()
    {
        if (roomCleared)
            return;

        roomCleared = true;
        SetDoors(false);

        if (rewardSpawner != null)
        {
            rewardSpawner.SpawnReward();
        }

        if (stageManager != null)
        {
            stageManager.ReportRoomCleared(this);
        }
    }
    /// <summary>
    /// Doors start hidden and reappear as closed or open once the room trigger fires.
    /// </summary>
    public void PrepareRoom()
    {
        // Начинаем со спрятанных дверей.
        // Они появятся только после срабатывания триггера комнаты.
        HideDoors();
    }

    private void HideDoors()
    {
        foreach (DoorController door in doors)
        {
            if (door != null)
                door.Hide();
        }
    }
    /// <summary>
    /// Seconds between the player leaving the trigger and the doors being hidden.
    /// </summary>
    [SerializeField]
    private float doorHideDelay = 0.2f;
    private Coroutine hideDoorsCoroutine;
    /// <summary>
    /// true closes every assigned door, false opens them; null slots are skipped.
    /// </summary>
    private void SetDoors(bool closed)
    {
        foreach (DoorController door in doors)
        {
            if (door == null)
                continue;

            if (closed)
                door.Close();
            else
                door.Open();
        }
    }

    /// <summary>
    /// Forwards to RewardSpawner.Configure, which also re-arms its one-spawn latch.
    /// </summary>
    public void ConfigureReward(
        int zone,
        float chance,
        bool guaranteed,
        RewardSpawner.RewardMode mode
    )
    {
        if (rewardSpawner == null)
        {
            Debug.LogError(
                $"{name}: невозможно настроить награду — RewardSpawner отсутствует!"
            );

            return;
        }

        rewardSpawner.Configure(
            zone,
            chance,
            guaranteed,
            mode
        );
    }
    /// <summary>
    /// Clears the handle so a later entry or exit does not stop a stale coroutine.
    /// </summary>
    private void OnDisable()
    {
        if (hideDoorsCoroutine != null)
        {
            StopCoroutine(hideDoorsCoroutine);
            hideDoorsCoroutine = null;
        }
    }
    /// <summary>
    /// Unsubscribes so the spawner's event no longer calls into a destroyed room.
    /// </summary>
    private void OnDestroy()
    {
        if (enemySpawner != null)
        {
            enemySpawner.AllEnemiesDefeated -=
                ClearRoom;
        }
    }
}
