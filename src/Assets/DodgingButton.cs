/*
 * Makes a UI button run away from the pointer a limited number of times before it can be clicked.
 * Update measures the screen distance from the mouse and OnPointerEnter reacts to hover; both
 * start the same dodge coroutine, which moves the button to a distant random spot inside its
 * parent. An idle coroutine bobs and pulses the button between dodges and follows its new
 * position. A click, accepted only while not dodging, plays a squash-and-stretch and then asks
 * LoadingManager to open the target panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

// 这个脚本让按钮具有弹跳动画，并且会在鼠标靠近时闪现躲避
[RequireComponent(typeof(RectTransform))]
public class DodgingButton : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    [Tooltip("点击后要跳转到哪个目标界面 (Image安全中心 1)")]
    public GameObject targetPanelToOpen;
    public bool enableDebugLogs = false;
    [Header("设置 (Settings)")]
    public int maxDodges = 3; // 最大成功躲避次数
    /// <summary>
    /// Measured in screen pixels between the mouse and the button's projected centre.
    /// </summary>
    public float dodgeTriggerDistance = 150f; // 鼠标距离按钮多远触发躲避
    public float dodgeDuration = 0.2f; // 每次闪现跳走的基础过渡时间
    
    public AnimationCurve dodgeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("音效")]
    public AudioClip clickSound;
    private AudioSource audioSource;
    
    private RectTransform rectTransform;
    private RectTransform parentRect;
    private Vector3 originalScale;
    
    private int currentDodges = 0;
    /// <summary>
    /// Set for the whole dodge; it blocks new dodges and clicks and makes the idle loop track the
    /// position instead of bobbing.
    /// </summary>
    private bool isDodging = false;
    private bool isClicked = false;
    
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        parentRect = rectTransform.parent.GetComponent<RectTransform>();
        originalScale = rectTransform.localScale;
        
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 1.0f;
        }
        if (clickSound == null)
        {
            clickSound = Resources.Load<AudioClip>("Audio/ui_click");
        }
        
        StartCoroutine(IdleAnimationRoutine());
    }
    
    void Update()
    {
        if (isClicked || isDodging || currentDodges >= maxDodges || parentRect == null) return;
        
        // 计算鼠标位置和按钮中心的屏幕距离
        Vector2 mousePos = Input.mousePosition;
        // The button's world position is projected through the main camera to compare it with the
        // mouse in pixels, so a camera tagged MainCamera must exist.
        Vector2 btnCenter = Camera.main.WorldToScreenPoint(rectTransform.position);
        
        if (Vector2.Distance(mousePos, btnCenter) < dodgeTriggerDistance)
        {
            // 触发闪烁逃离
            StartCoroutine(DodgeRoutine());
        }
    }

    /// <summary>
    /// Sets isDodging before its first yield, and StartCoroutine runs the coroutine up to that
    /// yield at once, so a hover and a proximity check in the same frame cannot start two dodges.
    /// </summary>
    IEnumerator DodgeRoutine()
    {
        isDodging = true;
        currentDodges++;
        
        Vector2 containerSize = parentRect.rect.size;
        Vector2 iconSize = rectTransform.rect.size;
        float minX = -containerSize.x / 2f + iconSize.x / 2f;
        float maxX = containerSize.x / 2f - iconSize.x / 2f;
        float minY = -containerSize.y / 2f + iconSize.y / 2f;
        float maxY = containerSize.y / 2f - iconSize.y / 2f;
        
        // 随机选择一个距离当前比较远的位置 (防呆处理：确保这次跳的距离够远)
        Vector2 startPos = rectTransform.anchoredPosition;
        Vector2 targetPos = startPos;
        // Samples up to 10 random points inside the bounds until one lies at least 40% of the
        // container width from the start; if none does, the last sample is used. Since the target
        // starts equal to the start, at least one sample is taken whenever the container has
        // width.
        for (int i = 0; Vector2.Distance(startPos, targetPos) < containerSize.x * 0.4f && i < 10; i++)
        {
            targetPos = new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY));
        }

        // 每次弹跳过渡时间随躲避次数增加
        float actualDuration = dodgeDuration * (1f + (float)currentDodges / maxDodges);
        float elapsed = 0f;

        while (elapsed < actualDuration)
        {
            elapsed += Time.deltaTime;
            float t = dodgeCurve.Evaluate(Mathf.Clamp01(elapsed / actualDuration));
            // LerpUnclamped lets a custom curve overshoot past the target; the default curve stays
            // between 0 and 1.
            rectTransform.anchoredPosition = Vector2.LerpUnclamped(startPos, targetPos, t);
            yield return null;
        }

        // Snaps exactly onto the target, since the last frame's curve value may not be exactly 1.
        rectTransform.anchoredPosition = targetPos;
        isDodging = false;
    }
    
    /// <summary>
    /// Bobs y by ±15 units around basePos with a period of about 3.1 s and a per-button random
    /// phase, leaving x to the dodges; the loop ends on click so the press animation owns the
    /// scale.
    /// </summary>
    IEnumerator IdleAnimationRoutine()
    {
        Vector2 basePos = rectTransform.anchoredPosition;
        float randomOffset = Random.Range(0f, 10f);

        while (!isClicked)
        {
            // During a dodge, basePos follows the moving button so the bob resumes around the
            // landing spot instead of pulling it back.
            if (!isDodging)
            {
                // 按钮轻微的呼吸物理弹动
                float sineY = Mathf.Sin(Time.time * 2f + randomOffset) * 15f;
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, basePos.y + sineY);
                
                // 轻微的尺寸变化 (几乎看不出来)
                float scaleVal = 1f + Mathf.Sin(Time.time * 4f + randomOffset) * 0.05f;
                // After the last dodge the pulse switches to ±0.02 at twice the rate, with no
                // random phase.
                if (currentDodges >= maxDodges)
                {
                    // 如果达到了最大次数，改为更快更细微的缩放
                    scaleVal = 1f + Mathf.Sin(Time.time * 8f) * 0.02f;
                }
                
                rectTransform.localScale = originalScale * scaleVal;
            }
            else
            {
                // 如果正在躲避，我们更新基础坐标以避免突然拉扯
                basePos = rectTransform.anchoredPosition;
            }

            yield return null;
        }
    }

    // 鼠标进入时尝试躲避
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isDodging && currentDodges < maxDodges && !isClicked)
        {
            StartCoroutine(DodgeRoutine());
        }
    }

    // 鼠标点击
    public void OnPointerDown(PointerEventData eventData)
    {
        if (isClicked) return;

        // Presses during a dodge are ignored without setting isClicked, so the button can still be
        // clicked once it lands; no minimum dodge count is required.
        if (isDodging) return;

        isClicked = true;

        if (audioSource != null && clickSound != null)
        {
            audioSource.PlayOneShot(clickSound);
        }

        if (enableDebugLogs)
        {
            string targetName = targetPanelToOpen != null ? targetPanelToOpen.name : "null";
            string currentName = rectTransform.parent != null ? rectTransform.parent.gameObject.name : "null";
            Debug.Log($"[DodgingButton] Clicked '{gameObject.name}' current='{currentName}' target='{targetName}' dodges={currentDodges}", this);
        }

        StartCoroutine(ClickFeedbackAndOpenRoutine());
    }

    /// <summary>
    /// Over 0.2 s the height squashes to 0.6 while the width stretches to 1.2 at the midpoint, then
    /// both return, with z left unchanged; the exact rest scale is restored before opening.
    /// </summary>
    IEnumerator ClickFeedbackAndOpenRoutine()
    {
        float duration = 0.2f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            float scaleYMultiplier;
            float scaleXMultiplier;
            if (t < 0.5f)
            {
                scaleYMultiplier = Mathf.Lerp(1f, 0.6f, t * 2f);
                scaleXMultiplier = Mathf.Lerp(1f, 1.2f, t * 2f);
            }
            else
            {
                scaleYMultiplier = Mathf.Lerp(0.6f, 1f, (t - 0.5f) * 2f);
                scaleXMultiplier = Mathf.Lerp(1.2f, 1f, (t - 0.5f) * 2f);
            }

            rectTransform.localScale = new Vector3(originalScale.x * scaleXMultiplier, originalScale.y * scaleYMultiplier, originalScale.z);
            yield return null;
        }

        rectTransform.localScale = originalScale;
        
        // Unlike BouncingIcon, this hides no other objects; nothing opens if LoadingManager or the
        // target is missing.
        if (LoadingManager.Instance != null && targetPanelToOpen != null)
        {
            LoadingManager.Instance.ShowLoadingAndOpen(targetPanelToOpen, gameObject, -1f, -1f);
        }
    }
}
