/*
 * Keeps a phone-screen canvas glued to a moving phone model and turns pointer presses into phone
 * reactions. Start captures the canvas pose relative to the phone, and LateUpdate reapplies that
 * pose each frame unless the canvas is already parented under the phone. Update polls for a new
 * touch or left click: a press that is not over any UI drops the phone, and a press over UI that
 * hits no icon or button triggers the phone's miss feedback and a tap sound.
 * RebindFollowPoseToCurrentState recaptures the relative pose after the two have been
 * repositioned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; // 用于处理点击事件
using System.Collections.Generic;
using TMPro;

// 管理手机桌面的主UI，使其能够跟随手机模型的移动、旋转，并响应屏幕外的点击
public class DesktopPhoneUIManager : MonoBehaviour
{
    [Header("Dependencies")]
    [Tooltip("场景中控制手机物理动画的组件")]
    public PhoneInteract phoneInteract;
    
    [Header("Follow Settings")]
    [Tooltip("当无法从初始摆放自动计算时使用的备用位置偏移")]
    public Vector3 manualPositionOffset = new Vector3(0, 0, -0.01f); 
    [Tooltip("当无法从初始摆放自动计算时使用的备用旋转偏移")]
    public Vector3 manualRotationOffset = Vector3.zero;
    
    /// <summary>
    /// Rotation that, applied after the phone's rotation, reproduces the canvas rotation captured
    /// by CacheRelativePose.
    /// </summary>
    private Quaternion initialRelativeRotation = Quaternion.identity;
    
    [Header("Audio")]
    [Tooltip("点空的音效 (哒哒声)")]
    public AudioClip missClickSound;
    
    private AudioSource audioSource;
    
    public bool enableDebugLogs = false;

    private Canvas myCanvas;
    private Vector3 initialRelativePosition;
    /// <summary>
    /// Stays false until a capture succeeds, so LateUpdate can retry when Start could not capture
    /// yet.
    /// </summary>
    private bool hasRelativePose;

    void Start()
    {
        myCanvas = GetComponent<Canvas>();
        // Needs phoneInteract to be assigned already; otherwise the pose is captured on the first
        // LateUpdate that finds both objects.
        CacheRelativePose();
        
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 1.0f; // 3D
        }
        
        if (missClickSound == null)
        {
            missClickSound = Resources.Load<AudioClip>("Audio/click"); // 尝试加载
        }
    }

    /// <summary>
    /// Stores the canvas position in the phone's local space and its rotation relative to the
    /// phone. If the canvas starts more than 1 local unit away, for example 3 units, the manual
    /// offsets are used instead, while a canvas 0.01 units in front keeps its measured pose.
    /// </summary>
    private void CacheRelativePose()
    {
        if (phoneInteract == null || myCanvas == null) return;
        initialRelativePosition = phoneInteract.transform.InverseTransformPoint(myCanvas.transform.position);
        initialRelativeRotation = Quaternion.Inverse(phoneInteract.transform.rotation) * myCanvas.transform.rotation;

        if (initialRelativePosition.magnitude > 1f)
        {
             initialRelativePosition = manualPositionOffset;
             initialRelativeRotation = Quaternion.Euler(manualRotationOffset);
        }

        hasRelativePose = true;
    }

    /// <summary>
    /// Call after moving the canvas or phone relative to each other; the reason text only appears
    /// in the debug log.
    /// </summary>
    public void RebindFollowPoseToCurrentState(string reason)
    {
        if (myCanvas == null)
        {
            myCanvas = GetComponent<Canvas>();
        }

        CacheRelativePose();

        if (enableDebugLogs)
        {
            Debug.Log($"[DesktopPhoneUI] Rebind follow pose reason='{reason}' relPos={initialRelativePosition} relRot={initialRelativeRotation.eulerAngles}", this);
        }
    }

    void Update()
    {
        // 捕捉全局点击
        Vector2 pointerPosition;
        int pointerId;
        if (TryGetPointerDown(out pointerPosition, out pointerId))
        {
            CheckGlobalClick(pointerPosition, pointerId);
        }
    }
    
    /// <summary>
    /// Runs after the frame's Update calls, so the canvas reads the phone's pose after those calls
    /// have moved it.
    /// </summary>
    void LateUpdate()
    {
        if (phoneInteract != null && myCanvas != null)
        {
            // A canvas under the phone is already carried by the hierarchy, so writing its pose
            // here would be redundant.
            if (myCanvas.transform.IsChildOf(phoneInteract.transform))
            {
                return;
            }

            if (!hasRelativePose)
            {
                CacheRelativePose();
            }

            myCanvas.transform.position = phoneInteract.transform.TransformPoint(initialRelativePosition);
            myCanvas.transform.rotation = phoneInteract.transform.rotation * initialRelativeRotation;
        }
    }
    
    /// <summary>
    /// A press that is not over UI, or one made with no EventSystem at all, counts as a tap off the
    /// screen; the phone is dropped only when it is not already animating.
    /// </summary>
    private void CheckGlobalClick(Vector2 pointerPosition, int pointerId)
    {
        if (EventSystem.current == null || !IsPointerOverCurrentPointer(pointerId))
        {
            if (phoneInteract != null)
            {
                Debug.Log($"[DesktopPhoneUI] Click outside phone screen mousePos={pointerPosition} phonePos={phoneInteract.transform.position} phoneRot={phoneInteract.transform.rotation.eulerAngles}", this);
                if (!phoneInteract.IsMotionAnimating)
                {
                    phoneInteract.DropPhone();
                }
            }
            return;
        }

        // 执行Raycast UI射线检测
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = pointerPosition
        };
        
        // A fresh event at the press position is raycast against every UI raycaster, so one tap
        // can return several layered hits.
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        
        bool hitValidObject = false;
        
        // Only the hit object itself is checked for BouncingIcon, DodgingButton or Button; a hit
        // on a child graphic of a button does not count.
        foreach (RaycastResult result in results)
        {
            GameObject hitObj = result.gameObject;
            // 如果射线打中了我们的图标 (BouncingIcon 或 DodgingButton) 或者系统按键
            if (hitObj.GetComponent<BouncingIcon>() != null || 
                hitObj.GetComponent<DodgingButton>() != null || 
                hitObj.GetComponent<Button>() != null)
            {
                hitValidObject = true;
                break;
            }
        }
        
        // The press landed on UI such as the screen background but on nothing interactive, so it
        // gets the miss feedback and the tap sound.
        if (!hitValidObject)
        {
            if (phoneInteract != null)
            {
                phoneInteract.TriggerMissClickFeedback();
            }
            
            if (audioSource != null && missClickSound != null)
            {
                audioSource.PlayOneShot(missClickSound);
            }
        }
    }

    /// <summary>
    /// Reports at most one press per frame: the first touch in the Began phase wins, and the mouse
    /// is checked only when no touch began.
    /// </summary>
    private bool TryGetPointerDown(out Vector2 pointerPosition, out int pointerId)
    {
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    pointerPosition = touch.position;
                    pointerId = touch.fingerId;
                    return true;
                }
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            pointerPosition = Input.mousePosition;
            // -1 marks the mouse, which IsPointerOverCurrentPointer sends to the parameterless
            // overload.
            pointerId = -1;
            return true;
        }

        pointerPosition = Vector2.zero;
        pointerId = -1;
        return false;
    }

    private bool IsPointerOverCurrentPointer(int pointerId)
    {
        if (EventSystem.current == null) return false;
        return pointerId >= 0
            ? EventSystem.current.IsPointerOverGameObject(pointerId)
            : EventSystem.current.IsPointerOverGameObject();
    }
}
