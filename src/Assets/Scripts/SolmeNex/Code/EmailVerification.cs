/*
 * Runs a six-digit code entry screen. Each time the object is enabled it picks a new random code,
 * and an optional PC monitor text shows that code only once MorseCodeGameRuntime reports the
 * computer unlocked. Digits come from a generated on-screen numpad or the physical keyboard, and
 * both paths feed AppendDigit. AppendDigit pads the display and starts VerifyCodeRoutine when the
 * sixth digit arrives. isBusy is shared by Update, OnNumpadClicked and the routine, so no input is
 * taken while a result plays out. A match ends the game or takes the success branch, and a
 * mismatch costs time or takes the failure branch before the screen reloads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 九宫格验证码逻辑
/// </summary>
public class EmailVerification : MonoBehaviour
{
    [Header("设置")]
    [Tooltip("正确的验证码 (后台自动生成)")]
    private string targetCode = "123456";
    [Tooltip("用来显示输入的6位验证码文本框")]
    public Text codeText;

    [Header("电脑端验证码同步")]
    [Tooltip("如果需要电脑端弹出验证码文本，请关联这个(电脑世界空间画布上的 TextMeshPro)")]
    public TMPro.TMP_Text pcMonitorCodeText; 

    /// <summary>
    /// Holds the digits typed so far, at most six, and is cleared on every enable.
    /// </summary>
    private string currentInput = "";
    [Tooltip("验证成功后要打开的界面")]
    public GameObject successTargetPanel;

    [Header("音效")]
    public AudioClip keyPressSound;
    public AudioClip errorSound;
    public AudioClip successSound;
    private AudioSource audioSource;

    /// <summary>
    /// Set at the start of VerifyCodeRoutine, and only OnEnable clears it, so keyboard and numpad
    /// input stay blocked until then.
    /// </summary>
    private bool isBusy = false;

    private void Awake()
    {
        // A 3D AudioSource is added only when none exists; an existing one keeps its own settings.
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 1f; // 3D 声音
            audioSource.playOnAwake = false;
        }

        // Inspector-assigned clips take precedence and the Resources paths are only a fallback. A
        // missing asset leaves the clip null, which PlaySound skips.
        if (keyPressSound == null) keyPressSound = Resources.Load<AudioClip>("Audio/ui_click");
        if (errorSound == null) errorSound = Resources.Load<AudioClip>("Audio/error");
        if (successSound == null) successSound = Resources.Load<AudioClip>("Audio/correct");
        
        // 初始化生成 UI
        if (autoGenerateNumpad)
        {
            // Runs once in Awake, so re-enabling the object does not build a second grid.
            GenerateNumpadUI();
        }
    }

    [Header("自动生成按钮设置")]
    [Tooltip("如果勾选，会在运行时自动生成九宫格按键")]
    public bool autoGenerateNumpad = true;
    [Tooltip("单个数字按钮的宽和高")]
    public Vector2 buttonSize = new Vector2(360, 360);
    [Tooltip("按钮之间的间距")]
    public Vector2 buttonSpacing = new Vector2(60, 60);
    [Tooltip("整个键盘距离底部的偏移")]
    public float bottomOffset = 240f;
    [Tooltip("按钮内文字的大小")]
    public int fontSize = 180;
    [Tooltip("生成的九宫格挂载的父节点(默认是自己)")]
    public Transform numpadParent;

    /// <summary>
    /// Builds a 3x4 keypad under numpadParent, anchored bottom-centre and raised by bottomOffset.
    /// GridLayoutGroup positions the twelve cells, so only the container needs explicit sizing.
    /// </summary>
    private void GenerateNumpadUI()
    {
        if (numpadParent == null)
        {
            numpadParent = this.transform;
        }

        GameObject gridContainer = new GameObject("PhoneNumpadGrid");
        gridContainer.transform.SetParent(numpadParent, false);
        
        // 挂上 RectTransform 并在底部居中
        RectTransform gridRT = gridContainer.AddComponent<RectTransform>();
        gridRT.anchorMin = new Vector2(0.5f, 0f);
        gridRT.anchorMax = new Vector2(0.5f, 0f);
        gridRT.pivot = new Vector2(0.5f, 0f);
        gridRT.anchoredPosition = new Vector2(0, bottomOffset);

        // 设置网格大小
        float totalWidth = (buttonSize.x * 3) + (buttonSpacing.x * 2);
        float totalHeight = (buttonSize.y * 4) + (buttonSpacing.y * 3);
        gridRT.sizeDelta = new Vector2(totalWidth, totalHeight);

        GridLayoutGroup layout = gridContainer.AddComponent<GridLayoutGroup>();
        layout.cellSize = buttonSize;
        layout.spacing = buttonSpacing;
        layout.childAlignment = TextAnchor.MiddleCenter;

        // 定义排序：1-9, [空], 0, 退格
        string[] buttonsOrder = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "", "0", "back" };

        // LegacyRuntime.ttf is tried first, and Arial.ttf only if that lookup returns null.
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null) font = Resources.GetBuiltinResource<Font>("Arial.ttf");

        for (int i = 0; i < buttonsOrder.Length; i++)
        {
            // Declared inside the loop, so each listener lambda below captures its own key value
            // rather than the last one.
            string digit = buttonsOrder[i];
            
            if (string.IsNullOrEmpty(digit))
            {
                // 底排如果是空的，就留一个透明格子
                GameObject emptyObj = new GameObject("Btn_Empty");
                emptyObj.transform.SetParent(gridContainer.transform, false);
                emptyObj.AddComponent<RectTransform>();
                continue;
            }

            // 创建按钮节点
            GameObject btnObj = new GameObject("Btn_" + digit);
            btnObj.transform.SetParent(gridContainer.transform, false);
            
            // 创建背景色块让它看起来像实体按钮
            Image bgImage = btnObj.AddComponent<Image>();
            bgImage.color = new Color(1f, 1f, 1f, 0.9f);
            
            // 轻微阴影
            Outline outline = btnObj.AddComponent<Outline>();
            outline.effectColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            outline.effectDistance = new Vector2(1, -1);

            // 创建包含文字的子节点
            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(btnObj.transform, false);
            RectTransform txtRT = textObj.AddComponent<RectTransform>();
            txtRT.anchorMin = Vector2.zero;
            txtRT.anchorMax = Vector2.one;
            txtRT.offsetMin = Vector2.zero;
            txtRT.offsetMax = Vector2.zero;
            
            Text txt = textObj.AddComponent<Text>();
            txt.font = font;
            // The back key is labelled with an arrow, but its listener still passes "back" to
            // OnNumpadClicked.
            txt.text = digit == "back" ? "←" : digit;
            txt.fontSize = fontSize;
            txt.alignment = TextAnchor.MiddleCenter;
            txt.color = Color.black;

            Button newBtn = btnObj.AddComponent<Button>();
            newBtn.onClick.AddListener(() => OnNumpadClicked(digit));
        }
    }

    private void OnEnable()
    {
        currentInput = "";
        isBusy = false;
        
        // 每次界面启用时，生成一个全新的随机验证码
        targetCode = Random.Range(100000, 999999).ToString();
        
        // 监听电脑启动事件
        MorseCodeGameRuntime.OnComputerUnlocked -= HandleComputerUnlocked;
        MorseCodeGameRuntime.OnComputerUnlocked += HandleComputerUnlocked;
        
        // Covers a computer unlocked before this screen appeared, since the event would already
        // have fired.
        UpdateMonitorDisplay(); // 如果电脑已经亮了，直接显示
        UpdateUI();
    }

    private void OnDisable()
    {
        MorseCodeGameRuntime.OnComputerUnlocked -= HandleComputerUnlocked;
        
        // 界面关闭时，把电脑上的字藏起来
        if (pcMonitorCodeText != null)
        {
            // Pairs with UpdateMonitorDisplay, which re-activates the text on the next enable.
            pcMonitorCodeText.gameObject.SetActive(false);
        }
    }

    private void HandleComputerUnlocked()
    {
        UpdateMonitorDisplay();
    }

    /// <summary>
    /// Shows the real code when the computer is unlocked and six asterisks otherwise. It runs on
    /// enable and again from the unlock event, so the monitor reveals the current code as soon as
    /// it powers on.
    /// </summary>
    private void UpdateMonitorDisplay()
    {
        if (pcMonitorCodeText != null)
        {
            // 判断电脑是否已经上电
            if (MorseCodeGameRuntime.IsComputerUnlocked)
            {
                pcMonitorCodeText.text = targetCode;
            }
            else
            {
                // 电脑还没开机，验证码保持隐藏
                pcMonitorCodeText.text = "******"; 
            }
            pcMonitorCodeText.gameObject.SetActive(true);
        }
        else
        {
            Debug.Log($"[EmailVerification] 验证码状态更新: {targetCode} (未绑定电脑屏幕UI)");
        }
    }

    private void Update()
    {
        if (isBusy) return;

        // 键盘在通话时还是留着吧，打代码方便。但也可以手机端专属化
        for (int i = 0; i <= 9; i++)
        {
            // Alpha0..Alpha9 and Keypad0..Keypad9 are consecutive KeyCode values, so adding i
            // reaches each digit key in both rows.
            if (Input.GetKeyDown(KeyCode.Alpha0 + i) || Input.GetKeyDown(KeyCode.Keypad0 + i))
            {
                AppendDigit(i.ToString());
            }
        }

        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            if (currentInput.Length > 0)
            {
                // Same deletion as the numpad's back button; an empty input is left alone.
                currentInput = currentInput.Substring(0, currentInput.Length - 1);
                PlaySound(keyPressSound);
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// 按钮点击 (连接到 UI 上各个 Button 的 OnClick)
    /// 参数如果是 "back" 则为退格，否则为数字字符串
    /// </summary>
    public void OnNumpadClicked(string digit)
    {
        if (isBusy) return;

        if (digit == "back")
        {
            if (currentInput.Length > 0)
            {
                currentInput = currentInput.Substring(0, currentInput.Length - 1);
                PlaySound(keyPressSound);
                UpdateUI();
            }
        }
        else
        {
            AppendDigit(digit);
        }
    }

    private void AppendDigit(string digit)
    {
        // Digits beyond the sixth are dropped. The sixth starts verification, and StartCoroutine
        // runs up to the first yield, so isBusy is already true when this returns.
        if (currentInput.Length < 6)
        {
            currentInput += digit;
            PlaySound(keyPressSound);
            UpdateUI();
            
            if (currentInput.Length == 6)
            {
                StartCoroutine(VerifyCodeRoutine());
            }
        }
    }

    private void UpdateUI()
    {
        if (codeText != null)
        {
            // Missing digits show as underscores; for example, "12" displays as "12____".
            codeText.text = currentInput.PadRight(6, '_');
        }
    }

    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }

    private IEnumerator VerifyCodeRoutine()
    {
        isBusy = true;
        // Short pause so the sixth digit is visible before the result feedback.
        yield return new WaitForSeconds(0.2f);

        if (currentInput == targetCode)
        {
            PlaySound(successSound);
            if (codeText != null) codeText.color = new Color(0.35f, 1f, 0.6f, 1f);
            // QYGameManager takes priority; VideoTimelineManager is used only when no game manager
            // instance exists.
            if (QYGameManager.Instance != null)
            {
                QYGameManager.Instance.TriggerGameOver(true);
            }
            else if (VideoTimelineManager.Instance != null)
            {
                VideoTimelineManager.Instance.TriggerSuccessBranch();
            }

            yield return new WaitForSeconds(0.5f);
            // Without LoadingManager or a target panel, the screen stays on the green code and
            // isBusy stays true.
            if (LoadingManager.Instance != null && successTargetPanel != null)
            {
                SetPanelRaycastEnabled(successTargetPanel, false);
                // Passes -1 for both timing values and gives this screen as the one being left.
                LoadingManager.Instance.ShowLoadingAndOpen(successTargetPanel, this.gameObject, -1f, -1f);
            }
        }
        else
        {
            PlaySound(errorSound);
            if (codeText != null) codeText.color = new Color(1f, 0.35f, 0.35f, 1f);
            // 答错扣时间，没有游戏管理器时走失败分支
            if (QYGameManager.Instance != null)
            {
                QYGameManager.Instance.AddTime(-5f);
            }
            else if (VideoTimelineManager.Instance != null)
            {
                VideoTimelineManager.Instance.TriggerFailureBranch();
            }

            yield return new WaitForSeconds(0.4f);
            if (LoadingManager.Instance != null)
            {
                // Reopens this same screen through the loader, with 0.8 and 1.2 as the timing
                // values.
                LoadingManager.Instance.ShowLoadingAndOpen(this.gameObject, this.gameObject, 0.8f, 1.2f);
            }
            else
            {
                yield return new WaitForSeconds(1f);
                // Calling OnEnable directly clears the input and isBusy and picks a new code.
                OnEnable();
            }
        }
    }

    /// <summary>
    /// Sets raycastTarget on every Graphic, and blocksRaycasts and interactable on every
    /// CanvasGroup, under panel, inactive children included.
    /// </summary>
    private void SetPanelRaycastEnabled(GameObject panel, bool enabled)
    {
        if (panel == null) return;
        var graphics = panel.GetComponentsInChildren<Graphic>(true);
        foreach (var g in graphics) g.raycastTarget = enabled;

        var groups = panel.GetComponentsInChildren<CanvasGroup>(true);
        for (int i = 0; i < groups.Length; i++)
        {
            groups[i].blocksRaycasts = enabled;
            groups[i].interactable = enabled;
        }
    }
}
