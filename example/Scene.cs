/*
 * Builds the Main scene in code: a camera with a hold point, a video player, a global volume with
 * a depth-of-field override, a phone on the desk, and a world-space canvas laid over the phone's
 * face. The canvas holds a chain of panels, each linked to the next through its component's target
 * field. The chain runs from the desktop's security app to the security center, then through a
 * dodging login button to the find-button panel, the image captcha, the email code and login
 * success. References are wired by setting fields after AddComponent, and at the end every panel
 * but Desktop is switched off.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// 场景 "Main"：Unity 场景文件里的物体、组件和引用，由代码搭出来
/// </summary>
public static class Scene
{
    public static void Build()
    {
        // 摄像机（游戏姿态）与手持点
        GameObject cameraObj = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObj.transform.position = new Vector3(4.848f, 18.496f, 28.319f);
        cameraObj.transform.rotation = Quaternion.Euler(30f, -90f, 0f);
        Camera camera = cameraObj.AddComponent<Camera>();
        cameraObj.AddComponent<DesktopCameraSway>();
        GameObject holdTarget = new GameObject("HoldTarget");
        holdTarget.transform.SetParent(cameraObj.transform, false);
        // worldPositionStays false makes this a local offset: 0.25 m ahead of the camera and 2 cm
        // below its centre line, so it moves with the camera.
        holdTarget.transform.localPosition = new Vector3(0f, -0.02f, 0.25f);

        new GameObject("LiveStream").AddComponent<VideoPlayer>();

        Volume volume = new GameObject("Global Volume").AddComponent<Volume>();
        volume.profile = new VolumeProfile();
        // This DepthOfField override is what PhoneInteract receives through globalVolume and what
        // the screen command prints.
        volume.profile.Add<DepthOfField>();

        // 桌上的手机：摄像机正前方 0.5 米
        GameObject phone = new GameObject("Phone");
        // Euler(30, -90, 0) has forward (-0.866, -0.5, 0). Half a metre of that is (-0.433, -0.25,
        // 0), and adding it to the camera position gives this point; the shared rotation keeps the
        // phone's face square to the view line.
        phone.transform.position = new Vector3(4.415f, 18.246f, 28.319f);
        phone.transform.rotation = Quaternion.Euler(30f, -90f, 0f);
        // The collider is 7.8 × 15.6 cm and 8 mm thick, centred on the phone. It is the only
        // collider built here, so any physics ray cast in this scene can hit only the phone.
        phone.AddComponent<BoxCollider>().size = new Vector3(0.078f, 0.156f, 0.008f);
        PhoneInteract phoneInteract = phone.AddComponent<PhoneInteract>();
        phoneInteract.playerCamera = cameraObj.transform;
        phoneInteract.holdTarget = holdTarget.transform;
        phoneInteract.globalVolume = volume;

        // 手机屏幕：世界空间画布，贴在屏幕前 5 毫米
        GameObject canvasObj = new GameObject("PhoneCanvas");
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = camera;
        canvasObj.AddComponent<GraphicRaycaster>();
        canvasObj.AddComponent<DesktopPhoneUIManager>().phoneInteract = phoneInteract;
        RectTransform screen = (RectTransform)canvasObj.transform;
        screen.sizeDelta = new Vector2(1300f, 2600f);
        // 1300 × 2600 units scaled by 0.00006 gives 0.078 × 0.156 m, exactly the collider's face.
        screen.localScale = Vector3.one * 0.00006f;
        // Because the phone shares the camera's rotation, its local -z points back toward the
        // camera. At -0.005 the canvas sits 1 mm outside the collider's near face, which is at
        // -0.004.
        screen.position = phone.transform.TransformPoint(new Vector3(0f, 0f, -0.005f));
        screen.rotation = phone.transform.rotation;

        // LockScreen is created before DesktopPhone and is not switched off below, so it stays
        // beneath DesktopPhone's panels.
        Panel("LockScreen", screen);

        GameObject desktopPhone = new GameObject("DesktopPhone");
        desktopPhone.transform.SetParent(screen, false);
        Stretch(desktopPhone.AddComponent<RectTransform>());
        phoneInteract.lockMinigame = desktopPhone;
        Transform phoneRoot = desktopPhone.transform;

        GameObject desktop = Panel("Desktop", phoneRoot);
        GameObject securityCenter = Panel("SecurityCenter", phoneRoot);
        GameObject findButton = Panel("FindButton", phoneRoot);
        GameObject imageCaptcha = Panel("ImageCaptcha", phoneRoot);
        GameObject emailCode = Panel("EmailCode", phoneRoot);
        GameObject loginSuccess = Panel("LoginSuccess", phoneRoot);

        // 桌面图标：三个假作者，一个安全中心
        Icon("FakeAuthor_1", desktop, new Vector2(-350f, 600f), BouncingIcon.IconType.FakeAuthor, null);
        Icon("FakeAuthor_2", desktop, new Vector2(350f, 200f), BouncingIcon.IconType.FakeAuthor, null);
        Icon("FakeAuthor_3", desktop, new Vector2(-300f, -500f), BouncingIcon.IconType.FakeAuthor, null);
        // Only SecurityApp gets a panel to open; the three fake authors get null. Icons are 200 ×
        // 200 at offsets from the desktop centre.
        Icon("SecurityApp", desktop, new Vector2(200f, -200f), BouncingIcon.IconType.FunctionApp, securityCenter);

        GameObject loginButton = Element("LoginButton", securityCenter.transform, new Vector2(500f, 160f), new Vector2(0f, -600f));
        loginButton.AddComponent<DodgingButton>().targetPanelToOpen = findButton;
        Label(loginButton.transform, "登录");

        // TrueButton sits at the centre of the FindButton panel and is handed to FakeButtonManager
        // as its template.
        GameObject trueButton = Element("TrueButton", findButton.transform, new Vector2(300f, 120f), Vector2.zero);
        Label(trueButton.transform, "确定");
        FakeButtonManager fakeButtons = findButton.AddComponent<FakeButtonManager>();
        fakeButtons.trueButtonTemplate = trueButton;
        fakeButtons.targetPanelToOpen = imageCaptcha;

        ImageCaptchaVerification captcha = imageCaptcha.AddComponent<ImageCaptchaVerification>();
        captcha.successTargetPanel = emailCode;
        Vector2[] choicePositions = { new Vector2(-250f, 250f), new Vector2(250f, 250f), new Vector2(-250f, -250f), new Vector2(250f, -250f) };
        for (int i = 0; i < choicePositions.Length; i++)
        {
            GameObject choice = Element("Choice_" + (i + 1), imageCaptcha.transform, new Vector2(400f, 400f), choicePositions[i]);
            // The choices form a 2 × 2 grid in reading order. isCorrect is true only for i == 2,
            // so Choice_3 at (-250, -250), bottom left, is the right one.
            captcha.choices.Add(new ImageCaptchaVerification.CaptchaChoice { image = choice.GetComponent<Image>(), isCorrect = i == 2 });
        }

        GameObject codeObj = new GameObject("CodeText");
        codeObj.transform.SetParent(emailCode.transform, false);
        RectTransform codeRT = codeObj.AddComponent<RectTransform>();
        codeRT.sizeDelta = new Vector2(1000f, 200f);
        // CodeText gets no Image. At y = 1000 it sits 300 units below the top edge of the
        // 2600-unit screen.
        codeRT.anchoredPosition = new Vector2(0f, 1000f);
        EmailVerification email = emailCode.AddComponent<EmailVerification>();
        email.codeText = codeObj.AddComponent<Text>();
        email.successTargetPanel = loginSuccess;

        Label(loginSuccess.transform, "登录成功");

        GameObject loading = Panel("Loading", screen);
        Label(loading.transform, "加载中");

        // Desktop stays on, so it is what shows once DesktopPhone is activated. Loading, also
        // hidden here, is the panel LoadingManager toggles during switches.
        foreach (GameObject panel in new[] { desktopPhone, securityCenter, findButton, imageCaptcha, emailCode, loginSuccess, loading })
        {
            panel.SetActive(false);
        }
        desktop.SetActive(true);

        new GameObject("LoadingManager").AddComponent<LoadingManager>().loadingPanel = loading;
        new GameObject("QYGameManager").AddComponent<QYGameManager>();
    }

    // 铺满父物体的 Image 面板
    private static GameObject Panel(string name, Transform parent)
    {
        GameObject panel = new GameObject(name);
        panel.transform.SetParent(parent, false);
        Stretch(panel.AddComponent<RectTransform>());
        panel.AddComponent<Image>();
        return panel;
    }

    private static void Stretch(RectTransform rt)
    {
        // Anchors at the parent's corners with zero offsets make the rect match the parent's rect
        // at any parent size.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    private static GameObject Element(string name, Transform parent, Vector2 size, Vector2 position)
    {
        GameObject element = new GameObject(name);
        element.transform.SetParent(parent, false);
        RectTransform rt = element.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        rt.anchoredPosition = position;
        element.AddComponent<Image>();
        return element;
    }

    private static void Icon(string name, GameObject desktop, Vector2 position, BouncingIcon.IconType type, GameObject target)
    {
        BouncingIcon icon = Element(name, desktop.transform, new Vector2(200f, 200f), position).AddComponent<BouncingIcon>();
        icon.iconType = type;
        icon.targetPanelToOpen = target;
    }

    private static void Label(Transform parent, string text)
    {
        GameObject label = new GameObject("Text");
        label.transform.SetParent(parent, false);
        Stretch(label.AddComponent<RectTransform>());
        Text labelText = label.AddComponent<Text>();
        labelText.text = text;
        labelText.alignment = TextAnchor.MiddleCenter;
        labelText.color = Color.black;
    }
}
