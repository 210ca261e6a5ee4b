// Stand-in for the Unity engine: the host's part, which Unity's player would do. It loads a scene from
// its builder, runs frames of 1/60 s, feeds the mouse and keys, and tells where things are on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandIn
{
    public static class Host
    {
        // 清空所有物体（包括 DontDestroyOnLoad 的），重置时间、输入和随机数，然后搭建场景
        public static void LoadScene(string name, Action build)
        {
            Engine.Reset();
            Engine.builders[name] = build;
            Engine.Build(name);
        }

        public static void Frame() => Engine.Frame();

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.FrameLength - 1e-3);
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void MoveMouse(Vector2 position) => Input.mouse = position;

        public static void SetMouseButton(bool down) => Input.held = down;

        public static void Click(Vector2 position)
        {
            MoveMouse(position);
            SetMouseButton(true);
            Frame();
            SetMouseButton(false);
            Frame();
        }

        public static void PressKey(KeyCode key) => Input.keys.Add(key);

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(go => go.name == name);

        // UI 元素取其投影矩形的中心，其它物体取相机看到的位置
        public static Vector2 ScreenPoint(GameObject target)
        {
            Vector2[] corners = new Vector2[4];
            if (target.transform is RectTransform rect && rect.ScreenCorners(corners))
            {
                return (corners[0] + corners[2]) / 2f;
            }
            return Camera.main.WorldToScreenPoint(target.transform.position);
        }

        public static List<(Graphic graphic, Rect rect)> VisibleGraphics()
        {
            List<(Graphic, Rect)> visible = new List<(Graphic, Rect)>();
            Vector2[] corners = new Vector2[4];
            foreach (GameObject go in Engine.Hierarchy().Where(go => go.activeInHierarchy))
            {
                foreach (Graphic graphic in go.components.OfType<Graphic>())
                {
                    if (!graphic.live || !graphic.rectTransform.ScreenCorners(corners)) continue;
                    float x0 = corners.Min(c => c.x);
                    float y0 = corners.Min(c => c.y);
                    visible.Add((graphic, new Rect(x0, y0, corners.Max(c => c.x) - x0, corners.Max(c => c.y) - y0)));
                }
            }
            return visible;
        }
    }
}
