/*
 * Moves a phone between its resting pose and a hand-held target in front of the camera and drives
 * the steps in between. In play mode, a click on the phone's collider arcs it to holdTarget and
 * then eases a URP depth-of-field override onto it. Once there it is snapped to the target each
 * frame, and a second click plays a tilt feedback and activates the unlock minigame. DropPhone
 * arcs it back to the pose saved when play began, switching off depth of field and the minigame.
 * In the editor, a toggle previews the held pose.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections;

/// <summary>
/// ExecuteAlways lets Update and OnValidate run in edit mode for the preview toggle; each play-only
/// path checks Application.isPlaying first.
/// </summary>
[ExecuteAlways]
public class PhoneInteract : MonoBehaviour
{
    [Header("Animation")]
    public Transform playerCamera;      // 拖入你的 Player >  Main Camera
    public Transform holdTarget;        // 拖入刚刚创建的那个目标点
    [Header("Curve")]
    public float animationDuration = 0.6f; // 动画持续时间（加长，让曲线更明显）
    public float curveHeight = 0.2f;       // 窗口化图标弧线的高度
    public bool previewEndPosition = false; // 开启此项在Editor下预览终点位置
    
    // 核心大招：动态曲线！你可以在 Inspector 里随便拉曲线，设定任何奇形怪状的运动
    public AnimationCurve easeCurve = CreateDefaultEaseCurve();

    [Header("Depth Of Field")]
    public Volume globalVolume;         // 拖入 Global Volume
    public float targetFocusDistance = 0.4f; // 焦点对准手机的距离（根据你的物体大小调整）
    public float targetFocalLength = 44f; // 焦段44mm，匹配真实手机摄像头

    [Header("Interactive Feedback")]
    [Tooltip("点击手机时的回馈音效")]
    public AudioClip clickSound;         // 点击音效
    private AudioSource audioSource;      // 用于播放音效

    /// <summary>
    /// World pose saved before previewing and at play start; the drop animation lands here. It is
    /// serialized so it persists with the object, and hasStoredPreviewPose marks it as not yet
    /// restored.
    /// </summary>
    [SerializeField, HideInInspector] private Vector3 storedWorldPosition;
    [SerializeField, HideInInspector] private Quaternion storedWorldRotation = Quaternion.identity;
    [SerializeField, HideInInspector] private Vector3 storedLocalScale = Vector3.one;
    [SerializeField, HideInInspector] private bool hasStoredPreviewPose = false;

    private DepthOfField dofComponent;
    
    private Collider phoneCollider;
    /// <summary>
    /// isPickedUp spans pick-up start to drop end; isAtTarget and isUnlockingStarted are set by the
    /// finished pick-up and the unlock click, and both are cleared by DropPhone.
    /// </summary>
    private bool isPickedUp;
    private bool isAtTarget;
    private bool isUnlockingStarted;
    
    // --- 以下是交互反馈变量 ---
    // 纯代码反馈姿态，这样就算点击打断协程也不会把手机转角永久锁死
    private Quaternion feedbackRotation = Quaternion.identity;
    public GameObject lockMinigame; // 拖入场景里的手机解锁小游戏对象
    public DesktopPhoneUIManager desktopPhoneUIManager;
    /// <summary>
    /// True while a pick-up or drop coroutine owns the transform; Update ignores input and new
    /// moves are refused meanwhile.
    /// </summary>
    private bool isMotionAnimating;
    private bool isPlayingMissFeedback;

    public bool IsMotionAnimating => isMotionAnimating;

    /// <summary>
    /// The default curve rises steeply, overshoots to 1.05 at 60% of the duration and settles at 1.
    /// The clamped wrap modes hold the end values for inputs outside 0..1.
    /// </summary>
    private static AnimationCurve CreateDefaultEaseCurve()
    {
        var curve = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 1.5f),
            new Keyframe(0.6f, 1.05f, 0f, 0f),
            new Keyframe(1f, 1f, -0.2f, 0f));
        curve.preWrapMode = WrapMode.ClampForever;
        curve.postWrapMode = WrapMode.ClampForever;
        return curve;
    }

    [ContextMenu("Use Default Pickup Ease")]
    private void UseDefaultPickupEase()
    {
        easeCurve = CreateDefaultEaseCurve();
    }

    private void OnEnable()
    {
        CacheReferences();

        if (!Application.isPlaying)
        {
            return;
        }

        // 带着终点预览进入运行时，先回到预览前记下的原位，再记录为放回的位置
        if (previewEndPosition && hasStoredPreviewPose)
        {
            // Returning to the pre-preview pose first means that pose, not the held one, is stored
            // below as the drop destination; the toggle is then cleared.
            RestoreStoredPose();
        }

        StoreCurrentPose();
        previewEndPosition = false;
    }

    void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        CacheReferences();
        StoreCurrentPose();
        if (desktopPhoneUIManager == null)
        {
            // Passing true also searches inactive objects.
            desktopPhoneUIManager = FindObjectOfType<DesktopPhoneUIManager>(true);
        }
    }

    void Update()
    {
        // In edit mode the preview is reapplied every frame so the phone follows holdTarget while
        // it is moved; once toggled off, the saved pose is restored a single time.
        if (!Application.isPlaying)
        {
            if (previewEndPosition)
            {
                ApplyPreviewPose();
            }
            else if (hasStoredPreviewPose)
            {
                RestoreStoredPose();
            }

            return;
        }

        if (isMotionAnimating)
        {
            return;
        }

        // 已经拿在手上、尚未开始解锁时，点击手机进入解锁阶段
        if (isAtTarget && !isUnlockingStarted)
        {
            // 到达目标后，继续修正姿势以跟随本地空对象动态跳动（防止被立穿或者飘出）
            SnapToTargetPose();

            // The raycast reports the nearest hit, so only a click whose first hit is the phone's
            // own collider starts the unlock step; anything in front of it blocks the click.
            if (Input.GetMouseButtonDown(0))
            {
                Camera cam = playerCamera.GetComponent<Camera>();
                if (cam != null)
                {
                    Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out RaycastHit hit))
                    {
                        if (hit.collider == phoneCollider)
                        {
                            StartCoroutine(ClickFeedbackRoutine());
                        }
                    }
                }
            }
            return;
        }

        // 点住过程中，持续跟随头部固定点（彻底消除上一帧停顿）
        if (isPickedUp)
        {
            // Reached once unlocking has begun (isAtTarget with isUnlockingStarted). It keeps the
            // phone on holdTarget with the feedback tilt, and returning skips the pick-up click
            // check below.
            SnapToTargetPose();
            return;
        }

        // Only the resting phone gets this far.
        if (playerCamera == null || holdTarget == null) return;

        // 当鼠标左键按下的瞬间
        if (Input.GetMouseButtonDown(0))
        {
            Camera mainCam = playerCamera.GetComponent<Camera>();
            if (mainCam == null) return;
            Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // 发射射线
            if (Physics.Raycast(ray, out hit))
            {
                // 检查打到的物体是不是这部手机
                if (hit.collider == phoneCollider)
                {
                    // 开始协程播放位移与曲线动画
                    StartCoroutine(PickUpAnimationRoutine());
                }
            }
        }
    }

    // 修改 OnValidate 方法，在 Inspector 开启开关时才即时预览动画
    void OnValidate()
    {
        // OnValidate runs after inspector edits, so flipping the toggle previews or restores at
        // once in edit mode.
        CacheReferences();

        if (Application.isPlaying)
        {
            return;
        }

        if (previewEndPosition)
        {
            ApplyPreviewPose();
        }
        else if (hasStoredPreviewPose)
        {
            RestoreStoredPose();
        }
    }

    /// <summary>
    /// References are cached lazily. dofComponent stays null when the volume, its profile or a
    /// DepthOfField override is missing, and each depth-of-field step is started or skipped on that
    /// check.
    /// </summary>
    private void CacheReferences()
    {
        if (phoneCollider == null)
        {
            phoneCollider = GetComponent<Collider>();
        }

        // 景深控制
        if (globalVolume != null && globalVolume.profile != null)
        {
            // 寻求 Global Volume 里面的景深组件
            globalVolume.profile.TryGet(out dofComponent);
        }
    }

    private void StoreCurrentPose()
    {
        storedWorldPosition = transform.position;
        storedWorldRotation = transform.rotation;
        storedLocalScale = transform.localScale;
        hasStoredPreviewPose = true;
    }

    /// <summary>
    /// Saves the current pose first if none is stored, so turning the preview off can bring the
    /// phone back; scale is kept at the stored value.
    /// </summary>
    private void ApplyPreviewPose()
    {
        if (holdTarget == null)
        {
            return;
        }

        if (!hasStoredPreviewPose)
        {
            StoreCurrentPose();
        }

        GetTargetWorldPose(out Vector3 targetPosition, out Quaternion targetRotation);
        transform.position = targetPosition;
        transform.rotation = targetRotation;
        transform.localScale = storedLocalScale;
    }

    private void RestoreStoredPose()
    {
        transform.position = storedWorldPosition;
        transform.rotation = storedWorldRotation;
        transform.localScale = storedLocalScale;
        // Clearing the flag lets later edit-mode moves stand instead of being overwritten by this
        // pose.
        hasStoredPreviewPose = false; // 还原一次即可，之后允许在编辑器里自由摆放
    }

    /// <summary>
    /// Without holdTarget the phone's own current pose is returned, so callers leave it where it
    /// is.
    /// </summary>
    private void GetTargetWorldPose(out Vector3 targetPosition, out Quaternion targetRotation)
    {
        if (holdTarget != null)
        {
            targetPosition = holdTarget.position;
            targetRotation = holdTarget.rotation;
            return;
        }

        targetPosition = transform.position;
        targetRotation = transform.rotation;
    }

    private void SnapToTargetPose()
    {
        GetTargetWorldPose(out Vector3 targetPosition, out Quaternion targetRotation);
        transform.position = targetPosition;
        // feedbackRotation is multiplied on the right, so the tilt uses the target's local axes.
        transform.rotation = targetRotation * feedbackRotation;
        transform.localScale = storedLocalScale;
    }

    // --- 拿起动画 ---
    private IEnumerator PickUpAnimationRoutine()
    {
        // Refuses to start over a running move; the flag stays set until the final step below.
        if (isMotionAnimating)
        {
            yield break;
        }

        isMotionAnimating = true;
        isPickedUp = true;

        if (phoneCollider != null)
        { 
            phoneCollider.enabled = false; // 动画期间关掉碰撞
        }

        Vector3 startPosition = transform.position;
        Quaternion startRotation = transform.rotation;
        Vector3 originalScale = transform.localScale;

        float elapsedTime = 0f;

        // If animationDuration is zero or less the loop is skipped and the phone snaps straight to
        // the target.
        while (elapsedTime < animationDuration)
        {
            elapsedTime += Time.deltaTime;
            float linearProgress = Mathf.Clamp01(elapsedTime / animationDuration);
            
            // 核心：使用 easeCurve 决定动画的曲线均匀速度！
            float curveProgress = easeCurve.Evaluate(linearProgress); 

            // === 图标窗口化核心：终点是脸旁边的空对象 ===
            GetTargetWorldPose(out Vector3 targetPosition, out Quaternion targetRotation);

            // === 弧线轨迹（在起点和终点的中间往上抬一点） ===
            Vector3 controlPoint = Vector3.Lerp(startPosition, targetPosition, 0.5f) + Vector3.up * curveHeight;
            
            // These two lerps and the next form a quadratic Bezier through a point raised
            // curveHeight above the midpoint; at progress 0.5 the arc sits curveHeight/2 above the
            // straight line. The target is re-read each frame, so a moving holdTarget is tracked.
            // Unclamped lerps let the curve's 1.05 overshoot carry past the target before
            // settling.
            Vector3 positionA = Vector3.LerpUnclamped(startPosition, controlPoint, curveProgress);
            Vector3 positionB = Vector3.LerpUnclamped(controlPoint, targetPosition, curveProgress);
            
            transform.position = Vector3.LerpUnclamped(positionA, positionB, curveProgress);
            
            // === 缩放与旋转也用 curveProgress ===
            transform.rotation = Quaternion.SlerpUnclamped(startRotation, targetRotation, curveProgress);
            
            // 动画期间强制保证缩放不被继承层级破坏
            transform.localScale = originalScale;
            
            yield return null;
        }

        // 动作结束前，最后锁定正确的位置（防止动画生硬中断卡顿）
        SnapToTargetPose();
        transform.localScale = originalScale;
        
        // 动作完毕！手机已经在手上了。
        if (phoneCollider != null) 
        {
            phoneCollider.enabled = true; // 重新开启碰撞，以便点击手机开始解锁
        }
        // Setting this hands the phone to Update's held-pose path and unlock click check once
        // isMotionAnimating clears below.
        isAtTarget = true;
        
        // (关键的还在这里) 动画完了之后，激活后期景深，镜头会慢慢把焦点推到这部手机上
        if (dofComponent != null)
        {
            StartCoroutine(FocusDepthOfFieldRoutine());
        }

        isMotionAnimating = false;
    }

    // --- 景深对焦动画 (为了更好的沉浸感，不要瞬间转，加一个小过渡) ---
    private IEnumerator FocusDepthOfFieldRoutine()
    {
        EnableDepthOfFieldOverrides();

        // Starts from the current values, so a later pick-up eases from wherever the previous
        // focus left them.
        float startFocusDistance = dofComponent.focusDistance.value;
        float startFocalLength = dofComponent.focalLength.value;

        float elapsedTime = 0f;
        float defocusDuration = 0.3f; // 跟随良好的 0.3 秒过渡

        // Linear 0.3 s ease; for example, from a focus distance of 10 to 0.4, at 0.15 s it is 5.2.
        while (elapsedTime < defocusDuration)
        {
            elapsedTime += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsedTime / defocusDuration);

            dofComponent.focusDistance.value = Mathf.Lerp(startFocusDistance, targetFocusDistance, progress);
            dofComponent.focalLength.value = Mathf.Lerp(startFocalLength, targetFocalLength, progress);

            yield return null;
        }
    }

    private void EnableDepthOfFieldOverrides()
    {
        // Bokeh mode is forced because focusDistance and focalLength drive that mode; the other
        // parameters are marked overridden so the profile's own values for them are used.
        dofComponent.active = true;

        dofComponent.mode.overrideState = true;
        dofComponent.mode.value = DepthOfFieldMode.Bokeh;

        dofComponent.focusDistance.overrideState = true;
        dofComponent.focalLength.overrideState = true;
        dofComponent.aperture.overrideState = true;
        dofComponent.bladeCount.overrideState = true;
        dofComponent.bladeCurvature.overrideState = true;
        dofComponent.bladeRotation.overrideState = true;
        dofComponent.gaussianStart.overrideState = true;
        dofComponent.gaussianEnd.overrideState = true;
        dofComponent.gaussianMaxRadius.overrideState = true;
        dofComponent.highQualitySampling.overrideState = true;
    }

    // --- 点击时的弹窗回馈效果 ---
    private IEnumerator ClickFeedbackRoutine()
    {
        // Set first so Update stops looking for the unlock click while this routine runs.
        isUnlockingStarted = true; // 标记已经正式进入解锁阶段，禁用二次点击

        // 关闭手机碰撞
        if (phoneCollider != null)
        {
            phoneCollider.enabled = false;
        }

        if (clickSound != null)
        {
            // The AudioSource is added on the first click only and reused afterwards.
            if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.PlayOneShot(clickSound);
        }

        // 手机弹开、下俯特效 (加速)
        float pushDuration = 0.15f;
        float pushElapsed = 0f;
        
        // 找到下俯转轴 (local空间): 让手机向前（屏幕方向）翻倒，增加少许随机弹跳角度使其不那么枯燥
        float targetTiltX = Random.Range(-12f, -18f); // 向屏幕前方下压
        float targetTiltZ = Random.Range(-8f, 12f);   // 随机侧倾

        while (pushElapsed < pushDuration)
        {
            pushElapsed += Time.deltaTime;
            float pushProgress = Mathf.Clamp01(pushElapsed / pushDuration);
            // 使用 Sin 波实现按下又弹起的震颤效果
            float wave = Mathf.Sin(pushProgress * Mathf.PI); 

            float currentTiltX = targetTiltX * wave;
            float currentTiltZ = targetTiltZ * wave;

            // 建立一个"反馈角度层": 纯角度微调，叠加在贴合 holdTarget 的世界姿态上方
            feedbackRotation = Quaternion.Euler(currentTiltX, 0f, currentTiltZ);
            
            yield return null;
        }

        // 动作结束后，恢复默认轴向
        feedbackRotation = Quaternion.identity;

        // 唤醒解锁小游戏面板，由它自身处理解锁流程
        if (lockMinigame != null)
        {
            lockMinigame.SetActive(true);
            // DontRequireReceiver keeps the call silent when nothing on the object handles
            // StartMinigame.
            lockMinigame.SendMessage("StartMinigame", SendMessageOptions.DontRequireReceiver);
        }
    }

    // 供外部脚本（如头戴UI的返回键）调用：让手机带着动画放回原位
    public void DropPhone()
    {
        // A drop requested during a move is ignored rather than queued.
        if (isMotionAnimating)
        {
            return;
        }

        if (isPickedUp)
        {
            // 核心状态机重置：必须把【解锁阶段】的标志位清除
            isAtTarget = false;
            // Clearing these stops Update's held-phone click path; during the drop Update already
            // returns early because of isMotionAnimating.
            isUnlockingStarted = false;

            StartCoroutine(DropAnimationRoutine());
        }
    }

    // 供外部脚本调用：让景深失效，恢复清晰视野
    public void DisableDepthOfField()
    {
        if (dofComponent != null)
        {
            dofComponent.active = false;
        }
    }

    private IEnumerator DropAnimationRoutine()
    {
        if (isMotionAnimating)
        {
            yield break;
        }

        isMotionAnimating = true;

        if (phoneCollider != null)
        {
            phoneCollider.enabled = false; // 暂时关碰撞防止滑动冲突
        }

        Vector3 startPosition = transform.position;
        Quaternion startRotation = transform.rotation;
        Vector3 originalScale = transform.localScale;

        float elapsedTime = 0f;

        while (elapsedTime < animationDuration)
        {
            elapsedTime += Time.deltaTime;
            float linearProgress = Mathf.Clamp01(elapsedTime / animationDuration);
            
            // SmoothStep replaces the pick-up curve, giving an ease-in-out return with no
            // overshoot.
            float curveProgress = Mathf.SmoothStep(0f, 1f, linearProgress);

            // 终点回到记录的原始位置
            Vector3 targetPosition = storedWorldPosition;
            Quaternion targetRotation = storedWorldRotation;

            // 叠加一个弧线轨迹给落下来的物体
            Vector3 controlPoint = Vector3.Lerp(startPosition, targetPosition, 0.5f) + Vector3.up * curveHeight;
            Vector3 positionA = Vector3.LerpUnclamped(startPosition, controlPoint, curveProgress);
            Vector3 positionB = Vector3.LerpUnclamped(controlPoint, targetPosition, curveProgress);
            transform.position = Vector3.Lerp(positionA, positionB, curveProgress);
            
            // 局部倾斜角平稳还原
            transform.rotation = Quaternion.Slerp(startRotation, targetRotation, curveProgress);
            
            // 防继承
            transform.localScale = originalScale;

            yield return null;
        }

        // 动画完毕：严格恢复至原始位置
        transform.position = storedWorldPosition;
        transform.rotation = storedWorldRotation;
        transform.localScale = originalScale;
        
        if (phoneCollider != null)
        {
            phoneCollider.enabled = true; // 重开碰撞，让它能被射线再次探测
        }
        
        // Cleared only now, so the click-to-pick-up path in Update reopens after the phone has
        // landed.
        isPickedUp = false; 
        
        // 回位时关闭景深模糊，让画面再次清晰
        if (dofComponent != null)
        {
            dofComponent.active = false;
        }
        
        if (lockMinigame != null) 
        {
            // The minigame is hidden whatever its progress.
            lockMinigame.SetActive(false); // 手机归位时，强制关闭解锁游戏，无论目前进度如何
        }

        if (desktopPhoneUIManager != null)
        {
            desktopPhoneUIManager.RebindFollowPoseToCurrentState("Phone reached drop target");
        }

        isMotionAnimating = false;
    }

    public void TriggerMissClickFeedback()
    {
        // Miss feedback runs only while the phone is held after the unlock click, and never while
        // a previous miss feedback is still playing.
        if (isPickedUp && isUnlockingStarted && !isPlayingMissFeedback)
        {
            StartCoroutine(MissClickFeedbackRoutine());
        }
    }

    private IEnumerator MissClickFeedbackRoutine()
    {
        isPlayingMissFeedback = true;
        
        // A shorter 0.1 s dip with smaller tilts than the unlock click, written to the same
        // feedbackRotation; it resets to identity and clears its flag when done.
        float duration = 0.1f;
        float elapsed = 0f;
        
        // 比成功点击更急促、更细微的回弹角度
        float targetTiltX = Random.Range(-5f, -8f); 
        float targetTiltZ = Random.Range(-4f, 6f);   

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            float wave = Mathf.Sin(progress * Mathf.PI); 

            float currentTiltX = targetTiltX * wave;
            float currentTiltZ = targetTiltZ * wave;

            feedbackRotation = Quaternion.Euler(currentTiltX, 0f, currentTiltZ);
            
            yield return null;
        }

        feedbackRotation = Quaternion.identity;
        isPlayingMissFeedback = false;
    }
}
