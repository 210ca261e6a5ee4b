/*
 * Runs a pick-the-right-image check. Awake attaches a Button to each listed Image, stores its
 * starting scale and colour, and routes each click by list index to OnChoiceClicked.
 * HandleChoiceRoutine plays a press pulse and then takes one of two paths. A correct choice turns
 * green and moves on to successTargetPanel. A wrong one turns red, reloads this panel, scatters
 * every image to a random position and restores their look. isBusy blocks clicks from the start of
 * the routine until a wrong answer has been handled, and after a correct answer it stays set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 图片验证码
/// - 只需拖入 Image，脚本自动绑定点击
/// - 正确：跳转下一界面
/// - 错误：轻提示后自动打乱位置并重置选项
/// </summary>
public class ImageCaptchaVerification : MonoBehaviour
{
    [Serializable]
    public class CaptchaChoice
    {
        [Tooltip("只需拖入 Image 即可，脚本会自动处理点击")]
        public Image image;
        public bool isCorrect;

        /// <summary>
        /// Captured once in BindChoices and used by ResetChoicesVisuals and the pulse as the rest
        /// state.
        /// </summary>
        [NonSerialized] public Vector3 originalScale;
        [NonSerialized] public Color originalColor;
    }

    [Header("Grid")]
    public List<CaptchaChoice> choices = new List<CaptchaChoice>();

    [Header("Flow")]
    [Tooltip("点对后打开的下一界面")]
    public GameObject successTargetPanel;
    [Tooltip("桌面根节点，不填则自动向上查找")]
    public GameObject desktopRoot;

    [Header("Audio")]
    public AudioClip clickSound;
    public AudioClip successSound;
    public AudioClip errorSound;

    [Header("Debug")]
    public bool enableDebugLogs = false;

    private AudioSource audioSource;
    /// <summary>
    /// Set by HandleChoiceRoutine; cleared on enable and after a wrong answer has been handled.
    /// </summary>
    private bool isBusy = false;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1f;
        }

        if (clickSound == null) clickSound = Resources.Load<AudioClip>("Audio/ui_click");
        if (successSound == null) successSound = Resources.Load<AudioClip>("Audio/correct");
        if (errorSound == null) errorSound = Resources.Load<AudioClip>("Audio/error");

        // Binding in Awake, before OnEnable, means the first ResetChoicesVisuals already has
        // stored originals.
        BindChoices();
        AutoFindDesktopRoot();
    }

    private void OnEnable()
    {
        isBusy = false;
        ResetChoicesVisuals();
    }

    private void BindChoices()
    {
        for (int i = 0; i < choices.Count; i++)
        {
            CaptchaChoice c = choices[i];
            if (c == null || c.image == null) continue;

            // Copied per iteration so each listener passes its own index, not the final loop
            // value.
            int index = i;
            Button btn = c.image.GetComponent<Button>();
            if (btn == null) btn = c.image.gameObject.AddComponent<Button>();

            // Drops earlier runtime listeners so a rebind never makes one click fire twice.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => OnChoiceClicked(index));

            c.originalScale = c.image.transform.localScale;
            c.originalColor = c.image.color;
        }
    }

    /// <summary>
    /// Leaves an inspector value untouched. Otherwise it takes the nearest ancestor, starting with
    /// this object, whose name contains "DesktopPhone", and falls back to the direct parent when
    /// none matches.
    /// </summary>
    private void AutoFindDesktopRoot()
    {
        if (desktopRoot != null) return;
        Transform t = transform;
        while (t != null)
        {
            if (t.name.Contains("DesktopPhone"))
            {
                desktopRoot = t.gameObject;
                return;
            }
            t = t.parent;
        }

        if (transform.parent != null)
            desktopRoot = transform.parent.gameObject;
    }

    private void ResetChoicesVisuals()
    {
        foreach (var c in choices)
        {
            if (c == null || c.image == null) continue;
            // A zero scale or a default colour (all components zero) is treated as not captured
            // and replaced by one or white. A choice authored with either value is therefore reset
            // to one or white instead.
            c.image.transform.localScale = (c.originalScale == Vector3.zero) ? Vector3.one : c.originalScale;
            c.image.color = (c.originalColor == default(Color)) ? Color.white : c.originalColor;
        }
    }

    private void OnChoiceClicked(int index)
    {
        // Ignores clicks while a routine is running and indices outside the list.
        if (isBusy || index < 0 || index >= choices.Count) return;
        CaptchaChoice choice = choices[index];
        if (choice == null || choice.image == null) return;

        if (audioSource != null && clickSound != null)
            audioSource.PlayOneShot(clickSound);

        if (enableDebugLogs)
            Debug.Log($"[ImageCaptcha] Clicked '{choice.image.name}' correct={choice.isCorrect}", this);

        StartCoroutine(HandleChoiceRoutine(choice));
    }

    private System.Collections.IEnumerator HandleChoiceRoutine(CaptchaChoice choice)
    {
        isBusy = true;
        Transform scaleTarget = choice.image.transform;
        Vector3 baseScale = (choice.originalScale == Vector3.zero) ? Vector3.one : choice.originalScale;

        float elapsed = 0f;
        float duration = 0.14f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // Over 0.14 s the scale drops from 1 to 0.86 by t = 0.45, then rises to 1.05 at t = 1.
            // For example, t = 0.7 gives 0.86 + 0.19*(0.25/0.55), about 0.95. After the loop the
            // scale snaps back to baseScale.
            float pulse = t < 0.45f
                ? Mathf.Lerp(1f, 0.86f, t / 0.45f)
                : Mathf.Lerp(0.86f, 1.05f, (t - 0.45f) / 0.55f);
            scaleTarget.localScale = baseScale * pulse;
            yield return null;
        }
        scaleTarget.localScale = baseScale;

        if (choice.isCorrect)
        {
            if (choice.image != null) choice.image.color = new Color(0.35f, 1f, 0.55f, 1f);
            if (audioSource != null && successSound != null) audioSource.PlayOneShot(successSound);
            yield return new WaitForSeconds(0.12f);

            // Without LoadingManager the panels are swapped directly, and with no target panel
            // nothing opens. The yield break leaves isBusy set either way.
            if (LoadingManager.Instance != null && successTargetPanel != null)
                LoadingManager.Instance.ShowLoadingAndOpen(successTargetPanel, this.gameObject, -1f, -1f);
            else if (successTargetPanel != null)
            {
                gameObject.SetActive(false);
                successTargetPanel.SetActive(true);
            }
            yield break;
        }

        // 错误反馈
        if (choice.image != null) choice.image.color = new Color(1f, 0.35f, 0.35f, 1f);
        if (audioSource != null && errorSound != null) audioSource.PlayOneShot(errorSound);
        yield return new WaitForSeconds(0.2f);

        // 错误时强制刷新当前面板，确保完全回到初始验证界面
        if (LoadingManager.Instance != null)
        {
            // This panel is given as both the one to open and the one to leave; the shuffle and
            // reset run 0.1 s later.
            LoadingManager.Instance.ShowLoadingAndOpen(this.gameObject, this.gameObject, -1f, -1f);
            yield return new WaitForSeconds(0.1f);
            ShuffleImages();
            ResetChoicesVisuals();
            isBusy = false;
        }
        else
        {
            // Without a loader the images move immediately and clicks stay blocked for one second.
            ShuffleImages();
            ResetChoicesVisuals();
            yield return new WaitForSeconds(1f);
            isBusy = false;
        }
    }

    private void ShuffleImages()
    {
        Vector2 panelSize = GetComponent<RectTransform>().rect.size;
        
        for (int i = 0; i < choices.Count; i++)
        {
            if (choices[i] != null && choices[i].image != null)
            {
                RectTransform rt = choices[i].image.rectTransform;
                Vector2 imgSize = rt.rect.size;
                
                // The margin is 0.2 of the image size, not half, so an image can overhang an edge.
                // For example, panel width 1000 and image width 200 give X in [-460, 460], and
                // with a centred pivot an image can reach 560, past the 500 edge.
                float minX = -panelSize.x / 2 + imgSize.x * 0.2f;
                float maxX = panelSize.x / 2 - imgSize.x * 0.2f;
                float minY = -panelSize.y / 2 + imgSize.y * 0.2f;
                float maxY = panelSize.y / 2 - imgSize.y * 0.2f;
                
                // Each image is placed independently of the others, so images may overlap.
                rt.anchoredPosition = new Vector2(UnityEngine.Random.Range(minX, maxX), UnityEngine.Random.Range(minY, maxY));
            }
        }
        
        if (enableDebugLogs) Debug.Log("[ImageCaptcha] Images scrambled and moved randomly due to wrong answer.");
    }
}
