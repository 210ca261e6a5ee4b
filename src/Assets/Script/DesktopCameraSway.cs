/*
 * Turns one-finger swipes or left-mouse drags into a small, bounded camera sway that eases back to
 * centre once input stops. Each Update first folds this frame's screen motion into a look offset
 * held within -1..1 per axis. It then scales that offset by swayRange into pitch and yaw on top of
 * the rotation captured in Start. With a focus target set, the result is blended halfway toward
 * facing the target, and the camera's real rotation is eased toward it every frame.
 */
using UnityEngine;

/// <summary>
/// 该脚本实现稳固的视角体验：
/// 1. 将视角锁定在一个固定的虚拟注视点（或电脑屏幕上）
/// 2. 玩家滑动时，允许镜头在极小范围内游移和跟随触摸滑动
/// 3. 松手后能够以缓动方式弹回视角正中央
/// </summary>
public class DesktopCameraSway : MonoBehaviour
{
    [Header("焦点设置 (Focus)")]
    [Tooltip("摄像机一直注视的目标（建议拖入场景里的电脑主屏幕）。如果不填，会默认锁定在初始的正前方。")]
    public Transform focusTarget;
    [Tooltip("没填 focusTarget 时的默认注视距离 (也就是虚拟焦点多远)")]
    public float defaultFocusDistance = 1f;

    [Header("平移跟随设置 (Sway)")]
    [Tooltip("屏幕滑动带来的最大偏移角度 (X左右, Y上下)")]
    public Vector2 swayRange = new Vector2(5f, 3f);
    [Tooltip("跟随屏幕滑动的平滑过渡速度 (越大越跟手，越小越顺滑)")]
    public float smoothSpeed = 6f;

    [Header("触屏/拖动")]
    [Tooltip("屏幕相对滑动灵敏度，越大越容易转动")]
    public float swipeSensitivity = 2.4f;
    [Tooltip("松手后回中的速度")]
    public float recenterSpeed = 3.5f;

    /// <summary>
    /// Orientation captured in Start; every sway angle is applied on top of it, so this is the
    /// centre the view returns to.
    /// </summary>
    private Quaternion initialRotation;
    private Vector3 initialPosition;
    private Vector3 virtualFocusPoint; // 锁定的虚拟空间中的注视点 
    /// <summary>
    /// Look offset in units of swayRange, each axis clamped to -1..1; for example x = 0.5 with
    /// swayRange.x = 5 gives 2.5 degrees of yaw.
    /// </summary>
    private Vector2 accumulatedLook;
    /// <summary>
    /// Becomes true after the first held frame, so that frame only records a position instead of
    /// measuring against a stale lastMousePosition.
    /// </summary>
    private bool hasMouseDragLastFrame;
    private Vector3 lastMousePosition;

    void Start()
    {
        initialPosition = transform.position;
        initialRotation = transform.rotation;

        // 如果没有绑定焦点屏幕，就生成一个虚拟焦点在相机正前方几米的地方
        if (focusTarget == null)
        {
            virtualFocusPoint = initialPosition + (initialRotation * Vector3.forward * defaultFocusDistance);
        }
    }

    void Update()
    {
        UpdateRelativeScreenLook();

        // The vertical offset is negated because a positive X rotation pitches down in Unity, so
        // dragging upward tilts the view up.
        Quaternion lookRotation = initialRotation * Quaternion.Euler(
            accumulatedLook.y * -swayRange.y,
            accumulatedLook.x * swayRange.x,
            0f
        );

        if (focusTarget != null)
        {
            // Keep the image-fit camera pointed at the display while allowing a small angle sway.
            Quaternion toTarget = Quaternion.LookRotation(focusTarget.position - transform.position);
            // Weight 0.5 meets halfway between facing the target and the swayed rotation, so part
            // of the sway survives while the camera stays oriented toward the target.
            lookRotation = Quaternion.Slerp(toTarget, lookRotation, 0.5f);
        }

        // 处理呼吸感：平滑地随着左右/上下位移跟随过来 (Sway)
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * smoothSpeed);
    }

    private void UpdateRelativeScreenLook()
    {
        bool hasInput = false;
        Vector2 screenDelta = Vector2.zero;

        // Touch takes priority over the mouse, and only the first touch counts. Only frames where
        // it moved count as input, so a resting finger lets the view recenter.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Moved)
            {
                // Dividing by screen size keeps the sway independent of resolution: a 270-pixel
                // swipe on a 1080-wide screen gives 0.25, times 2.4 = 0.6 of the yaw range. Max(1,
                // …) avoids dividing by zero.
                screenDelta = new Vector2(
                    touch.deltaPosition.x / Mathf.Max(1f, Screen.width),
                    touch.deltaPosition.y / Mathf.Max(1f, Screen.height)
                ) * swipeSensitivity;
                hasInput = true;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 mousePosition = Input.mousePosition;
            if (hasMouseDragLastFrame)
            {
                Vector3 mouseDelta = mousePosition - lastMousePosition;
                screenDelta = new Vector2(
                    mouseDelta.x / Mathf.Max(1f, Screen.width),
                    mouseDelta.y / Mathf.Max(1f, Screen.height)
                ) * swipeSensitivity;
                hasInput = true;
            }

            lastMousePosition = mousePosition;
            hasMouseDragLastFrame = true;
        }
        else
        {
            hasMouseDragLastFrame = false;
        }

        if (hasInput)
        {
            accumulatedLook += screenDelta;
            accumulatedLook.x = Mathf.Clamp(accumulatedLook.x, -1f, 1f);
            accumulatedLook.y = Mathf.Clamp(accumulatedLook.y, -1f, 1f);
        }
        else
        {
            // Without input the offset shrinks by a frame-rate dependent fraction: at 60 fps and
            // recenterSpeed 3.5, about 5.8% of what remains each frame, so it approaches zero
            // without landing on it exactly.
            accumulatedLook = Vector2.Lerp(accumulatedLook, Vector2.zero, Time.deltaTime * recenterSpeed);
        }
    }
}
