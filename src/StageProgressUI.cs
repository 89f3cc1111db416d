/*
 * Shows overall stage progress on a slider and recomputes it only when StageManager's zone or
 * stage changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageProgressUI : MonoBehaviour
{
    [SerializeField] private StageManager stageManager;
    [SerializeField] private Slider progressSlider;

    /// <summary>
    /// The values last drawn, which Update compares against to skip frames where nothing changed.
    /// </summary>
    private int lastZone = -1;
    private int lastStage = -1;

    private void Start()
    {
        if (stageManager == null)
            stageManager = FindFirstObjectByType<StageManager>();

        progressSlider.minValue = 0;
        // 15 stages in total: three zones of five stages, as in the formula below.
        progressSlider.maxValue = 15;

        Refresh();
    }

    private void Update()
    {
        if (stageManager == null)
            return;

        if (stageManager.CurrentZone == lastZone &&
            stageManager.CurrentStage == lastStage)
            return;

        Refresh();
    }

    private void Refresh()
    {
        if (stageManager == null)
            return;

        lastZone = stageManager.CurrentZone;
        lastStage = stageManager.CurrentStage;

        // Zones count from 1. Example: zone 2, stage 3 gives (2-1)*5+3 = 8.
        int overallStage = (lastZone - 1) * 5 + lastStage;

        progressSlider.value = overallStage;
    }
}
