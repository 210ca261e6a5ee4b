/*
 * Switches UI panels behind a loading panel. ShowLoadingAndOpen resolves the durations and starts
 * a coroutine on this object. The coroutine shows the loading panel, waits a random time, hides
 * the current panel, shows the target, and hides the loading panel again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 界面切换：先显示加载界面，等一小段随机时间，再关掉当前界面、打开目标界面
/// </summary>
public class LoadingManager : MonoBehaviour
{
    public static LoadingManager Instance { get; private set; }

    [Header("加载界面")]
    [Tooltip("切换界面时显示的加载面板")]
    public GameObject loadingPanel;

    [Header("加载时长 (秒)")]
    [Tooltip("调用时传 -1 则使用这里的最短时长")]
    public float minLoadingTime = 0.3f;
    [Tooltip("调用时传 -1 则使用这里的最长时长")]
    public float maxLoadingTime = 0.6f;

    private void Awake()
    {
        Instance = this;

        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// 显示加载界面后从 currentPanel 切到 targetPanel；两者相同时即重新加载该界面
    /// minSeconds / maxSeconds 传 -1 表示使用默认时长
    /// </summary>
    public void ShowLoadingAndOpen(GameObject targetPanel, GameObject currentPanel, float minSeconds, float maxSeconds)
    {
        // Any negative value, not only -1, selects the inspector default; for example, (-1, 2)
        // waits between 0.3 and 2 seconds.
        float min = minSeconds < 0f ? minLoadingTime : minSeconds;
        float max = maxSeconds < 0f ? maxLoadingTime : maxSeconds;
        StartCoroutine(LoadingRoutine(targetPanel, currentPanel, min, max));
    }

    private IEnumerator LoadingRoutine(GameObject targetPanel, GameObject currentPanel, float minSeconds, float maxSeconds)
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(true);
        }

        // 先等待，再切换：调用方可能还要在当前界面上跑一小段协程
        yield return new WaitForSeconds(Random.Range(minSeconds, maxSeconds));

        // Null panels are skipped. When current and target are the same panel, it is switched off
        // and then on again, which reloads it.
        if (currentPanel != null)
        {
            currentPanel.SetActive(false);
        }

        if (targetPanel != null)
        {
            targetPanel.SetActive(true);
            Debug.Log($"[LoadingManager] Opened '{targetPanel.name}'");
        }

        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }
}
