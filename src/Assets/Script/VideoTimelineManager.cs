/*
 * Controls one VideoPlayer through a static Instance. Callers seek to a time and play, and the two
 * branch methods jump to the configured success or failure second. The player is resolved on first
 * use, falling back to a VideoPlayer on the same object; without one, each call logs a warning and
 * does nothing.
 */
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// 直播视频时间轴：从指定时间开始播放、跳转，以及验证成功/失败的分支时间点
/// </summary>
public class VideoTimelineManager : MonoBehaviour
{
    public static VideoTimelineManager Instance { get; private set; }

    [Header("视频")]
    [Tooltip("直播画面的 VideoPlayer，不填则取同一物体上的")]
    public VideoPlayer videoPlayer;

    [Header("分支时间点")]
    [Tooltip("验证成功分支，单位秒")]
    public double successBranchTime = 150.0;
    [Tooltip("验证失败分支，单位秒")]
    public double failureBranchTime = 192.0;

    private void Awake()
    {
        // A later Awake replaces Instance, so with several managers the last one awakened wins.
        Instance = this;
    }

    // 跳到指定时间并开始播放
    public void StartPlaybackFromTime(double seconds)
    {
        VideoPlayer player = GetVideoPlayer();
        if (player == null) return;

        player.time = seconds;
        player.Play();
        Debug.Log($"[VideoTimelineManager] Playback started at {seconds:F3}s");
    }

    // 跳到指定时间并继续播放（没在播放就开始播放）
    public void JumpToTime(double seconds)
    {
        VideoPlayer player = GetVideoPlayer();
        if (player == null) return;

        player.time = seconds;
        // StartPlaybackFromTime always calls Play. Here Play is skipped while already playing, so
        // a jump leaves running playback undisturbed.
        if (!player.isPlaying)
        {
            player.Play();
        }
        Debug.Log($"[VideoTimelineManager] Jumped to {seconds:F3}s");
    }

    public void TriggerSuccessBranch()
    {
        JumpToTime(successBranchTime);
    }

    public void TriggerFailureBranch()
    {
        JumpToTime(failureBranchTime);
    }

    private VideoPlayer GetVideoPlayer()
    {
        if (videoPlayer == null)
        {
            videoPlayer = GetComponent<VideoPlayer>();
        }

        if (videoPlayer == null)
        {
            Debug.LogWarning("[VideoTimelineManager] No VideoPlayer assigned.");
        }
        return videoPlayer;
    }
}
