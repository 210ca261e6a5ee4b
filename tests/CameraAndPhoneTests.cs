/*
 * Drives the desk camera and the phone the way a player would. Each test builds the game through
 * Play, moves or clicks the mouse through Host and runs frames. It then checks the camera
 * rotation, the phone's pose, the depth-of-field values and which phone panels are active. Angles
 * are compared with Play.Degrees, which measures only where the view points.
 */
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Play;

// DesktopCameraSway、PhoneInteract 与 DesktopPhoneUIManager
public class CameraAndPhoneTests
{
    [Fact]
    public void DragSwaysCameraWithinRangeAndReleaseRecenters()
    {
        StartGame();
        Transform camera = Find("Main Camera").transform;
        Quaternion rest = camera.rotation;

        // The press starts at x 0, then the drag moves 192 pixels a frame for ten frames, ending
        // at x 1920 at the same height.
        Host.MoveMouse(new Vector2(0f, 540f));
        Host.SetMouseButton(true);
        Host.Frame();
        for (int i = 1; i <= 10; i++)
        {
            Host.MoveMouse(new Vector2(192f * i, 540f));
            Host.Frame();
        }
        Host.Run(1f);
        // While the button is still held, the view must lean between 3 and just over 5 degrees
        // from rest; two seconds after release it must be back within 0.1 degree.
        Assert.InRange(Degrees(rest, camera.rotation), 3f, 5.01f);

        Host.SetMouseButton(false);
        Host.Run(2f);
        Assert.True(Degrees(rest, camera.rotation) < 0.1f);
    }

    [Fact]
    public void PhonePicksUpFocusesOpensAndDropsBack()
    {
        StartGame();
        Transform phone = Find("Phone").transform;
        Transform canvas = Find("PhoneCanvas").transform;
        Vector3 deskPosition = phone.position;

        // The first click picks the phone up. A second later it must sit exactly on HoldTarget,
        // with depth of field on, focus at 0.4 and focal length 44.
        Click("Phone");
        Host.Run(1f);
        Assert.Equal(Find("HoldTarget").transform.position, phone.position);
        Assert.True(DepthOfField().active);
        Assert.Equal(0.4f, DepthOfField().focusDistance.value, 3);
        Assert.Equal(44f, DepthOfField().focalLength.value, 3);
        Assert.False(Find("DesktopPhone").activeSelf);

        Click("Phone");
        Host.Run(0.5f);
        Assert.True(Find("DesktopPhone").activeSelf);
        // The canvas is expected 0.005 units along the phone's local negative z, before and after
        // the drop.
        Assert.Equal(phone.TransformPoint(new Vector3(0f, 0f, -0.005f)), canvas.position);

        Host.Click(new Vector2(100f, 100f));
        Host.Run(1f);
        Assert.Equal(deskPosition, phone.position);
        Assert.Equal(phone.TransformPoint(new Vector3(0f, 0f, -0.005f)), canvas.position);
        Assert.False(DepthOfField().active);
        Assert.False(Find("DesktopPhone").activeSelf);
    }

    [Fact]
    public void ClickOnScreenOffIconsTiltsPhoneBriefly()
    {
        OpenPhone();
        Transform phone = Find("Phone").transform;
        Transform hold = Find("HoldTarget").transform;
        Transform desktop = Find("Desktop").transform;
        // Projects the corners of a 1100 by 2300 local box on Desktop and keeps the first whose
        // top raycast hit is Desktop itself, a spot with no icon over it; First throws if none
        // qualifies.
        Vector2 empty = new[] { new Vector3(550f, 1150f, 0f), new Vector3(-550f, 1150f, 0f), new Vector3(550f, -1150f, 0f), new Vector3(-550f, -1150f, 0f) }
            .Select(corner => (Vector2)Camera.main.WorldToScreenPoint(desktop.TransformPoint(corner)))
            .First(point => TopHit(point) == desktop.gameObject);

        Host.Click(empty);
        // Host.Click ran only two frames, so the forward vectors must still differ by a chord
        // above 0.02, about 1.15 degrees.
        Assert.True(Distance(phone.rotation * Vector3.forward, hold.rotation * Vector3.forward) > 0.02f);
        Assert.True(Find("DesktopPhone").activeSelf);

        Host.Run(0.3f);
        Assert.True(Distance(phone.rotation * Vector3.forward, hold.rotation * Vector3.forward) < 1e-3f);
    }

    [Fact]
    public void ClickOffPhoneWhileItFliesIsIgnored()
    {
        StartGame();
        Click("Phone");
        // This lands while the phone is still flying to the hand, yet it must still reach
        // HoldTarget.
        Host.Click(new Vector2(100f, 100f));
        Host.Run(1f);
        Assert.Equal(Find("HoldTarget").transform.position, Find("Phone").transform.position);
    }
}
