/*
 * Acts as the stage exit. On appearing, the portal grows from zero to its prefab scale with an
 * eased animation and plays a sound. While a Player-tagged collider is inside its 2D trigger it
 * shows a hint, and an E key press then asks StageManager to go to the next stage. A local
 * transitioning flag makes each portal start that transition at most once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

using System.Collections;

public class StagePortal : MonoBehaviour

{

    [Header("UI")]

    [SerializeField] private GameObject interactionHint;
    [Header("Spawn Animation")]
    [SerializeField] private float appearDuration = 0.35f;


    private StageManager stageManager;
    private bool playerInside;
    private bool transitioning;
    private Vector3 targetScale;

    private void Awake()

    {

        stageManager = FindFirstObjectByType<StageManager>();

        if (interactionHint != null)

        {

            interactionHint.SetActive(false);

        }
        // The prefab scale is stored as the animation target before the portal is collapsed to
        // zero.
        targetScale = transform.localScale;

        transform.localScale = Vector3.zero;
    }
    private void Start()
    {
        SFXManager.Instance?.PlayPortalAppear();

        StartCoroutine(AppearRoutine());
    }
    private IEnumerator AppearRoutine()
    {
        float time = 0f;

        while (time < appearDuration)
        {
            // Time.deltaTime does not advance while timeScale is 0, so the animation pauses with
            // the game. SmoothStep eases both ends: at a quarter of the duration the scale is
            // about 16% of the target.
            time += Time.deltaTime;

            float t =
                Mathf.Clamp01(time / appearDuration);

            t = Mathf.SmoothStep(0f, 1f, t);

            transform.localScale =
                Vector3.Lerp(
                    Vector3.zero,
                    targetScale,
                    t);

            yield return null;
        }

        // If appearDuration is 0 or less, the loop is skipped and this line alone restores the
        // full scale.
        transform.localScale = targetScale;
    }



    private void Update()

    {

        if (!playerInside || transitioning)

            return;



        // Keyboard.current is null when no keyboard is present, and input is then ignored.
        if (Keyboard.current == null)

            return;



        if (!Keyboard.current.eKey.wasPressedThisFrame)

            return;



        // The flag is set before anything else, so a second E press during the fade returns early
        // above.
        transitioning = true;

        SFXManager.Instance?.PlayTransition();

        if (stageManager == null)

        {

            stageManager = FindFirstObjectByType<StageManager>();

        }



        stageManager.GoToNextStage();

    }



    private void OnTriggerEnter2D(Collider2D other)

    {

        if (!other.CompareTag("Player"))

            return;



        playerInside = true;



        if (interactionHint != null)

        {

            interactionHint.SetActive(true);

        }

    }



    private void OnTriggerExit2D(Collider2D other)

    {

        if (!other.CompareTag("Player"))

            return;



        playerInside = false;



        if (interactionHint != null)

        {

            interactionHint.SetActive(false);

        }

    }



    private void OnDisable()

    {

        // Disabling resets the portal's state, so after being enabled again it starts with no
        // player inside and the hint hidden.
        playerInside = false;



        if (interactionHint != null)

        {

            interactionHint.SetActive(false);

        }

    }

}
