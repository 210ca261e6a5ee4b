/*
 * Runs one timed challenge round: a countdown that starts from a start-menu button, ticks faster
 * and louder as it drains, can be changed through AddTime, and ends on a win or timeout result
 * screen. Awake claims the singleton, builds the whole uGUI hierarchy in code and parks the main
 * camera at an intro pose. StartGame then shows the HUD, glides the camera to the gameplay pose
 * and starts the video from startVideoTime. Update drains CurrentTime each frame, makes a one-time
 * video jump at ten seconds and calls TriggerGameOver(false) at zero, while other code ends a
 * round with TriggerGameOver(true). Video control goes through EnsureVideoTimelineManager, and the
 * retry button reloads the active scene after tearing down this object and its persistent canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class QYGameManager : MonoBehaviour
{
    [Header("Settings")]
    public float startingTime = 30f; // 30s挑战

    [Tooltip("成功时视频跳到这里，单位秒")]
    public double successVideoTime = 150.0;

    [Header("Video Timing")]
    [Tooltip("开始游戏时视频从这里开始播放，单位秒")]
    public double startVideoTime = 25.0;

    [Tooltip("倒计时还剩 10 秒时，视频跳到这里，单位秒")]
    public double tenSecondsVideoTime = 60.0;

    [Header("Start Camera")]
    public Vector3 preStartCameraPosition = new Vector3(6.406f, 18.846f, 28.27f);
    public Vector3 preStartCameraEuler = new Vector3(39f, -87f, -541f);
    public Vector3 gameplayCameraPosition = new Vector3(4.848f, 18.496f, 28.319f);
    /// <summary>
    /// A value of zero or less skips the interpolation loop, so the camera snaps straight to the
    /// gameplay pose.
    /// </summary>
    public float cameraMoveDuration = 1f;

    [Header("Audio")]
    public AudioClip startGameSound;
    public AudioClip timeAddedSound;
    public AudioClip gameOverSound;
    public AudioClip bombTickSound;
    public AudioClip finalZeroSound;

    [Header("Failure")]
    [Tooltip("倒计时归零失败时，视频跳到这里，单位秒")]
    public double timeoutFailureVideoTime = 192.0;
    
    // UI Elements
    private GameObject rootCanvasObj;
    /// <summary>
    /// Awake shows only the start menu and StartGame swaps it for the HUD. TriggerGameOver shows
    /// failPanel on top of the HUD, which stays active; failPanel is shared by both outcomes and
    /// recoloured each time.
    /// </summary>
    private GameObject startMenuPanel;
    private GameObject hudPanel;
    private GameObject failPanel;
    private Image resultPanelBackground;
    private Text timerText;
    private Text failTitleText;
    private Text failHintText;
    private Button retryButton;
    private AudioSource audioSource;
    private Font defaultFont;
    private Camera mainCamera;
    /// <summary>
    /// Disabled in Awake and enabled again only when MoveCameraToGameplayPosition completes, so the
    /// sway never runs during the intro glide.
    /// </summary>
    private DesktopCameraSway cameraSway;
    /// <summary>
    /// Kept so that a second StartGame can stop an unfinished glide before starting another. The
    /// glide clears it when it finishes.
    /// </summary>
    private Coroutine cameraMoveCoroutine;
    /// <summary>
    /// Read from the scene camera in Awake before the intro rotation overwrites it, so the glide
    /// ends at the camera's authored rotation.
    /// </summary>
    private Quaternion gameplayCameraRotation;
    /// <summary>
    /// Time.time at which the next tick may sound. HandleBombTicking compares against it every
    /// counting frame.
    /// </summary>
    private float nextTickPlayTime;
    private bool hasJumpedAtTenSeconds;

    // Singleton
    public static QYGameManager Instance { get; private set; }
    
    // State
    public bool IsGameStarted { get; private set; } = false;
    public bool IsGameOver { get; private set; } = false;
    public float CurrentTime { get; private set; } = 0f;

    private void Awake()
    {
        // The first instance persists across scene loads. A later one destroys itself and returns
        // before it can build a second UI or move the camera.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Add AudioSource
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;

        // Lock orientation to landscape for PC playback
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        // vSync is turned off because Unity honours targetFrameRate only when vSyncCount is zero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 61;

        // Load audio automatically if not assigned
        if (startGameSound == null) startGameSound = Resources.Load<AudioClip>("Audio/swoosh");
        if (timeAddedSound == null) timeAddedSound = Resources.Load<AudioClip>("Audio/correct");
        if (gameOverSound == null) gameOverSound = Resources.Load<AudioClip>("Audio/error");
        if (bombTickSound == null) bombTickSound = Resources.Load<AudioClip>("Audio/ui_click");
        if (finalZeroSound == null) finalZeroSound = Resources.Load<AudioClip>("Audio/error");

        // The font must be resolved before GenerateSystemUI runs, because that method assigns it
        // to every Text it creates.
        GetDefaultFont();
        GenerateSystemUI();
        
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            // This rotation is captured before the intro pose below replaces it, so the gameplay
            // rotation is the one authored in the scene.
            gameplayCameraRotation = mainCamera.transform.rotation;
            cameraSway = mainCamera.GetComponent<DesktopCameraSway>();
            if (cameraSway != null)
            {
                cameraSway.enabled = false;
            }
            mainCamera.transform.position = preStartCameraPosition;
            mainCamera.transform.rotation = Quaternion.Euler(preStartCameraEuler);
        }
        else
        {
            Debug.LogWarning("[QYGameManager] Main Camera not found, cannot apply intro camera position.");
        }
        CurrentTime = startingTime;
        
        startMenuPanel.SetActive(true);
        hudPanel.SetActive(false);
        failPanel.SetActive(false);
    }

    private void Update()
    {
        if (IsGameStarted && !IsGameOver)
        {
            // Time.deltaTime is scaled time, so a Time.timeScale of zero freezes the countdown.
            // RestartGame sets timeScale back to 1.
            CurrentTime -= Time.deltaTime;
            HandleBombTicking();

            // The flag makes this fire only once per round. If startingTime is 10 or less, it
            // fires on the first counting frame.
            if (!hasJumpedAtTenSeconds && CurrentTime <= 10f)
            {
                hasJumpedAtTenSeconds = true;
                VideoTimelineManager videoManager = EnsureVideoTimelineManager();
                if (videoManager != null)
                {
                    videoManager.JumpToTime(tenSecondsVideoTime);
                    Debug.Log($"[QYGameManager] 10 seconds remaining, jumped video to {tenSecondsVideoTime:F3}s");
                }
            }

            // Clamping to zero keeps an overshoot from showing as a negative value; for example,
            // 0.01 left minus a 0.02 frame would be -0.01. TriggerGameOver clears IsGameStarted,
            // so counting stops from the next frame.
            if (CurrentTime <= 0)
            {
                CurrentTime = 0;
                TriggerGameOver(false); // False means FAIL due to Time Out
            }
            
            UpdateTimerUI();
        }
    }

    /// <summary>
    /// Called by the start button built in GenerateSystemUI. It resets the round state, swaps the
    /// panels, and then starts the sound, the camera glide and the video.
    /// </summary>
    public void StartGame()
    {
        IsGameStarted = true;
        IsGameOver = false;
        CurrentTime = startingTime; // 恢复为30s挑战
        
        startMenuPanel.SetActive(false);
        hudPanel.SetActive(true);
        failPanel.SetActive(false);

        UpdateTimerUI();
        // CurrentTime was just reset to startingTime, so the remaining fraction is 1 and the first
        // tick comes 0.9 seconds after the start.
        nextTickPlayTime = Time.time + GetCurrentTickInterval();
        hasJumpedAtTenSeconds = false;
        if (audioSource != null && startGameSound != null)
        {
            audioSource.PlayOneShot(startGameSound);
        }
        
        Debug.Log("[QYGameManager] Game Started! 30 seconds on the clock.");

        // 移动摄像机到游戏位置（无论什么摄像机，只有移动成功才启动DesktopCameraSway）
        if (cameraMoveCoroutine != null)
        {
            StopCoroutine(cameraMoveCoroutine);
        }
        cameraMoveCoroutine = StartCoroutine(MoveCameraToGameplayPosition());

        // 启动视频播放
        VideoTimelineManager videoManager = EnsureVideoTimelineManager();
        if (videoManager != null)
        {
            videoManager.StartPlaybackFromTime(startVideoTime);
        }
        else
        {
            Debug.LogWarning("[QYGameManager] VideoTimelineManager.Instance is null, cannot start video.");
        }
    }

    /// <summary>
    /// Has no effect outside a running round. Negative seconds shorten the clock with a red flash
    /// and no sound, and zero also flashes red. If the clock falls to zero or below here, Update
    /// ends the round on its next frame.
    /// </summary>
    public void AddTime(float seconds)
    {
        if (!IsGameStarted || IsGameOver) return;
        
        CurrentTime += seconds;
        UpdateTimerUI();

        if (seconds > 0f && audioSource != null && timeAddedSound != null)
        {
            audioSource.PlayOneShot(timeAddedSound);
        }

        // Each call starts its own flash. Overlapping flashes each restore the colour they
        // captured when they began.
        StartCoroutine(FlashTimerColor(seconds > 0f ? Color.green : Color.red));
        Debug.Log($"[QYGameManager] Time modified by {seconds}s. Current Time: {CurrentTime:F1}s");
    }

    /// <summary>
    /// The IsGameOver guard makes every call after the first do nothing until StartGame clears it,
    /// so a win reported after a timeout is ignored.
    /// </summary>
    public void TriggerGameOver(bool isWin)
    {
        if (IsGameOver) return;

        IsGameOver = true;
        IsGameStarted = false;

        if (isWin)
        {
            Debug.Log("<color=green>[QYGameManager] GAME WIN!</color>");
            VideoTimelineManager videoManager = EnsureVideoTimelineManager();
            if (videoManager != null)
            {
                videoManager.JumpToTime(successVideoTime);
            }
            if (timerText != null) timerText.text = $"太强了 顶号成功！剩余时间：{CurrentTime:F3}s";
            if (failPanel != null) failPanel.SetActive(true);
            if (resultPanelBackground != null) resultPanelBackground.color = new Color(0f, 0.12f, 0.04f, 0.9f);
            // The title and hint both branch on CurrentTime > 10. For example, 12.5 seconds left
            // picks the first wording and the second rating tier; exactly 10.0 picks the second
            // wording but still the second tier, because GetSuccessRating uses >= 10.
            if (failTitleText != null) failTitleText.text = CurrentTime > 10f
                ? "什么！居然打败了10s直播延迟"
                : "顶号成功";
            if (failTitleText != null) failTitleText.color = new Color(0.35f, 1f, 0.55f, 1f);
            if (failHintText != null)
            {
                failHintText.text = CurrentTime > 10f
                    ? $"剩余时间：{CurrentTime:F3}s\n评价：{GetSuccessRating(CurrentTime)}\n什么！居然打败了10s直播延迟 你是人类吗？！"
                    : $"剩余时间：{CurrentTime:F3}s\n评价：{GetSuccessRating(CurrentTime)}\n虽然你顶号成功了 但是由于10s直播延迟 所以仍然失败了 悲";
            }
        }
        else
        {
            Debug.Log("<color=red>[QYGameManager] GAME OVER! TIME OUT!</color>");
            if (audioSource != null && finalZeroSound != null)
            {
                audioSource.PlayOneShot(finalZeroSound);
            }

            VideoTimelineManager videoManager = EnsureVideoTimelineManager();
            if (videoManager != null)
            {
                videoManager.JumpToTime(timeoutFailureVideoTime);
            }
            if (timerText != null) timerText.text = "TIME OUT";
            if (failPanel != null) failPanel.SetActive(true);
            // The background and title colours are set again on every outcome, because the panel
            // is shared with the win branch.
            if (resultPanelBackground != null) resultPanelBackground.color = new Color(0.08f, 0f, 0f, 0.88f);
            if (failTitleText != null) failTitleText.text = "挑战失败";
            if (failTitleText != null) failTitleText.color = new Color(1f, 0.2f, 0.2f, 1f);
            if (failHintText != null)
            {
                failHintText.text = "倒计时归零\n你的资产被卖光了";
            }
            
            // 当时间耗尽出局时，直接挑战失败不回归原视频
        }
    }

    /// <summary>
    /// Tries two built-in font names in turn and swallows any exception from the lookup. It then
    /// falls back to the first Font among all loaded objects. defaultFont stays null if none is
    /// found.
    /// </summary>
    private void GetDefaultFont()
    {
        try
        {
            defaultFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
        catch { }

        if (defaultFont == null)
        {
            try
            {
                defaultFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            catch { }
        }

        if (defaultFont == null)
        {
            Font[] fonts = Resources.FindObjectsOfTypeAll<Font>();
            if (fonts != null && fonts.Length > 0)
            {
                defaultFont = fonts[0];
            }
        }
    }

    private void GenerateSystemUI()
    {
        // 确保场景中有 EventSystem 以支持按钮点击
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject es = new GameObject("EventSystem");
            es.AddComponent<UnityEngine.EventSystems.EventSystem>();
            es.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        }

        // 巨硬UI架构：顶级Canvas，使用 ScreenSpaceCamera 极大提高渲染优先级
        rootCanvasObj = new GameObject("QYSystemCanvas");
        DontDestroyOnLoad(rootCanvasObj);
        
        Canvas canvas = rootCanvasObj.AddComponent<Canvas>();
        // In ScreenSpaceCamera mode, planeDistance 1 puts the UI just in front of the camera and
        // sortingOrder 999 draws it above lower-ordered canvases. It is bound to Camera.main as it
        // is when Awake runs.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = Camera.main;
        canvas.planeDistance = 1f; // 放置在摄像机最近的界面上
        canvas.sortingOrder = 999;
        
        CanvasScaler scaler = rootCanvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Positions and sizes below are in this 1920x1080 reference space and scale with the real
        // screen.
        scaler.referenceResolution = new Vector2(1920, 1080);
        
        rootCanvasObj.AddComponent<GraphicRaycaster>();

        // 1. Start Menu Panel (全屏黑底)
        startMenuPanel = new GameObject("StartMenuPanel");
        startMenuPanel.transform.SetParent(rootCanvasObj.transform, false);
        var menuRT = startMenuPanel.AddComponent<RectTransform>();
        // Anchors from 0 to 1 with zero offsets stretch the panel over the whole canvas; the HUD
        // and result panels use the same pattern.
        menuRT.anchorMin = Vector2.zero; menuRT.anchorMax = Vector2.one;
        menuRT.offsetMin = Vector2.zero; menuRT.offsetMax = Vector2.zero;
        var menuImg = startMenuPanel.AddComponent<Image>();
        menuImg.color = new Color(0f, 0f, 0f, 0.85f);

        // Start Menu Title
        GameObject titleObj = new GameObject("TitleText");
        titleObj.transform.SetParent(startMenuPanel.transform, false);
        var tRT = titleObj.AddComponent<RectTransform>();
        // A new RectTransform anchors at the centre, so this offset is measured from the middle of
        // the menu panel.
        tRT.anchoredPosition = new Vector2(0, 150);
        tRT.sizeDelta = new Vector2(800, 200);
        var tText = titleObj.AddComponent<Text>();
        tText.font = defaultFont;
        tText.text = "青鱼30S\n<size=40>你只有不到30s的时间</size>";
        tText.fontSize = 80;
        tText.alignment = TextAnchor.MiddleCenter;
        tText.color = Color.white;

        // Start Button
        GameObject startBtnObj = new GameObject("StartButton");
        startBtnObj.transform.SetParent(startMenuPanel.transform, false);
        var sBtnRT = startBtnObj.AddComponent<RectTransform>();
        sBtnRT.anchoredPosition = new Vector2(0, -100);
        sBtnRT.sizeDelta = new Vector2(400, 120);
        var sBtnImg = startBtnObj.AddComponent<Image>();
        sBtnImg.color = new Color(0.2f, 0.6f, 0.3f, 1f);
        var outline = startBtnObj.AddComponent<Outline>();
        outline.effectColor = Color.green;
        
        Button startBtn = startBtnObj.AddComponent<Button>();
        // The listener is added in code, so the button works without any Inspector wiring.
        startBtn.onClick.AddListener(StartGame);

        GameObject sTextObj = new GameObject("Text");
        sTextObj.transform.SetParent(startBtnObj.transform, false);
        var sTRT = sTextObj.AddComponent<RectTransform>();
        sTRT.anchorMin = Vector2.zero; sTRT.anchorMax = Vector2.one;
        sTRT.offsetMin = Vector2.zero; sTRT.offsetMax = Vector2.zero;
        var sText = sTextObj.AddComponent<Text>();
        sText.font = defaultFont;
        sText.text = "开始挑战";
        sText.fontSize = 50;
        sText.alignment = TextAnchor.MiddleCenter;
        sText.color = Color.white;

        GameObject creditObj = new GameObject("CreditText");
        creditObj.transform.SetParent(startMenuPanel.transform, false);
        var creditRT = creditObj.AddComponent<RectTransform>();
        // Anchor and pivot both sit at the bottom-right corner, so the offset keeps the text 30
        // units from the right edge and 20 from the bottom.
        creditRT.anchorMin = new Vector2(1f, 0f);
        creditRT.anchorMax = new Vector2(1f, 0f);
        creditRT.pivot = new Vector2(1f, 0f);
        creditRT.anchoredPosition = new Vector2(-30f, 20f);
        creditRT.sizeDelta = new Vector2(360f, 50f);
        var creditText = creditObj.AddComponent<Text>();
        creditText.font = defaultFont;
        creditText.text = "By cyvoTec";
        creditText.fontSize = 28;
        creditText.alignment = TextAnchor.LowerRight;
        creditText.color = new Color(1f, 1f, 1f, 0.75f);

        // 2. HUD Panel
        hudPanel = new GameObject("HUDPanel");
        hudPanel.transform.SetParent(rootCanvasObj.transform, false);
        var hudRT = hudPanel.AddComponent<RectTransform>();
        hudRT.anchorMin = Vector2.zero; hudRT.anchorMax = Vector2.one;
        hudRT.offsetMin = Vector2.zero; hudRT.offsetMax = Vector2.zero;

        GameObject timeObj = new GameObject("TimerText");
        timeObj.transform.SetParent(hudPanel.transform, false);
        var timeRT = timeObj.AddComponent<RectTransform>();
        // Anchored to the top centre with a top pivot, so the timer hangs 50 units below the top
        // edge at any aspect ratio.
        timeRT.anchorMin = new Vector2(0.5f, 1f); timeRT.anchorMax = new Vector2(0.5f, 1f);
        timeRT.pivot = new Vector2(0.5f, 1f);
        timeRT.anchoredPosition = new Vector2(0, -50);
        timeRT.sizeDelta = new Vector2(400, 100);
        
        timerText = timeObj.AddComponent<Text>();
        timerText.font = defaultFont;
        timerText.fontSize = 80;
        timerText.alignment = TextAnchor.MiddleCenter;
        timerText.color = Color.red;

        Outline timerOutline = timeObj.AddComponent<Outline>();
        timerOutline.effectColor = Color.black;
        timerOutline.effectDistance = new Vector2(2, -2);

        // 3. Fail / Win Panel
        failPanel = new GameObject("FailPanel");
        failPanel.transform.SetParent(rootCanvasObj.transform, false);
        var failRT = failPanel.AddComponent<RectTransform>();
        failRT.anchorMin = Vector2.zero; failRT.anchorMax = Vector2.one;
        failRT.offsetMin = Vector2.zero; failRT.offsetMax = Vector2.zero;
        
        resultPanelBackground = failPanel.AddComponent<Image>();
        resultPanelBackground.color = new Color(0.08f, 0f, 0f, 0.88f);
        // Turning off raycasts on the backdrop and texts leaves the retry button as the only
        // clickable element on the result panel.
        resultPanelBackground.raycastTarget = false;

        GameObject failTitleObj = new GameObject("FailTitle");
        failTitleObj.transform.SetParent(failPanel.transform, false);
        var failTitleRT = failTitleObj.AddComponent<RectTransform>();
        failTitleRT.anchorMin = new Vector2(0.5f, 0.5f);
        failTitleRT.anchorMax = new Vector2(0.5f, 0.5f);
        failTitleRT.pivot = new Vector2(0.5f, 0.5f);
        failTitleRT.anchoredPosition = new Vector2(0, 90);
        failTitleRT.sizeDelta = new Vector2(1100, 140);

        failTitleText = failTitleObj.AddComponent<Text>();
        failTitleText.font = defaultFont;
        failTitleText.fontSize = 72;
        failTitleText.alignment = TextAnchor.MiddleCenter;
        failTitleText.color = new Color(1f, 0.2f, 0.2f, 1f);
        failTitleText.raycastTarget = false;
        // Horizontal text wraps inside the 1100-unit width, while vertical overflow lets longer
        // messages spill past the box instead of being cut off.
        failTitleText.horizontalOverflow = HorizontalWrapMode.Wrap;
        failTitleText.verticalOverflow = VerticalWrapMode.Overflow;

        GameObject failHintObj = new GameObject("FailHint");
        failHintObj.transform.SetParent(failPanel.transform, false);
        var failHintRT = failHintObj.AddComponent<RectTransform>();
        failHintRT.anchorMin = new Vector2(0.5f, 0.5f);
        failHintRT.anchorMax = new Vector2(0.5f, 0.5f);
        failHintRT.pivot = new Vector2(0.5f, 0.5f);
        failHintRT.anchoredPosition = new Vector2(0, -40);
        failHintRT.sizeDelta = new Vector2(1100, 260);

        failHintText = failHintObj.AddComponent<Text>();
        failHintText.font = defaultFont;
        failHintText.fontSize = 32;
        failHintText.alignment = TextAnchor.MiddleCenter;
        failHintText.color = new Color(1f, 1f, 1f, 0.9f);
        failHintText.raycastTarget = false;
        failHintText.horizontalOverflow = HorizontalWrapMode.Wrap;
        failHintText.verticalOverflow = VerticalWrapMode.Overflow;

        GameObject retryBtnObj = new GameObject("RetryButton");
        retryBtnObj.transform.SetParent(failPanel.transform, false);
        var rBtnRT = retryBtnObj.AddComponent<RectTransform>();
        rBtnRT.anchorMin = new Vector2(0.5f, 0.5f);
        rBtnRT.anchorMax = new Vector2(0.5f, 0.5f);
        rBtnRT.pivot = new Vector2(0.5f, 0.5f);
        rBtnRT.anchoredPosition = new Vector2(0, -220);
        rBtnRT.sizeDelta = new Vector2(320, 90);
        var rBtnImg = retryBtnObj.AddComponent<Image>();
        rBtnImg.color = new Color(0.92f, 0.92f, 0.92f, 1f);
        var rBtnOutline = retryBtnObj.AddComponent<Outline>();
        rBtnOutline.effectColor = new Color(0f, 0f, 0f, 0.35f);
        rBtnOutline.effectDistance = new Vector2(2, -2);
        
        retryButton = retryBtnObj.AddComponent<Button>();
        retryButton.transition = Selectable.Transition.ColorTint;
        // The retry button reloads the whole scene through RestartGame rather than calling
        // StartGame again.
        retryButton.onClick.AddListener(RestartGame);

        GameObject rTextObj = new GameObject("Text");
        rTextObj.transform.SetParent(retryBtnObj.transform, false);
        var rTRT = rTextObj.AddComponent<RectTransform>();
        rTRT.anchorMin = Vector2.zero; rTRT.anchorMax = Vector2.one;
        rTRT.offsetMin = Vector2.zero; rTRT.offsetMax = Vector2.zero;
        var rText = rTextObj.AddComponent<Text>();
        rText.font = defaultFont;
        rText.text = "再次尝试";
        rText.fontSize = 40;
        rText.alignment = TextAnchor.MiddleCenter;
        rText.color = new Color(0.08f, 0.08f, 0.08f, 1f);
        rText.raycastTarget = false;
    }

    /// <summary>
    /// F3 formatting shows milliseconds, so 7.25 appears as 7.250s. The colour is recomputed on
    /// every call, so it shifts steadily as time drains.
    /// </summary>
    private void UpdateTimerUI()
    {
        if (timerText != null)
        {
            timerText.text = $"{CurrentTime:F3}s";
            timerText.color = GetTimerBaseColor();
        }
    }
    
    private IEnumerator FlashTimerColor(Color flashColor)
    {
        if (timerText == null) yield break;
        
        // The base colour is captured at the start, so the restore after the wait puts back the
        // colour from 0.3 seconds earlier.
        Color originalColor = GetTimerBaseColor();
        timerText.color = flashColor;
        timerText.transform.localScale = Vector3.one * 1.2f;
        
        // WaitForSeconds uses scaled time, so the flash lasts longer if Time.timeScale is lowered.
        yield return new WaitForSeconds(0.3f);
        
        if (timerText != null)
        {
            timerText.color = originalColor;
            timerText.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Schedules ticks against Time.time rather than counting frames, so the tick rate does not
    /// depend on frame rate. Nothing sounds once the clock reaches zero or a clip or source is
    /// missing.
    /// </summary>
    private void HandleBombTicking()
    {
        if (audioSource == null || bombTickSound == null || CurrentTime <= 0f) return;

        if (Time.time >= nextTickPlayTime)
        {
            // Volume rises as time drains. With 30 seconds total and 15 left, the fraction is 0.5
            // and the volume is 0.725. With 3 left, the fraction is 0.1 and the volume is 0.945.
            // Time above startingTime clamps to the quietest volume, 0.45.
            audioSource.PlayOneShot(bombTickSound, Mathf.Lerp(0.45f, 1f, 1f - Mathf.Clamp01(CurrentTime / startingTime)));
            nextTickPlayTime = Time.time + GetCurrentTickInterval();
        }
    }

    /// <summary>
    /// The interval goes from 0.9 seconds at a full clock to 0.12 at zero. For example, 15 of 30
    /// gives 0.51 seconds and 3 of 30 gives 0.198 seconds.
    /// </summary>
    private float GetCurrentTickInterval()
    {
        float urgency = Mathf.Clamp01(CurrentTime / startingTime);
        return Mathf.Lerp(0.12f, 0.9f, urgency);
    }

    /// <summary>
    /// Fades from white at a full clock to a strong red at zero. Half the time left gives (1,
    /// 0.575, 0.575).
    /// </summary>
    private Color GetTimerBaseColor()
    {
        float urgency = Mathf.Clamp01(CurrentTime / startingTime);
        return Color.Lerp(new Color(1f, 0.15f, 0.15f, 1f), Color.white, urgency);
    }

    /// <summary>
    /// Tiers are checked from highest to lowest with &gt;=, so each boundary value belongs to the
    /// higher tier. For example, 5.0 gets the third tier and 0.99 gets the last.
    /// </summary>
    private string GetSuccessRating(float remainingTime)
    {
        if (remainingTime >= 20f)
        {
            return "神之手速";
        }

        if (remainingTime >= 10f)
        {
            return "超强手速";
        }

        if (remainingTime >= 5f)
        {
            return "极限手速";
        }

        if (remainingTime >= 1f)
        {
            return "究极极限手速";
        }

        return "压线神操作";
    }

    /// <summary>
    /// Glides from the camera's current pose, not from the stored intro pose, so a glide restarted
    /// halfway continues smoothly from where the last one stopped.
    /// </summary>
    private IEnumerator MoveCameraToGameplayPosition()
    {
        if (mainCamera == null)
        {
            yield break;
        }

        Vector3 startPos = mainCamera.transform.position;
        Quaternion startRot = mainCamera.transform.rotation;
        float elapsed = 0f;

        while (elapsed < cameraMoveDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / cameraMoveDuration);
            // SmoothStep eases in and out. Because t is clamped, the unclamped Lerp and Slerp
            // below never overshoot.
            float smooth = Mathf.SmoothStep(0f, 1f, t);

            mainCamera.transform.position = Vector3.LerpUnclamped(startPos, gameplayCameraPosition, smooth);
            mainCamera.transform.rotation = Quaternion.SlerpUnclamped(startRot, gameplayCameraRotation, smooth);
            yield return null;
        }

        // The pose is set exactly after the loop, because the last interpolated frame can stop
        // short of it.
        mainCamera.transform.position = gameplayCameraPosition;
        mainCamera.transform.rotation = gameplayCameraRotation;

        // 摄像机到达游戏位置后再启用DesktopCameraSway
        if (cameraSway != null)
        {
            cameraSway.enabled = true;
        }

        cameraMoveCoroutine = null;
    }

    /// <summary>
    /// Looks for a manager in three steps: the singleton, then any instance in the scene, then a
    /// VideoPlayer that gets a manager attached. It returns null and logs an error if all three
    /// fail, so every caller checks for null.
    /// </summary>
    private VideoTimelineManager EnsureVideoTimelineManager()
    {
        // 1. 先检查单例
        if (VideoTimelineManager.Instance != null)
        {
            return VideoTimelineManager.Instance;
        }

        // 2. 场景里可能已经有 VideoTimelineManager 了
        VideoTimelineManager existingManager = FindObjectOfType<VideoTimelineManager>();
        if (existingManager != null)
        {
            Debug.Log("[QYGameManager] Found existing VideoTimelineManager in scene.");
            return existingManager;
        }

        // 3. 查找场景里的 VideoPlayer
        VideoPlayer vp = FindObjectOfType<VideoPlayer>();
        if (vp != null)
        {
            Debug.Log($"[QYGameManager] Found VideoPlayer on '{vp.gameObject.name}', auto-adding VideoTimelineManager.");
            
            // Reuses a manager that is already on the same object, so repeated calls never stack
            // components.
            VideoTimelineManager manager = vp.GetComponent<VideoTimelineManager>();
            if (manager == null)
            {
                manager = vp.gameObject.AddComponent<VideoTimelineManager>();
            }
            
            // The manager is pointed at the player explicitly, whether it was just added or found
            // already on the object.
            manager.videoPlayer = vp;
            return manager;
        }

        Debug.LogError("[QYGameManager] No VideoPlayer found in scene.");
        return null;
    }

    /// <summary>
    /// Resets Time.timeScale to 1 and then calls MorseCodeGameRuntime.ResetGlobalState before the
    /// reload.
    /// </summary>
    private void RestartGame()
    {
        Time.timeScale = 1f;
        MorseCodeGameRuntime.ResetGlobalState();

        // The canvas was marked DontDestroyOnLoad, so without this destroy a copy would remain in
        // the reloaded scene.
        if (rootCanvasObj != null)
        {
            Destroy(rootCanvasObj);
        }

        // Clearing Instance and destroying this persistent object lets the reloaded scene's own
        // manager claim the singleton in its Awake and build a fresh UI.
        Instance = null;
        Destroy(gameObject);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
