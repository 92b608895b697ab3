using System;
using System.Linq;
using Domain;
using MivorioPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Mivorio.Tests
{
    // The jobs that go to the device: reminders on pause (J32) and looking around the town by touch
    // (J37), in GameScene as the player builds it.
    [Collection("Client")]
    public class DeviceJobsTest
    {
        // GameScene's start builds the town until the ground prefab, an engine asset.
        private static void EnterGameScene()
        {
            // Scenes.Build is attached only for this one load, so scene loads in other tests are
            // not built the same way. The finally block detaches it even if loading throws.
            Player.SceneLoading += Scenes.Build;
            try
            {
                SceneManager.LoadScene("GameScene");
                // One frame so the scene's start can run.
                Player.Frame(0.01f);
            }
            finally
            {
                Player.SceneLoading -= Scenes.Build;
            }
        }

        [Fact]
        public void J32_PauseKeepsTheBuildingsFullReminderAndResumeClearsIt()
        {
            using (new ClientSession())
            {
                EnterGameScene();
                var building = G.UserContext.PlayBuildings[0];
                // A fresh building is not yet full, so the reminder must lie in the future.
                Assert.False(building.IsFull);

                Player.ApplicationPause(true);
                // The rules' time until the building's storage is full: its cycles of product time.
                var productTime = G.UserContext.Calculator.GetTownBuildingProductTime(building.Data, G.UserContext.GetBuildingStat(building.DataId).EvGrade);
                // Full time is the work start plus one product time per cycle, times the maximum
                // number of cycles. Subtracting server time now leaves the delay the reminder
                // should carry.
                var full = building.WorkStartTime.AddSeconds(productTime * G.UserContext.GetMaxProceedsCycle()) - G.MainContext.C2S(DateTime.UtcNow);
                var kept = AndroidLocalNotification.Notifications.Single(n => n.Id == (int)LocalNotificationManager.Type.Harvest);
                // The range allows up to 2 seconds of drift between scheduling at pause and this
                // calculation, and 1 second the other way.
                Assert.InRange(kept.Delay, full.TotalSeconds - 2, full.TotalSeconds + 1);
                Assert.Equal(Tuple.Create(Application.productName, "Your buildings are full of gold. Come and collect it!", 1), Tuple.Create(kept.Title, kept.Message, kept.BadgeCount));

                Player.ApplicationPause(false);
                // Resuming clears every pending notification, not only the harvest one.
                Assert.Empty(AndroidLocalNotification.Notifications);
            }
        }

        [Fact]
        public void J37_OneFingerPansTheCameraAgainstItWithinTheTownAndTwoFingersRaiseTheGuiBlock()
        {
            using (var session = new ClientSession())
            {
                Assert.Null(session.Send(G.User.SkipTutorial()).Exception);
                EnterGameScene();
                // As TownManager sets it from the ground's map.
                var camera = Camera.main.GetComponent<CameraController>();
                var ground = TownGroundData.Table.TryGet(TownData.Table.TryGet(G.UserContext.PlayTown.DataId).GroundDataId);
                var content = ground.GenerateMapData().ViewSize;
                // The content rect starts at the origin and is the size of the ground map's view.
                camera.ContentRect = new Rect(Vector2.zero, content);
                Player.Frame(0.01f);

                Player.Touches.Add(new Touch { position = new Vector2(360, 640), phase = TouchPhase.Began });
                Player.Frame(0.01f);
                // The finger moves by (+40, +20), and the camera moves the opposite way, into
                // negative x and y.
                Player.Touches[0] = new Touch { position = new Vector2(400, 660), phase = TouchPhase.Moved };
                Player.Frame(0.01f);
                Assert.True(camera.transform.localPosition.x < 0 && camera.transform.localPosition.y < 0);
                // Dragged on past the town's corner, the view stops at the content's edges.
                for (var i = 1; i <= 150; i++)
                {
                    Player.Touches[0] = new Touch { position = new Vector2(400 + 50 * i, 660 + 50 * i), phase = TouchPhase.Moved };
                    Player.Frame(0.01f);
                }
                // Half the difference between the content size and the reference resolution is how
                // far the view's centre can go from the middle before the screen would show past
                // the town.
                var edge = (content - G.UiManager.ReferenceResolution) / 2;
                // Checked to 1 decimal place, on both axes.
                Assert.Equal(-edge.x, camera.transform.localPosition.x, 1);
                Assert.Equal(-edge.y, camera.transform.localPosition.y, 1);

                Player.Touches.Clear();
                Player.Frame(0.01f);
                // One finger, or none, leaves the GUI block off.
                Assert.False(G.UiManager.GuiBlockRoot.activeSelf);
                Player.Touches.Add(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began });
                Player.Touches.Add(new Touch { position = new Vector2(300, 300), phase = TouchPhase.Began });
                Player.Frame(0.01f);
                // Two fingers down at once switch the block on. Lifting them switches it off again
                // on the next frame.
                Assert.True(G.UiManager.GuiBlockRoot.activeSelf);
                Player.Touches.Clear();
                Player.Frame(0.01f);
                Assert.False(G.UiManager.GuiBlockRoot.activeSelf);
            }
        }
    }
}
