/*
 * Makes the camera follow a target smoothly, slides letterbox bars in and out, and shakes the
 * view. Each frame, Update first checks a one-shot trigger that toggles cinematic mode. Toggling
 * starts coroutines that ease yOffset and move both bars. Update then damps the camera toward the
 * target plus yOffset and stores the result in ogPos. ShakeCamera jitters around ogPos, so it
 * depends on Update having run with a target set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraSystem : MonoBehaviour
{
    public Transform target;

    public float smoothTime = 0.15f;
    public float yOffset = 2f;
    /// <summary>
    /// SmoothDamp reads and updates this through ref, so it must persist between frames.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Cleared after one toggle. Firing it again while tweens are running starts new coroutines
    /// alongside the old ones.
    /// </summary>
    public bool cinematicTrigger;
    [SerializeField]
    private AnimationCurve animationCurve;
    [SerializeField]
    private Transform bottomBar;
    [SerializeField]
    private Transform topBar;

    [SerializeField]
    private float shakePower, shakeDuration;
    private Vector2 clampMin, clampMax;

    private Vector3 ogPos;
    private bool cinematic;

    private void Awake()
    {
        // Unity ignores targetFrameRate while vSync is on, so vSync is turned off first.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        if (target == null)
        {
            return;
        }
    }

    void Update()
    {
        if (cinematicTrigger)
        {
            cinematic = !cinematic;
            if(cinematic)
            {
                // Entering cinematic mode moves each bar inward by its BoxCollider2D height: the
                // top bar down and the bottom bar up.
                float barTargetY = topBar.localPosition.y - topBar.GetComponent<BoxCollider2D>().bounds.size.y;
                float barTargetY2 = bottomBar.localPosition.y + bottomBar.GetComponent<BoxCollider2D>().bounds.size.y;
                // Eases yOffset to 1.325 here, and back to 3 when leaving cinematic mode.
                StartCoroutine(ChangeOffset(1.325f, animationCurve, 0.65f));

                StartCoroutine(Tween(topBar, barTargetY, animationCurve, 0.6f));
                StartCoroutine(Tween(bottomBar, barTargetY2, animationCurve, 0.6f));
            }
            else
            {
                float barTargetY = topBar.localPosition.y + topBar.GetComponent<BoxCollider2D>().bounds.size.y;
                float barTargetY2 = bottomBar.localPosition.y - bottomBar.GetComponent<BoxCollider2D>().bounds.size.y;
                StartCoroutine(ChangeOffset(3f, animationCurve, 0.65f));

                StartCoroutine(Tween(topBar, barTargetY, animationCurve, 0.6f));
                StartCoroutine(Tween(bottomBar, barTargetY2, animationCurve, 0.6f));
            }

            cinematicTrigger = false;
        }

        if (target != null)
        {
            Vector3 targetPosition = new Vector3(target.position.x, target.position.y + yOffset, transform.position.z);
            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime);

            ogPos = transform.position;
        }
    }

    public IEnumerator ShakeCamera()
    {
        float shakeAmount = shakePower;
        float shakeTimer = shakeDuration;
        while(shakeTimer > 0)
        {
            // The camera resets to the base position each frame, so random offsets never add up.
            transform.position = ogPos;
            Vector2 shakePos = Random.insideUnitCircle * shakeAmount;
            transform.position = new Vector3(transform.position.x + shakePos.x, transform.position.y + shakePos.y, transform.position.z);
            shakeTimer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        transform.position = ogPos;
    }

    IEnumerator ChangeOffset(float offset, AnimationCurve curve, float time)
    {
        float startTime = Time.time;
        float timeDelta = 0;
        while (timeDelta < 1)
        {
            // Elapsed time is normalised against the duration and capped at 1. For example, 0.325s
            // of a 0.65s run gives 0.5, and the loop ends on the frame that reaches 1.
            timeDelta = Time.time - startTime;
            if (timeDelta < time)
            {
                timeDelta /= time;
            }
            else
            {
                timeDelta = 1;
            }
            float evaluate = curve.Evaluate(timeDelta);
            // Each step blends from the current yOffset, not the starting one, so the easing
            // compounds. From 3 toward 1.325 with evaluate 0.5, it gives 2.1625.
            float end = (offset - yOffset) * evaluate + yOffset;
            yOffset = end;

            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator Tween(Transform obj, float yCoord, AnimationCurve curve, float time)
    {
        float startTime = Time.time;
        float timeDelta = 0;
        Vector3 destination = new Vector3(obj.transform.localPosition.x, yCoord, obj.transform.localPosition.z);
        while (timeDelta < 1)
        {
            timeDelta = Time.time - startTime;
            if (timeDelta < time)
            {
                timeDelta /= time;
            }
            else
            {
                timeDelta = 1;
            }
            float evaluate = curve.Evaluate(timeDelta);
            // Blends from the object's current position each frame, the same way ChangeOffset
            // blends yOffset.
            float moveX = (destination.x - obj.localPosition.x) * evaluate + obj.localPosition.x;
            float moveY = (destination.y - obj.localPosition.y) * evaluate + obj.localPosition.y;
            Vector3 move = new Vector3(moveX, moveY, destination.z);
            obj.localPosition = move;

            yield return new WaitForEndOfFrame();
        }
    }
}
