/*
 * Follows the game manager from menu to result: the start button, the camera glide into the
 * gameplay pose, the countdown and its video jumps, time-out, retry and a late win. Video.time and
 * the HUD texts serve as the evidence of each stage.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Play;

// QYGameManager：开始、倒计时、结果面板、再次尝试
public class GameFlowTests
{
    /// <summary>
    /// The camera pose the start glide must land on exactly.
    /// </summary>
    private static readonly Vector3 GameplayPosition = new Vector3(4.848f, 18.496f, 28.319f);

    [Fact]
    public void StartButtonStartsClockVideoAndCameraGlide()
    {
        Load();
        Transform camera = Find("Main Camera").transform;
        Assert.True(Find("StartMenuPanel").activeSelf);
        Assert.False(Find("HUDPanel").activeSelf);
        Assert.Equal(new Vector3(6.406f, 18.846f, 28.27f), camera.position);

        Click("StartButton");
        // At 0.5 s after the click the camera is still short of the pose and sway is off.
        Host.Run(0.5f);
        Assert.True(Distance(camera.position, GameplayPosition) > 0.1f);
        Assert.False(camera.GetComponent<DesktopCameraSway>().enabled);

        Host.Run(0.6f);
        Assert.False(Find("StartMenuPanel").activeSelf);
        Assert.True(Find("HUDPanel").activeSelf);
        // By 1.1 s the HUD shows the clock as text such as "28.9s", and the trailing s is trimmed
        // before parsing.
        Assert.InRange(float.Parse(Text("TimerText").TrimEnd('s')), 28.8f, 29f);
        Assert.True(Video.isPlaying);
        Assert.InRange(Video.time, 26.0, 26.2);
        Assert.Equal(GameplayPosition, camera.position);
        Assert.True(Degrees(Quaternion.Euler(30f, -90f, 0f), camera.rotation) < 0.01f);
        Assert.True(camera.GetComponent<DesktopCameraSway>().enabled);
    }

    [Fact]
    public void CountdownJumpsVideoAtTenSecondsAndFailsAtZero()
    {
        StartGame();
        Host.Run(18.5f);
        Assert.InRange(Video.time, 44.0, 45.0);

        // StartGame ran 1.2 s, so this check falls 20.2 s after the click. In the last half second
        // the video must have leapt from about 44 to at least 60.
        Host.Run(0.5f);
        Assert.InRange(Video.time, 60.0, 60.5);
        Assert.False(Find("FailPanel").activeSelf);

        Host.Run(10f);
        Assert.True(QYGameManager.Instance.IsGameOver);
        Assert.True(Find("FailPanel").activeSelf);
        Assert.Equal("挑战失败", Text("FailTitle"));
        Assert.InRange(Video.time, 192.0, 193.0);
    }

    [Fact]
    public void RetryReloadsSceneWithNewManagerAndLockedComputer()
    {
        StartGame();
        MorseCodeGameRuntime.UnlockComputer();
        Host.Run(29f);
        QYGameManager finished = QYGameManager.Instance;
        Assert.True(finished.IsGameOver);

        Click("RetryButton");
        // This uses == because a destroyed Unity object equals null only through Unity's
        // overloaded operator; the reference itself is not null.
        Assert.True(finished == null);
        Assert.NotNull(QYGameManager.Instance);
        Assert.False(QYGameManager.Instance.IsGameStarted);
        Assert.True(Find("StartMenuPanel").activeSelf);
        // The unlock made before the time-out must not survive the reload.
        Assert.False(MorseCodeGameRuntime.IsComputerUnlocked);
        Assert.False(Video.isPlaying);

        Click("StartButton");
        Host.Run(1f);
        Assert.True(QYGameManager.Instance.IsGameStarted);
        Assert.InRange(Video.time, 25.9, 26.1);
    }

    [Fact]
    public void WinningWithTenSecondsOrLessLeftStillLosesToStreamDelay()
    {
        StartGame();
        TMPro.TMP_Text monitor = OpenEmailCode();
        MorseCodeGameRuntime.UnlockComputer();
        string code = monitor.text;

        Host.Run(19f);
        // The code is typed about 20.2 s after the start click, and the expected title differs
        // from the early win in PhonePuzzleTests.
        Type(code);
        Host.Run(0.3f);
        Assert.Equal("顶号成功", Text("FailTitle"));
        Assert.StartsWith("太强了 顶号成功！", Text("TimerText"));
        Assert.InRange(Video.time, 150.0, 150.5);
    }
}
