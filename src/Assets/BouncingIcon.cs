/*
 * Drifts a UI icon around inside its parent rect, reflecting off the edges, while a coroutine
 * gently pulses its scale. The first pointer down sets a shared click flag that freezes movement
 * and ends the pulse, plays a sound, and then branches on the icon type. A FakeAuthor icon flies
 * away from the click point, shrinks and deactivates itself. A FunctionApp icon plays a short
 * press animation, hides the other icons under the same parent and hands its target panel to
 * LoadingManager. ResetIconState restores the cached rest pose and restarts the pulse.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;

// 这个脚本会让图标在指定矩形范围内微微移动，并在每一帧检测是否碰到了边界反弹。
// 另外，它也会处理点击逻辑，要点击后要么被弹飞(FakeAuthor)，要么缩小打开新面板(FunctionApp)。
// 需要挂载到 UI 物体上，并确保这个物体是 Canvas 的子物体。
[RequireComponent(typeof(RectTransform))]
public class BouncingIcon : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Decides what a click does: FakeAuthor runs the fly-away routine, and any other value runs
    /// the press-and-open routine.
    /// </summary>
    public enum IconType
    {
        FunctionApp = 0,
        FakeAuthor = 1,
    }

    /// <summary>
    /// Speed in the parent's anchored units per second; Update scales it by Time.deltaTime so the
    /// drift speed does not depend on frame rate.
    /// </summary>
    [Tooltip("弹跳移动速度")]
    public float moveSpeed = 150f; // 正常缓慢移动的速度
    [Header("设置 (Settings)")]
    public IconType iconType; // 在 Inspector 面板将这一项设置成 FakeAuthor 或 FunctionApp

    /// <summary>
    /// Used only by the fly-away routine, which evaluates scaleDownCurve with t from 0 to about 1,
    /// so the default curve scales the icon from full size down to zero.
    /// </summary>
    [Header("弹飞设置 (FakeAuthor 特有)")]
    public float flyOutDuration = 0.8f;
    public AnimationCurve scaleDownCurve = AnimationCurve.EaseInOut(0, 1, 1, 0); // 缩小曲线

    [Tooltip("如果是 FunctionApp，点击后要跳转到哪个目标界面")]
    public GameObject targetPanelToOpen; // 需要是 Inspector 可拖拽的游戏物体

    public bool enableDebugLogs = false;

    [Tooltip("点击时的音效")]
    public AudioClip clickSound;
    
    private RectTransform rectTransform;
    private RectTransform parentRect;
    /// <summary>
    /// Unit vector of travel; on a bounce its x and y components are negated separately.
    /// </summary>
    private Vector2 currentDirection;
    private AudioSource audioSource;
    
    /// <summary>
    /// Set on the first pointer down and cleared only by ResetIconState; while set, Update stops
    /// moving the icon, the pulse loop exits and later clicks are ignored.
    /// </summary>
    private bool isClicked = false;
    /// <summary>
    /// Rest pose captured in Start; every scale animation multiplies originalScale, and
    /// ResetIconState returns the icon to both values.
    /// </summary>
    private Vector3 originalScale;
    private Vector2 originalAnchoredPosition;
    
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // The parent must carry a RectTransform, because its rect size sets the bounce bounds and
        // its local space is used to aim the fly-away.
        parentRect = transform.parent.GetComponent<RectTransform>(); // 画布
        originalScale = rectTransform.localScale;
        originalAnchoredPosition = rectTransform.anchoredPosition;
        
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            // A spatialBlend of 1 makes the added source fully 3D.
            audioSource.spatialBlend = 1.0f;
        }
        
        // 赋默认音效
        if (clickSound == null)
        {
            // A default clip is loaded from Resources by icon type only when none was assigned in
            // the Inspector.
            if (iconType == IconType.FakeAuthor)
            {
                clickSound = Resources.Load<AudioClip>("Audio/swoosh");
            }
            else
            {
                clickSound = Resources.Load<AudioClip>("Audio/ui_click");
            }
        }
        
        float angle = Random.Range(0f, 360f);
        currentDirection = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)).normalized;

        StartCoroutine(BreathingRoutine());
    }

    /// <summary>
    /// Fetches the references again if Start has not run yet, restores the cached pose, picks a new
    /// random direction, stops every coroutine so a running fly-away or press animation cannot
    /// overwrite the restored scale, and restarts the pulse. It does not reactivate an icon that
    /// has flown away.
    /// </summary>
    public void ResetIconState()
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        if (parentRect == null && rectTransform != null && rectTransform.parent != null)
        {
            parentRect = rectTransform.parent.GetComponent<RectTransform>();
        }

        isClicked = false;
        rectTransform.anchoredPosition = originalAnchoredPosition;
        rectTransform.localScale = originalScale;

        float angle = Random.Range(0f, 360f);
        currentDirection = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)).normalized;

        StopAllCoroutines();
        StartCoroutine(BreathingRoutine());
    }

    void Update()
    {
        // A missing parent disables movement entirely, since the bounds come from its size.
        if (isClicked || parentRect == null) return;
        
        // 每一帧轻微移动，持续不要太快
        rectTransform.anchoredPosition += currentDirection * moveSpeed * Time.deltaTime;

        Vector2 currentPos = rectTransform.anchoredPosition;
        Vector2 iconSize = rectTransform.rect.size;
        Vector2 containerSize = parentRect.rect.size;

        // The icon's centre is kept half an icon inside each edge; for example, an 800×600
        // container and a 100×100 icon give x in [-350, 350] and y in [-250, 250].
        float minX = -containerSize.x / 2f + iconSize.x / 2f;
        float maxX = containerSize.x / 2f - iconSize.x / 2f;
        float minY = -containerSize.y / 2f + iconSize.y / 2f;
        float maxY = containerSize.y / 2f - iconSize.y / 2f;

        // Each axis is clamped and reflected on its own, so hitting a corner flips both components
        // in the same frame.
        bool bounced = false;

        // 每一帧碰撞检测反弹
        if (currentPos.x <= minX)
        {
            currentPos.x = minX;
            currentDirection.x *= -1;
            bounced = true;
        }
        else if (currentPos.x >= maxX)
        {
            currentPos.x = maxX;
            currentDirection.x *= -1;
            bounced = true;
        }

        if (currentPos.y <= minY)
        {
            currentPos.y = minY;
            currentDirection.y *= -1;
            bounced = true;
        }
        else if (currentPos.y >= maxY)
        {
            currentPos.y = maxY;
            currentDirection.y *= -1;
            bounced = true;
        }

        // The step has already been applied above, so the position is written again only when it
        // had to be clamped back inside.
        if (bounced)
        {
            rectTransform.anchoredPosition = currentPos;
        }
    }
    
    /// <summary>
    /// Multiplies the rest scale by 1 ± 0.05, with a period of about 2.1 s, until isClicked is set;
    /// after that the click routines own the scale.
    /// </summary>
    IEnumerator BreathingRoutine()
    {
        while (!isClicked)
        {
            // 非常细微的呼吸效果
            float scale = 1f + Mathf.Sin(Time.time * 3f) * 0.05f;
            rectTransform.localScale = originalScale * scale;
            yield return null;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Setting the flag before anything else makes rapid repeat presses start only one routine.
        if (isClicked) return;
        isClicked = true;

        if (audioSource != null && clickSound != null)
        {
            audioSource.PlayOneShot(clickSound);
        }

        if (enableDebugLogs)
        {
            string targetName = targetPanelToOpen != null ? targetPanelToOpen.name : "null";
            Debug.Log($"[BouncingIcon] Clicked '{gameObject.name}' type={iconType} target='{targetName}'", this);
        }
        
        if (iconType == IconType.FakeAuthor)
        {
            // The click position is in screen pixels and is turned into parent-local space inside
            // the routine.
            StartCoroutine(FlyOutAndDisappearRoutine(eventData.position));
        }
        else
        {
            StartCoroutine(ClickFeedbackAndOpenRoutine());
        }
    }

    IEnumerator FlyOutAndDisappearRoutine(Vector2 clickScreenPos)
    {
        // 计算飞走方向 (从点击点指向图标中心)
        float elapsed = 0f;
        Vector2 localPoint;
        // A null camera is passed, so the point is converted as it would be for an overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, clickScreenPos, null, out localPoint);

        Vector2 flyDirection = (rectTransform.anchoredPosition - localPoint).normalized;
        // A click exactly on the icon's centre gives a zero vector, which stays zero after
        // normalizing, so a random direction is used instead.
        if (flyDirection == Vector2.zero)
        {
             flyDirection = Random.insideUnitCircle.normalized;
        }
        
        float initialFlySpeed = 1500f;

        // Speed falls linearly from 1500 to 0, so with the default 0.8 s the icon travels about
        // 1500 × 0.8 / 2 = 600 units while shrinking; after the loop the object is deactivated.
        while (elapsed < flyOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / flyOutDuration;

            // 让速度从初速度开始，线性衰减到0
            float currentSpeed = initialFlySpeed * (1 - t);
            rectTransform.anchoredPosition += flyDirection * currentSpeed * Time.deltaTime;

            // 缩小效果直接驱动
            float curveVal = scaleDownCurve.Evaluate(t);
            rectTransform.localScale = originalScale * curveVal;

            yield return null;
        }

        // 飞完完全隐藏
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Over 0.2 s the scale dips to 0.7 at the midpoint and returns to 1; for example, at 0.05 s t
    /// is 0.25 and the multiplier is 0.85. The routine then resets the exact rest scale before
    /// hiding the other icons and opening the target.
    /// </summary>
    IEnumerator ClickFeedbackAndOpenRoutine()
    {
        // 点击先播放一个比较灵敏的回弹动画，然后缩放
        float duration = 0.2f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            float scaleMultiplier;
            if (t < 0.5f)
            {
                // 0-50%：回弹缩小到 0.7 倍
                scaleMultiplier = Mathf.Lerp(1f, 0.7f, t * 2f);
            }
            else
            {
                // 50%-100%：回弹放大到 1 倍
                scaleMultiplier = Mathf.Lerp(0.7f, 1f, (t - 0.5f) * 2f);
            }

            rectTransform.localScale = originalScale * scaleMultiplier;
            yield return null;
        }

        // 恢复最终的尺寸
        rectTransform.localScale = originalScale;

        // 隐藏其他图标，再通过加载界面打开目标面板
        foreach (BouncingIcon icon in parentRect.GetComponentsInChildren<BouncingIcon>())
        {
            // GetComponentsInChildren also returns this icon and any nested active icons under the
            // parent, so only the clicked one is skipped and left visible.
            if (icon != this)
            {
                icon.gameObject.SetActive(false);
            }
        }

        // The other icons are already hidden at this point, so if LoadingManager or the target is
        // missing they stay hidden and no panel opens.
        if (LoadingManager.Instance != null && targetPanelToOpen != null)
        {
            LoadingManager.Instance.ShowLoadingAndOpen(targetPanelToOpen, gameObject, -1f, -1f);
        }
    }
}
