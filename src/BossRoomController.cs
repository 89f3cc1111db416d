/*
 * Runs one boss room from setup to reward. PrepareBossRoom stores the zone and player, resets the
 * flags, places the player, snaps the camera to its entry view and keeps the boss active but idle.
 * BeginBossFight switches the music, moves and zooms the camera, turns the boss fight on after a
 * short delay, and starts a per-frame watcher. When the watcher sees the boss object gone,
 * HandleBossDefeated spawns a reward and portal, or the final instruction prefab in zone 3 and
 * above. PrepareBossRoom must run before BeginBossFight so that zone and player are set; the two
 * flags stop a fight from starting or finishing twice.
 */
using System.Collections;
using UnityEngine;

public class BossRoomController : MonoBehaviour
{
    [Header("Player / Camera")]
    [SerializeField] private Transform playerSpawnPoint;
    [SerializeField] private Transform entryCamPoint;
    [SerializeField] private Transform bossCamPoint;

    [Header("Camera Size")]
    [SerializeField] private float entryCameraSize = 5f;
    [SerializeField] private float bossCameraSize = 7.5f;
    [SerializeField] private float cameraSizeChangeTime = 0.35f;
    [SerializeField] private float bossStartDelay = 0.15f;

    [Header("Boss")]
    [SerializeField] private GameObject bossObject;
    [SerializeField] private BossFightTrigger bossTrigger;

    [Header("Reward / Portal")]
    [SerializeField] private RewardSpawner rewardSpawner;
    [SerializeField] private Transform rewardPoint;
    [SerializeField] private Transform portalPoint;
    [Tooltip("Only used for Zone 3. Human Instruction prefab.")]
    [SerializeField] private GameObject finalHumanInstructionPrefab;

    private MusicManager musicManager;
    private StageManager stageManager;
    private CamController cameraController;
    private Camera mainCamera;
    private PlayerMovement player;
    private IBossFightController bossFightController;

    private int zone;
    private bool fightStarted;
    private bool bossDefeated;

    /// <summary>
    /// Falls back from the portal point to the reward point and then to this room's own position,
    /// so a position is returned even when neither point is assigned.
    /// </summary>
    public Vector3 PortalSpawnPosition
    {
        get
        {
            if (portalPoint != null) return portalPoint.position;
            if (rewardPoint != null) return rewardPoint.position;

            return transform.position;
        }
    }

    private void Awake()
    {
        // These scene lookups may return null, and every later use checks for that before calling
        // into them.
        musicManager = FindFirstObjectByType<MusicManager>();
        stageManager = FindFirstObjectByType<StageManager>();
        cameraController = FindFirstObjectByType<CamController>();
        mainCamera = Camera.main;

        if (rewardSpawner == null)
        {
            // Passing true includes inactive children, so the spawner is found even when it starts
            // disabled.
            rewardSpawner = GetComponentInChildren<RewardSpawner>(true);
        }

        if (bossTrigger == null)
        {
            bossTrigger = GetComponentInChildren<BossFightTrigger>(true);
        }

        FindBossController();
    }

    public void PrepareBossRoom(int currentZone, PlayerMovement playerMovement)
    {
        zone = currentZone;
        player = playerMovement;
        // Clearing both flags lets a prepared room run a new fight, because BeginBossFight refuses
        // to start while either flag is set.
        fightStarted = false;
        bossDefeated = false;

        if (rewardSpawner != null && rewardPoint != null)
        {
            rewardSpawner.SetRewardPoint(rewardPoint);
        }

        if (bossTrigger != null)
        {
            bossTrigger.Configure(this);
            bossTrigger.ResetTrigger();
        }

        if (bossObject != null)
        {
            // The boss object is turned on here, but SetBossFightActive(false) below keeps it idle
            // until BeginBossFight.
            bossObject.SetActive(true);
        }

        FindBossController();
        SetBossFightActive(false);

        // Only a boss that has BoarBossController receives the arena centre; other boss types skip
        // this step.
        BoarBossController boar = bossObject != null
            ? bossObject.GetComponent<BoarBossController>()
            : null;

        if (boar != null && bossCamPoint != null)
        {
            boar.SetArenaCenter(bossCamPoint);
        }

        if (player != null && playerSpawnPoint != null)
        {
            player.transform.position = playerSpawnPoint.position;
        }

        // Camera.main is looked up again in case it was null when Awake ran.
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        if (mainCamera != null)
        {
            // The entry size is set at once, with no tween; the animated change happens only when
            // the fight begins.
            mainCamera.orthographicSize = entryCameraSize;
        }

        if (cameraController != null && entryCamPoint != null && player != null)
        {
            cameraController.MoveTo(entryCamPoint, player);
        }
    }

    public void BeginBossFight()
    {
        if (fightStarted || bossDefeated)
        {
            return;
        }

        fightStarted = true;

        if (musicManager != null)
        {
            musicManager.PlayBoss();
        }

        // The music switches at once; the camera move, delay and activation run over the following
        // frames in the coroutine.
        StartCoroutine(BeginBossFightRoutine());
    }

    private IEnumerator BeginBossFightRoutine()
    {
        if (player != null)
        {
            player.SetMovementEnabled(false);
        }

        if (cameraController != null && bossCamPoint != null && player != null)
        {
            cameraController.MoveTo(bossCamPoint, player);
        }

        if (mainCamera != null)
        {
            // Waits for the whole zoom. With the defaults the size goes from 5 to 7.5 over 0.35
            // seconds.
            yield return ChangeCameraSize(bossCameraSize);
        }

        // Movement is disabled again after the zoom, so it stays locked through the start delay
        // even if something re-enabled it during the zoom.
        if (player != null)
        {
            player.SetMovementEnabled(false);
        }

        if (bossStartDelay > 0f)
        {
            yield return new WaitForSeconds(bossStartDelay);
        }

        // The boss becomes active before the player can move again, and the death watcher starts
        // at the same moment.
        SetBossFightActive(true);
        StartCoroutine(WatchBossDeath());

        if (player != null)
        {
            player.SetMovementEnabled(true);
        }
    }

    private IEnumerator WatchBossDeath()
    {
        // Checks once per frame. The loop ends when the fight is no longer running, when defeat is
        // already set, or when the boss object is destroyed or missing.
        while (fightStarted && !bossDefeated && bossObject != null)
        {
            yield return null;
        }

        // Useful if something destroys bossObject in custom boss behaviour.
        if (!bossDefeated && bossObject == null)
        {
            HandleBossDefeated();
        }
    }

    private void HandleBossDefeated()
    {
        // Makes defeat handling run at most once per fight.
        if (bossDefeated)
        {
            return;
        }

        bossDefeated = true;
        fightStarted = false;

        StartCoroutine(FinishBossFightRoutine());
    }

    private IEnumerator FinishBossFightRoutine()
    {
        Debug.Log($"BOSS DEFEATED | Zone {zone}");

        // Zones below 3 get a boss reward for the next zone plus a portal; for example zone 2
        // calls SpawnBossReward(3). Zone 3 and above get the final instruction prefab instead.
        if (zone < 3)
        {
            if (rewardSpawner != null)
            {
                rewardSpawner.SpawnBossReward(zone + 1);
            }

            if (stageManager != null)
            {
                stageManager.SpawnBossPortal(PortalSpawnPosition);
            }
        }
        else
        {
            if (finalHumanInstructionPrefab != null && rewardPoint != null)
            {
                // The instance is parented to rewardPoint, so it follows that transform and is
                // destroyed along with it.
                Instantiate(
                    finalHumanInstructionPrefab,
                    rewardPoint.position,
                    Quaternion.identity,
                    rewardPoint
                );
            }
            else
            {
                Debug.LogWarning("Final Human Instruction prefab is not assigned.");
            }
        }

        yield break;
    }

    private void FindBossController()
    {
        bossFightController = null;

        if (bossObject == null)
        {
            return;
        }

        // The first component that implements IBossFightController, in component order, becomes
        // the controller; any others are ignored.
        MonoBehaviour[] behaviours = bossObject.GetComponents<MonoBehaviour>();

        for (int i = 0; i < behaviours.Length; i++)
        {
            IBossFightController controller = behaviours[i] as IBossFightController;

            if (controller != null)
            {
                bossFightController = controller;
                return;
            }
        }
    }

    private void SetBossFightActive(bool active)
    {
        // Searches again if no controller was cached, for example when Awake found none.
        if (bossFightController == null)
        {
            FindBossController();
        }

        if (bossFightController != null)
        {
            bossFightController.SetFightActive(active);
        }
    }

    private IEnumerator ChangeCameraSize(float targetSize)
    {
        if (mainCamera == null)
        {
            yield break;
        }

        // The tween starts from the current size, so it also works when the size differs from
        // entryCameraSize.
        float startSize = mainCamera.orthographicSize;

        // A zero or negative duration would divide by zero below, so the size is set directly.
        if (cameraSizeChangeTime <= 0f)
        {
            mainCamera.orthographicSize = targetSize;
            yield break;
        }

        float time = 0f;

        while (time < cameraSizeChangeTime)
        {
            time += Time.deltaTime;

            // For example, at time 0.2 of 0.35, t is about 0.571 and the size is 5 + 2.5 × 0.571 ≈
            // 6.43.
            float t = Mathf.Clamp01(time / cameraSizeChangeTime);

            mainCamera.orthographicSize = Mathf.Lerp(startSize, targetSize, t);

            yield return null;
        }

        // The last frame can stop short of t = 1, so the target size is set exactly at the end.
        mainCamera.orthographicSize = targetSize;
    }
}
