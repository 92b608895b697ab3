using System;
using Mivorio;
using UnityEngine;

namespace MivorioPlayer
{
    /// <summary>
    /// What the Unity player loads for each scene, as far as the code looks it up by name: the GUI
    /// hierarchy, the cameras, and the scene's root objects with their driver components. The
    /// scenes' art and the dialogs' content are engine assets and are not here.
    /// </summary>
    public static class Scenes
    {
        public static void Build(string name)
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            new GameObject("GUICamera").AddComponent<Camera>();

            var canvas = new GameObject("GUICanvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(new GameObject("GUI").transform, false);
            canvas.AddComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(720, 1280);
            foreach (var layer in new[] { "Hud", "Dialog", "Block" })
                new GameObject(layer, typeof(RectTransform)).transform.SetParent(canvas.transform, false);

            if (name == "LogoScene")
            {
                new GameObject("LogoScene").AddComponent<LogoSceneObject>();
            }
            else if (name == "GameScene")
            {
                camera.AddComponent<CameraController>();
                var townManager = new GameObject("TownManager");
                new GameObject("BlackCurtain").AddComponent<SpriteRenderer>().transform.SetParent(townManager.transform, false);
                townManager.AddComponent<TownManager>();
                new GameObject("TouchController").AddComponent<TouchController>();
                new GameObject("GameScene").AddComponent<GameSceneObject>();
            }
            else if (name.StartsWith("MiniGame", StringComparison.Ordinal))
            {
                var dashBoard = new GameObject("DashBoard", typeof(RectTransform));
                dashBoard.transform.SetParent(canvas.transform.Find("Hud"), false);
                new GameObject(name).AddComponent<MiniGameSceneObject>();
                if (name == "MiniGame01")
                {
                    dashBoard.AddComponent<IfMiniGame01DashBoard>();
                    new GameObject("MiniGame").AddComponent<MiniGame01>();
                }
                else
                {
                    dashBoard.AddComponent<IfMiniGame02DashBoard>();
                    new GameObject("MiniGame").AddComponent<MiniGame02>();
                }
            }
        }
    }
}
