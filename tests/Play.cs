/*
 * Gives every test the same player-like steps. Load seeds Random with 30, builds the Main scene
 * and clears the static Morse state. StartGame and OpenPhone step through the menu and the phone
 * with fixed waits. The remaining helpers find objects, type digits, raycast the UI and measure
 * angles. All tests share the static Host, so the assembly attribute runs them one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 测试共用的操作：像玩家一样加载场景、点击、拿起手机
public static class Play
{
    public static void Load()
    {
        Random.InitState(30);
        Host.LoadScene("Main", Scene.Build);
        // Clears the Morse runtime's static state, so an unlock from an earlier test does not
        // carry over.
        MorseCodeGameRuntime.ResetGlobalState();
    }

    public static GameObject Find(string name) => Host.Find(name);

    public static void Click(string name) => Host.Click(Host.ScreenPoint(Find(name)));

    public static void StartGame()
    {
        Load();
        Click("StartButton");
        // The 1.2 s covers the start glide, which GameFlowTests expects to finish by 1.1 s.
        Host.Run(1.2f);
    }

    // 拿起手机，再点一次进入手机桌面
    public static void OpenPhone()
    {
        StartGame();
        Click("Phone");
        Host.Run(1f);
        Click("Phone");
        Host.Run(0.5f);
    }

    public static void Open(string panel) => Find(panel).SetActive(true);

    // 给验证码界面接上电脑屏幕（TMP_Text），再打开它
    public static TMPro.TMP_Text OpenEmailCode()
    {
        TMPro.TMP_Text monitor = new GameObject("Monitor").AddComponent<TMPro.TMP_Text>();
        Find("EmailCode").GetComponent<EmailVerification>().pcMonitorCodeText = monitor;
        Open("DesktopPhone");
        Open("EmailCode");
        return monitor;
    }

    public static void Type(string digits)
    {
        foreach (char digit in digits)
        {
            // Adding the digit to KeyCode.Alpha0 relies on Alpha0 to Alpha9 being consecutive.
            // Running one frame per key lets each press be read on its own.
            Host.PressKey(KeyCode.Alpha0 + (digit - '0'));
            Host.Frame();
        }
    }

    /// <summary>
    /// Differs from the given code in its first digit: "123456" gives "222222", and any code not
    /// starting with 1 gives "111111".
    /// </summary>
    public static string WrongCode(string code) => code[0] == '1' ? "222222" : "111111";

    public static GameObject TopHit(Vector2 point)
    {
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point }, results);
        // RaycastAll sorts its hits, so the first is the topmost; no hit gives null.
        return results.Count > 0 ? results[0].gameObject : null;
    }

    public static DepthOfField DepthOfField()
    {
        Find("Global Volume").GetComponent<Volume>().profile.TryGet(out DepthOfField dof);
        return dof;
    }

    public static VideoPlayer Video => Find("LiveStream").GetComponent<VideoPlayer>();

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    // 两个朝向的视线夹角（度）
    public static float Degrees(Quaternion a, Quaternion b) =>
        2f * System.MathF.Asin(Distance(a * Vector3.forward, b * Vector3.forward) / 2f) * Mathf.Rad2Deg;

    public static string Text(string name) => Find(name).GetComponent<UnityEngine.UI.Text>().text;

    public static string[] Named(string parent, string prefix) =>
        Find(parent).GetComponentsInChildren<Transform>().Select(t => t.name).Where(n => n.StartsWith(prefix)).ToArray();
}
