/*
 * Keeps a set of filter transforms sized to what the camera sees. Their rest scales are captured
 * once in Awake; every LateUpdate, x and y are multiplied by the ratio of the current orthographic
 * size to normalCameraSize.
 */
using UnityEngine;

public class CameraFilterScaler : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera targetCamera;
    [SerializeField] private Transform[] filters;

    [Header("Normal Camera")]
    [SerializeField] private float normalCameraSize = 4f;

    private Vector3[] normalScales;

    public float NormalCameraSize => normalCameraSize;

    void Awake()
    {
        if (targetCamera == null)
        {
            targetCamera = GetComponent<Camera>();
        }

        // Rest scales are indexed in parallel with filters; null entries leave a zero slot that
        // the scaling loop also skips.
        normalScales = new Vector3[filters != null ? filters.Length : 0];

        for (int i = 0; i < normalScales.Length; i++)
        {
            if (filters[i] == null)
            {
                continue;
            }

            normalScales[i] = filters[i].localScale;
        }

        ApplyFilterScale();
    }

    void LateUpdate()
    {
        ApplyFilterScale();
    }

    public void RestoreNormalCamera()
    {
        if (targetCamera == null)
        {
            return;
        }

        targetCamera.orthographicSize = normalCameraSize;
        ApplyFilterScale();
    }

    private void ApplyFilterScale()
    {
        if (targetCamera == null || filters == null || normalCameraSize <= 0f)
        {
            return;
        }

        // For example, an orthographic size of 6 against a normal size of 4 gives 1.5, so a filter
        // with a rest scale of 2 becomes 3; at the normal size the rest scale is kept.
        float sizeScale = targetCamera.orthographicSize / normalCameraSize;

        for (int i = 0; i < filters.Length; i++)
        {
            if (filters[i] == null)
            {
                continue;
            }

            Vector3 normalScale = normalScales[i];

            // The normal camera detail should remain 1:1.
            // The zoomed camera reveals a larger area, so the filter is expanded in world space.
            filters[i].localScale = new Vector3(
                normalScale.x * sizeScale,
                normalScale.y * sizeScale,
                normalScale.z
            );
        }
    }
}
