/*
 * Walks through the puzzles inside the phone: drifting desktop icons, a login button that dodges,
 * a field of fake buttons around one true button, an image captcha and a six-digit email code.
 * Most tests reach a stage directly by activating its panel with Play.Open instead of solving the
 * stages before it. They then check colours, positions and active panels after set delays. The
 * email tests hang a spare TMP_Text on the verifier to read the code it shows. They check time
 * penalties through QYGameManager.CurrentTime.
 */
using System.Linq;
using UnityEngine;
using UnityStandIn;
using UnityEngine.UI;
using Xunit;
using static Play;

// 手机里的关卡：桌面图标、躲闪的登录按钮、找真按钮、图片验证码、邮箱验证码
public class PhonePuzzleTests
{
    private static readonly string[] FakeAuthors = { "FakeAuthor_1", "FakeAuthor_2", "FakeAuthor_3" };

    [Fact]
    public void IconsDriftInsideDesktopFakeFliesOffAppOpensThroughLoading()
    {
        OpenPhone();
        Click("FakeAuthor_1");
        Host.Run(1f);
        Assert.False(Find("FakeAuthor_1").activeSelf);
        Assert.True(Find("FakeAuthor_2").activeSelf);

        Vector2 start = ((RectTransform)Find("FakeAuthor_2").transform).anchoredPosition;
        Host.Run(6f);
        Assert.NotEqual(start, ((RectTransform)Find("FakeAuthor_2").transform).anchoredPosition);
        foreach (string icon in new[] { "FakeAuthor_2", "FakeAuthor_3", "SecurityApp" })
        {
            Vector2 position = ((RectTransform)Find(icon).transform).anchoredPosition;
            // Icons must stay within 550 by 1200 anchored units of the centre; the extra 0.01
            // absorbs float error at the edge.
            Assert.InRange(position.x, -550.01f, 550.01f);
            Assert.InRange(position.y, -1200.01f, 1200.01f);
        }

        Click("SecurityApp");
        // A quarter second after the app is opened, the fakes are gone and Loading is up; 0.7 s
        // later the security centre replaces it.
        Host.Run(0.25f);
        Assert.False(Find("FakeAuthor_2").activeSelf);
        Assert.False(Find("FakeAuthor_3").activeSelf);
        Assert.True(Find("Loading").activeSelf);
        Assert.False(Find("SecurityCenter").activeSelf);

        Host.Run(0.7f);
        Assert.True(Find("SecurityCenter").activeSelf);
        Assert.False(Find("Loading").activeSelf);
    }

    [Fact]
    public void LoginButtonDodgesThreeTimesThenOpensFindButton()
    {
        OpenPhone();
        Click("SecurityApp");
        // The pointer goes back to the same spot after each click, so every dodge starts from the
        // same pointer position.
        Host.MoveMouse(new Vector2(100f, 900f));
        Host.Run(1f);
        RectTransform login = (RectTransform)Find("LoginButton").transform;

        for (int dodge = 0; dodge < 3; dodge++)
        {
            Vector2 before = login.anchoredPosition;
            Click("LoginButton");
            Host.MoveMouse(new Vector2(100f, 900f));
            Host.Run(0.6f);
            // Each of the first three clicks must move the button more than 100 units without
            // opening FindButton; the fourth opens it.
            Assert.True(Vector2.Distance(before, login.anchoredPosition) > 100f);
            Assert.False(Find("FindButton").activeSelf);
        }

        Click("LoginButton");
        Host.Run(1f);
        Assert.True(Find("FindButton").activeSelf);
    }

    [Fact]
    public void FindButtonFakesTurnRedTrueOneOpensImageCaptcha()
    {
        OpenPhone();
        Open("FindButton");
        // One frame lets the panel create its 20 fakes.
        Host.Frame();
        Assert.Equal(20, Named("FindButton", "FakeButton_").Length);
        // Takes the last fake whose screen centre raycasts onto itself or a child, so the click
        // hits that fake and not one lying over it.
        GameObject fake = Named("FindButton", "FakeButton_").Select(Find)
            .Last(f => TopHit(Host.ScreenPoint(f)).transform.IsChildOf(f.transform));

        Host.Click(Host.ScreenPoint(fake));
        Assert.Equal(new Color(0.8f, 0.2f, 0.2f, 1f), fake.GetComponent<Image>().color);

        Click("TrueButton");
        Assert.Equal(Color.green, Find("TrueButton").GetComponent<Image>().color);
        // After the true button is found, a click on another fake must leave it white.
        GameObject late = Named("FindButton", "FakeButton_").Select(Find).First(f => f != fake);
        Host.Click(Host.ScreenPoint(late));
        Assert.Equal(Color.white, late.GetComponent<Image>().color);

        Host.Run(0.4f);
        // Named looks fakes up by name, so an empty result means they were removed, not just
        // hidden.
        Assert.Empty(Named("FindButton", "FakeButton_"));
        Host.Run(0.8f);
        Assert.True(Find("ImageCaptcha").activeSelf);
        Assert.False(Find("FindButton").activeSelf);
    }

    [Fact]
    public void DroppingPhoneClearsFakesAndReopeningDealsNewOnes()
    {
        OpenPhone();
        Open("FindButton");
        Host.Frame();
        // Load seeds Random the same way in every test, so this position is fixed per run;
        // reopening must deal a different layout.
        Vector2 fakePosition = ((RectTransform)Find("FakeButton_0").transform).anchoredPosition;

        Host.Click(new Vector2(100f, 100f));
        Host.Run(0.7f);
        Assert.False(Find("DesktopPhone").activeSelf);
        Assert.Empty(Named("FindButton", "FakeButton_"));

        Open("DesktopPhone");
        Host.Frame();
        Assert.Equal(20, Named("FindButton", "FakeButton_").Length);
        Assert.NotEqual(fakePosition, ((RectTransform)Find("FakeButton_0").transform).anchoredPosition);
    }

    [Fact]
    public void ImageCaptchaWrongChoiceReloadsShuffledRightOneOpensEmailCode()
    {
        OpenPhone();
        Open("ImageCaptcha");
        Host.Frame();
        Vector2[] before = Enumerable.Range(1, 4).Select(i => ((RectTransform)Find("Choice_" + i).transform).anchoredPosition).ToArray();

        Click("Choice_1");
        Host.Run(0.2f);
        // A wrong choice is tinted within 0.2 s; a second later it is white again and all four
        // choices have moved.
        Assert.Equal(new Color(1f, 0.35f, 0.35f, 1f), Find("Choice_1").GetComponent<Image>().color);

        Host.Run(1f);
        Assert.True(Find("ImageCaptcha").activeSelf);
        Assert.Equal(Color.white, Find("Choice_1").GetComponent<Image>().color);
        Assert.All(Enumerable.Range(1, 4), i => Assert.NotEqual(before[i - 1], ((RectTransform)Find("Choice_" + i).transform).anchoredPosition));

        // Choice_3 is the right answer in this scene.
        Click("Choice_3");
        Host.Run(1f);
        Assert.True(Find("EmailCode").activeSelf);
        Assert.False(Find("ImageCaptcha").activeSelf);
    }

    [Fact]
    public void EmailCodeShownOnceComputerUnlocksAndRightCodeWins()
    {
        OpenPhone();
        TMPro.TMP_Text monitor = OpenEmailCode();
        Host.Frame();
        Assert.Equal("******", monitor.text);

        // In the keypad layout, 0 sits in the column of 8 and back sits in the column of 9,
        // compared to one decimal place.
        Assert.Equal(Host.ScreenPoint(Find("Btn_8")).x, Host.ScreenPoint(Find("Btn_0")).x, 1);
        Assert.Equal(Host.ScreenPoint(Find("Btn_9")).x, Host.ScreenPoint(Find("Btn_back")).x, 1);

        MorseCodeGameRuntime.UnlockComputer();
        string code = monitor.text;
        Assert.Matches("^[0-9]{6}$", code);

        // Backspace on an empty entry must leave six blanks.
        Host.PressKey(KeyCode.Backspace);
        Host.Frame();
        Assert.Equal("______", Text("CodeText"));
        // Enters a digit that surely differs from the code's first digit, then deletes it. The
        // first real digit then goes in by button and the rest by keyboard.
        Click("Btn_" + (code[0] == '9' ? '8' : '9'));
        Assert.Equal(code[0] == '9' ? "8_____" : "9_____", Text("CodeText"));
        Click("Btn_back");
        Click("Btn_" + code[0]);
        Type(code.Substring(1));
        Host.Run(0.3f);
        Assert.True(Find("FailPanel").activeSelf);
        // An early win shows this title, unlike the late win in GameFlowTests, yet both move the
        // video to about 150.
        Assert.Equal("什么！居然打败了10s直播延迟", Text("FailTitle"));
        Assert.InRange(Video.time, 150.0, 150.5);

        // Another 1.2 s swaps EmailCode for LoginSuccess.
        Host.Run(1.2f);
        Assert.True(Find("LoginSuccess").activeSelf);
        Assert.False(Find("EmailCode").activeSelf);
    }

    [Fact]
    public void WrongCodeCostsFiveSecondsAndReloadsWithNewCode()
    {
        OpenPhone();
        TMPro.TMP_Text monitor = OpenEmailCode();
        MorseCodeGameRuntime.UnlockComputer();
        string code = monitor.text;
        float before = QYGameManager.Instance.CurrentTime;

        Type(WrongCode(code));
        Host.Run(0.3f);
        // In 0.3 s the clock loses the 5 s penalty plus about 0.3 s of normal ticking, hence 5.3
        // to 5.5.
        Assert.InRange(before - QYGameManager.Instance.CurrentTime, 5.3f, 5.5f);
        Assert.False(Find("FailPanel").activeSelf);

        Host.Run(1.8f);
        // After 1.8 s a new code is shown and the entry is cleared.
        Assert.NotEqual(code, monitor.text);
        Assert.Equal("______", Text("CodeText"));
    }

    [Fact]
    public void WithoutGameManagerCodesTakeVideoBranches()
    {
        StartGame();
        Object.Destroy(Find("QYGameManager"));
        // The extra frame lets the destroy take effect before the code panel opens.
        Host.Frame();
        TMPro.TMP_Text monitor = OpenEmailCode();
        MorseCodeGameRuntime.UnlockComputer();

        Type(WrongCode(monitor.text));
        Host.Run(0.3f);
        // Without a manager, a wrong code sends the video to about 192, the range the time-out
        // test also sees, and the right code sends it to about 150.
        Assert.InRange(Video.time, 192.0, 192.5);

        Host.Run(1.8f);
        Type(monitor.text);
        Host.Run(0.3f);
        Assert.InRange(Video.time, 150.0, 150.5);
    }

    [Fact]
    public void WrongCodeAfterTimeOutCostsNothing()
    {
        StartGame();
        TMPro.TMP_Text monitor = OpenEmailCode();
        MorseCodeGameRuntime.UnlockComputer();
        Host.Run(29f);
        Assert.True(QYGameManager.Instance.IsGameOver);

        Type(WrongCode(monitor.text));
        Host.Run(0.3f);
        // Once time is up, the clock stays at 0 and the failure title is kept.
        Assert.Equal(0f, QYGameManager.Instance.CurrentTime);
        Assert.Equal("挑战失败", Text("FailTitle"));
    }
}
