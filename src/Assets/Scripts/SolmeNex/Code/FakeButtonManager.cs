/*
 * Turns a panel into a find-the-real-button puzzle. On enable it clones the template button
 * fakeButtonCount times at random spots, then shows the template itself at another random spot as
 * the last sibling so it draws over the clones. Both kinds respond on pointer-down through
 * EventTrigger. A fake flashes red and shakes, while the real one turns green, shrinks the clones
 * away and asks LoadingManager to open targetPanelToOpen. Once solved, isSolved stops regeneration
 * on later enables, and disabling destroys the clones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 管理"找真按钮"界面
/// 依赖 LoadingManager 跳转到"身份验证"
/// </summary>
public class FakeButtonManager : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("用来作为克隆模板的真按钮")]
    public GameObject trueButtonTemplate;
    
    [Tooltip("要生成多少个假按钮")]
    public int fakeButtonCount = 20;

    [Tooltip("点击真按钮后要跳转到的目标界面 (身份验证界面)")]
    public GameObject targetPanelToOpen;

    [Header("音效")]
    public AudioClip errorSound;
    public AudioClip correctSound;
    private AudioSource audioSource;

    // 运行时生成的按钮列表
    private List<GameObject> generatedFakes = new List<GameObject>();
    private bool isSolved = false;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 1f;
        }

        // 先把原本的真按钮隐藏起来作为模板
        if (trueButtonTemplate != null)
        {
            // Kept hidden until GenerateButtons positions it. Because it is inactive, each clone
            // starts inactive and is switched on after creation.
            trueButtonTemplate.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (isSolved) return;
        GenerateButtons();
    }

    private void OnDisable()
    {
        ClearFakes();
    }

    /// <summary>
    /// 克隆生成随机位置的假按钮，并随机放入一个真按钮
    /// 位置使用相对于 Panel 的 RectTransform 坐标
    /// </summary>
    private void GenerateButtons()
    {
        if (trueButtonTemplate == null) return;
        // Clears previous clones first, so repeated calls never leave more than fakeButtonCount
        // fakes.
        ClearFakes();

        Vector2 panelSize = GetComponent<RectTransform>().rect.size;
        RectTransform btnRT = trueButtonTemplate.GetComponent<RectTransform>();
        Vector2 btnSize = btnRT.rect.size;

        // 计算可用范围 (防止超出面板边缘)
        // X 范围: [-panelSize.x/2 + btnSize.x/2, panelSize.x/2 - btnSize.x/2]
        float minX = -panelSize.x / 2 + btnSize.x / 2;
        float maxX = panelSize.x / 2 - btnSize.x / 2;
        float minY = -panelSize.y / 2 + btnSize.y / 2;
        float maxY = panelSize.y / 2 - btnSize.y / 2;

        // 1. 生成假按钮
        for (int i = 0; i < fakeButtonCount; i++)
        {
            GameObject fakeObj = Instantiate(trueButtonTemplate, this.transform);
            fakeObj.name = "FakeButton_" + i;
            fakeObj.SetActive(true);
            
            RectTransform rt = fakeObj.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY));

            // 绑定假按钮的点击事件
            // 使用 EventTrigger 的按下事件，响应更及时
            EventTrigger trigger = fakeObj.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            // The lambda captures this iteration's fakeObj, so each fake reports itself.
            entry.callback.AddListener((data) => OnFakeButtonClicked(fakeObj));
            trigger.triggers.Add(entry);
            
            generatedFakes.Add(fakeObj);
        }

        // 2. 放入真按钮 (挪到最后，确保它盖在假按钮上面)
        trueButtonTemplate.SetActive(true);
        // As the last sibling, the real button renders above every clone and is never hidden under
        // a fake.
        trueButtonTemplate.transform.SetAsLastSibling();
        trueButtonTemplate.GetComponent<RectTransform>().anchoredPosition = new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY));
        
        // 注入 EventTrigger，按下即响应
        EventTrigger trueTrigger = trueButtonTemplate.GetComponent<EventTrigger>();
        if (trueTrigger == null) trueTrigger = trueButtonTemplate.AddComponent<EventTrigger>();
        // Clearing first keeps exactly one true entry even when GenerateButtons runs on several
        // enables.
        trueTrigger.triggers.Clear();
        
        EventTrigger.Entry trueEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        trueEntry.callback.AddListener((data) => OnTrueButtonClicked());
        trueTrigger.triggers.Add(trueEntry);
    }

    private void ClearFakes()
    {
        foreach (var btn in generatedFakes)
        {
            if (btn != null) Destroy(btn);
        }
        generatedFakes.Clear();
    }

    private void OnFakeButtonClicked(GameObject fakeBtn)
    {
        if (isSolved) return;
        // 选错了：音效 + 闪一下红 + 微震
        if (audioSource && errorSound) audioSource.PlayOneShot(errorSound);
        Image img = fakeBtn.GetComponent<Image>();
        if (img != null) img.color = new Color(0.8f, 0.2f, 0.2f, 1f);
        StartCoroutine(ShakeRoutine(fakeBtn.GetComponent<RectTransform>()));
    }

    private System.Collections.IEnumerator ShakeRoutine(RectTransform rt)
    {
        if (rt == null) yield break;
        Vector2 startPos = rt.anchoredPosition;
        float elapsed = 0f, duration = 0.2f;
        while (elapsed < duration && rt != null)
        {
            elapsed += Time.deltaTime;
            // Strength falls linearly from 10 to 0 over 0.2 s; for example, at 0.1 s each axis is
            // offset by up to 5 units. The loop stops if the button is destroyed mid-shake.
            float strength = (1f - elapsed / duration) * 10f;
            rt.anchoredPosition = startPos + new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * strength;
            yield return null;
        }
        // Restores the exact start position so repeated wrong clicks do not drift the button.
        if (rt != null) rt.anchoredPosition = startPos;
    }

    private void OnTrueButtonClicked()
    {
        if (isSolved) return;
        // Set before the transition starts, so further presses on any button are ignored.
        isSolved = true;
        if (audioSource && correctSound) audioSource.PlayOneShot(correctSound);
        Image img = trueButtonTemplate.GetComponent<Image>();
        if (img != null) img.color = Color.green;
        StartCoroutine(ClearAndTransitionRoutine());
    }

    private System.Collections.IEnumerator ClearAndTransitionRoutine()
    {
        // 假按钮缩放+淡出
        float elapsed = 0f, duration = 0.3f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            foreach (var fakeBtn in generatedFakes)
            {
                if (fakeBtn != null)
                {
                    // Squared progress makes the shrink start slowly: halfway through, t*t is 0.25
                    // and the scale is 0.75.
                    fakeBtn.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, t * t);
                }
            }
            yield return null;
        }

        // Destroys the shrunken clones before the loader switches panels.
        ClearFakes();
        if (LoadingManager.Instance != null && targetPanelToOpen != null)
        {
            LoadingManager.Instance.ShowLoadingAndOpen(targetPanelToOpen, this.gameObject, -1f, -1f);
        }
    }
}
