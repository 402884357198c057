/*
 * Each test builds a new Game, optionally seeded with saved config text, and places the local
 * player on the vehicle by seat or by standing. It then drives the plug-in with key presses, mouse
 * events and frames. The checks cover what the last OnGUI pass left in GUI.Drawn, the tips sent to
 * HUDManager, the dashboard box's rectangle and the config text on disk.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace CruiserStatus.Tests
{
    /// <summary>
    /// One test for each feature of the plug-in, each from its load through the HUD's frames.
    /// </summary>
    public class FeatureTests
    {
        [Fact]
        public void LoadLogsWritesDefaultsPatchesTheHudAndCreatesTheHost()
        {
            Game game = new Game();

            // Every default must already be in the saved text before any frame runs, because each
            // Bind writes the whole file.
            Assert.Contains("CruiserStatus loaded.", game.Log.ToString());
            Assert.Contains("CruiserStatus Enabled = True", game.Saved);
            Assert.Contains("Dashboard Key = F5", game.Saved);
            Assert.Contains("Reset Position Key = F6", game.Saved);
            Assert.Contains("Position X = 700", game.Saved);
            Assert.Contains("Position Y = 0", game.Saved);
            Assert.Contains("Dashboard Scale = 1", game.Saved);
            Assert.Contains("Use MPH = False", game.Saved);
            Assert.NotNull(CruiserStatusHost.Instance.GetComponent<DashboardGUI>());

            game.Seat();
            game.Frames();

            // Single fails on zero boxes or on two, so a seated player with default settings must
            // get exactly one box.
            Assert.Equal("Cruiser Status", GUI.Drawn.Single(item => item.kind == "Box").text);
        }

        [Fact]
        public void DashboardKeyTogglesTheDashboardWithATip()
        {
            Game game = new Game();
            game.Seat();
            game.Frames();

            game.Press(Key.F5);

            Assert.Empty(GUI.Drawn);
            Assert.Equal("Cruiser: Dashboard OFF.", HUDManager.Tips.Last());

            game.Press(Key.F5);

            Assert.NotEmpty(GUI.Drawn);
            Assert.Equal("Cruiser: Dashboard ON.", HUDManager.Tips.Last());
        }

        [Fact]
        public void ResetKeyMovesTheDashboardHomeAndSavesAtOnce()
        {
            // An off-centre position is seeded. F6 must then write 700 and 0 back to the file at
            // once, with no drag or frame in between, and Single requires exactly one tip.
            Game game = new Game("[Position]\nPosition X = -300\nPosition Y = 200\n");
            game.Seat();

            game.Press(Key.F6);

            Assert.Contains("Position X = 700", game.Saved);
            Assert.Contains("Position Y = 0", game.Saved);
            // The default box is 220 by 184 at (1550, 448), so its centre is (1660, 540).
            Assert.Equal(new Rect(1550f, 448f, 220f, 184f), game.Box);
            Assert.Equal("Cruiser: Dashboard position reset.", HUDManager.Tips.Single());
        }

        [Fact]
        public void MasterSwitchOffHidesTheDashboardAndIgnoresBothKeys()
        {
            Game game = new Game("[General]\nCruiserStatus Enabled = false\n[Position]\nPosition X = -300\n");
            game.Seat();

            game.Press(Key.F5);
            game.Press(Key.F6);

            Assert.Empty(GUI.Drawn);
            Assert.Empty(HUDManager.Tips);
            // Binding rewrites the file but keeps the value it read. The -300 still standing shows
            // that with the switch off, F6 neither moves the box nor saves.
            Assert.Contains("Position X = -300", game.Saved);
        }

        [Fact]
        public void DashboardShowsOnlyWhileThePlayerRidesTheVehicle()
        {
            Game game = new Game();
            // With no seat set and the player not standing on the vehicle, nothing is drawn.
            game.Frames();

            Assert.Empty(GUI.Drawn);

            // No seat is set in this case, so the dashboard can appear only by the player being
            // found on the vehicle.
            Game.StandOn(game.Player);
            game.Frames();

            Assert.NotEmpty(GUI.Drawn);

            // Moving the player to (20, 0, 0) takes it off the vehicle, and the next frame hides
            // the dashboard again.
            game.Player.transform.position = new Vector3(20f, 0f, 0f);
            game.Frames();

            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void DashboardDrawsEveryRowAtTheConfiguredPositionAndScale()
        {
            Game game = new Game();
            game.Seat();
            // 20 m/s is 72 km/h. After three smoothed frames the row reads 29.0 km/h, not 72.
            game.Cruiser.mainRigidbody.velocity = new Vector3(0f, 0f, 20f);
            game.Cruiser.ignitionStarted = true;
            game.Cruiser.carHP = 27;
            game.Cruiser.gear = CarGearShift.Reverse;
            game.Cruiser.backDoorOpen = true;
            // Sam is seated at (0, 0, 40), away from the vehicle. Being seated keeps Sam out of
            // the Cargo row, which reads NO RIDER.
            game.Cruiser.currentPassenger = game.AddPlayer("Sam", new Vector3(0f, 0f, 40f));
            game.SetTurboBoosts(3);

            game.Frames(3);

            Assert.Equal(
                new[]
                {
                    "Speed: 29.0 km/h",
                    "Ignition: ON",
                    "Attached: NO",
                    "Health: 27 / 30",
                    "Turbo: 3 / 5",
                    "Gear: R",
                    "Seat: Local / Sam",
                    "Cargo: NO RIDER",
                    "Rear: OPEN",
                    "Warranty: NONE"
                },
                GUI.Drawn.Where(item => item.kind == "Label").Select(item => item.text));
            Assert.Equal(new Rect(1550f, 448f, 220f, 184f), game.Box);

            // At scale 2 the box is 440 by 368, twice 220 by 184. Both rects are centred on (1660,
            // 540), since 1440 + 220 and 356 + 184 match 1550 + 110 and 448 + 92, so scaling grows
            // the box about its centre.
            CruiserStatusConfig.DashboardScale.Value = 2f;
            game.Frames();

            Assert.Equal(new Rect(1440f, 356f, 440f, 368f), game.Box);
            Assert.Equal(28, GUI.Drawn.First().fontSize);
        }

        [Fact]
        public void DragFollowsTheMouseAndSavesOnceOnRelease()
        {
            Game game = new Game();
            game.Seat();
            game.Frames();

            // (1600, 500) lies inside the default box, which spans 1550 to 1770 across and 448 to
            // 632 down, so this press starts a drag.
            EngineLoop.Mouse(EventType.MouseDown, new Vector2(1600f, 500f));
            game.Frames();
            // The mouse moves by (-100, +100). The box follows to (1450, 548), yet the file keeps
            // 700 until the button is released.
            EngineLoop.Mouse(EventType.MouseDrag, new Vector2(1500f, 600f));
            game.Frames();

            Assert.Equal(new Rect(1450f, 548f, 220f, 184f), game.Box);
            Assert.Contains("Position X = 700", game.Saved);

            EngineLoop.Mouse(EventType.MouseUp, new Vector2(1500f, 600f));
            game.Frames();

            // X drops by 100 as the mouse goes left. Y also drops by 100 as the mouse goes down,
            // because GUI y grows downwards while Position Y runs the other way.
            Assert.Contains("Position X = 600", game.Saved);
            Assert.Contains("Position Y = -100", game.Saved);
            Assert.Equal(new Rect(1450f, 548f, 220f, 184f), game.Box);
        }

        [Fact]
        public void HostSurvivesScenesAndIsRecreatedOnceDestroyed()
        {
            Game game = new Game();
            game.Seat();
            game.Frames();
            CruiserStatusHost host = CruiserStatusHost.Instance;

            // Loading a scene destroys every object not kept by DontDestroyOnLoad. The host must
            // survive as the same instance, while the dashboard is hidden.
            EngineLoop.LoadScene("Next");

            Assert.False(CruiserStatusState.IsVisible);
            Assert.True(host == CruiserStatusHost.Instance);

            game.BuildScene();
            game.Seat();
            // Only the DashboardGUI is destroyed, yet the next frame draws again, so the component
            // must be restored.
            Object.Destroy(host.GetComponent<DashboardGUI>());
            game.Frames();

            Assert.NotEmpty(GUI.Drawn);

            Object.Destroy(host.gameObject);
            game.Frames();

            // xUnit's NotNull checks only the reference, so it would pass on a destroyed host. The
            // DashboardGUI check proves the host is live, because destroying an object removes its
            // components.
            Assert.NotNull(CruiserStatusHost.Instance);
            Assert.NotNull(CruiserStatusHost.Instance.GetComponent<DashboardGUI>());

            CruiserStatusHost duplicate = new GameObject("Second").AddComponent<CruiserStatusHost>();

            // The reference itself is not null, so the Unity-style == returns true only because
            // the duplicate has been destroyed.
            Assert.True(duplicate == null);
            Assert.Single(Object.FindObjectsOfType<DashboardGUI>());
        }

        [Fact]
        public void WarrantyReadsNoneThenActiveThenUsed()
        {
            Game game = new Game();
            game.Seat();
            game.Frames();

            Assert.Equal("NONE", game.Row("Warranty"));

            game.Terminal.hasWarrantyTicket = true;
            game.Frames();

            Assert.Equal("ACTIVE", game.Row("Warranty"));

            // After ACTIVE, clearing the ticket reads USED rather than NONE, so the row depends on
            // a ticket seen on an earlier frame.
            game.Terminal.hasWarrantyTicket = false;
            game.Frames();

            Assert.Equal("USED", game.Row("Warranty"));
        }
    }
}
