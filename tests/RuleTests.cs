/*
 * Each test seats or places the player through the Game helper, or seeds saved config text, and
 * runs frames. It then checks the edge cases behind the features: values read back and clamped
 * from the config file, keys that cannot be used, how riding is detected, speed smoothing and
 * units, clamped health and turbo, fallback labels, the cargo rule, and a drag that never
 * finishes.
 */
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace CruiserStatus.Tests
{
    /// <summary>
    /// The rules that the features rest on, each run through the HUD's frames.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SavedValuesAreReadBackAndClampedToTheirRanges()
        {
            // Scale 0.1 and X 2000 are out of range, while Y -12.5 and the lowercase true (read by
            // Convert.ChangeType as a bool) are kept.
            Game game = new Game("[Position]\nPosition X = 2000\nPosition Y = -12.5\n[General]\nDashboard Scale = 0.1\nUse MPH = true\n");
            game.Seat();
            game.Frames();

            // The box is 110 by 92, half of 220 by 184, so the scale was raised to 0.5. Its centre
            // (1810, 552.5) lies 150 to the right of and 12.5 below the default centre (1660,
            // 540).
            Assert.Equal(new Rect(1755f, 506.5f, 110f, 92f), game.Box);
            Assert.Equal("0.0 mph", game.Row("Speed"));
        }

        [Theory]
        [InlineData("None", "IMESelected")]
        [InlineData("IMESelected", "None")]
        public void UnboundAndUnindexableKeysAreIgnored(string dashboardKey, string resetKey)
        {
            // Neither key ends up as F5 or F6, so both presses must do nothing.
            Game game = new Game("[Controls]\nDashboard Key = " + dashboardKey + "\nReset Position Key = " + resetKey + "\n");
            game.Seat();

            game.Press(Key.F5);
            game.Press(Key.F6);

            // Any exception thrown while reading a key would fail the test, since the stub's
            // Invoke passes exceptions through unwrapped.
            Assert.NotEmpty(GUI.Drawn);
            Assert.Empty(HUDManager.Tips);
        }

        [Theory]
        [InlineData("driver flag", true)]
        [InlineData("passenger flag", true)]
        [InlineData("driver", true)]
        [InlineData("passenger", true)]
        [InlineData("destroyed", false)]
        [InlineData("own collider", false)]
        public void RidingIsFoundBySeatOrRayButNotOnAWreckOrThePlayersOwnCollider(string arrangement, bool shown)
        {
            Game game = new Game();

            // Four cases show the dashboard through a seat flag or a seat reference alone. A
            // destroyed vehicle stays hidden even when the player is both seated and standing on
            // it. The player's own collider must not count as the vehicle.
            switch (arrangement)
            {
                case "driver flag":
                    game.Cruiser.localPlayerInControl = true;
                    break;
                case "passenger flag":
                    game.Cruiser.localPlayerInPassengerSeat = true;
                    break;
                case "driver":
                    game.Cruiser.currentDriver = game.Player;
                    break;
                case "passenger":
                    game.Cruiser.currentPassenger = game.Player;
                    break;
                case "destroyed":
                    game.Seat();
                    Game.StandOn(game.Player);
                    game.Cruiser.carDestroyed = true;
                    break;
                case "own collider":
                    // A rider hangs under the vehicle, so its own collider below its feet has the
                    // vehicle among its parents.
                    game.Player.transform.parent = game.Cruiser.transform;
                    Transform feet = new GameObject("Feet").AddComponent<BoxCollider>().transform;
                    feet.parent = game.Player.transform;
                    // A box of size 1 centred at y -0.5 has its top at y 0. A downward ray from
                    // (20, 0, 0) therefore starts on its face, not strictly inside it, and the
                    // stub's RaycastAll reports this box.
                    feet.position = new Vector3(20f, -0.5f, 0f);
                    break;
            }

            game.Frames();

            Assert.Equal(shown, GUI.Drawn.Count > 0);
        }

        [Fact]
        public void SpeedIsSmoothedZeroedWhileAttachedAndConvertedToMph()
        {
            Game game = new Game();
            game.Seat();
            // 20 m/s is 72 km/h. The reading climbs towards it over frames instead of jumping
            // there.
            game.Cruiser.mainRigidbody.velocity = new Vector3(0f, 0f, 20f);

            game.Frames();
            Assert.Equal("14.0 km/h", game.Row("Speed"));

            game.Frames();
            Assert.Equal("23.1 km/h", game.Row("Speed"));

            CruiserStatusConfig.UseMph.Value = true;
            game.Frames();
            // The third reading matches FeatureTests' 29.0 km/h after three frames, and 29.0 km/h
            // is about 18.0 mph.
            Assert.Equal("18.0 mph", game.Row("Speed"));

            game.Cruiser.magnetedToShip = true;
            game.Frames();
            // Being magneted to the ship drops the reading to 0 within one frame, with no
            // smoothing on the way down.
            Assert.Equal("0.0 mph", game.Row("Speed"));
        }

        [Theory]
        [InlineData(-4, 8, "0 / 30", "5 / 5")]
        [InlineData(12, -2, "12 / 30", "0 / 5")]
        public void HealthAndTurboAreClamped(int hitPoints, int boosts, string health, string turbo)
        {
            Game game = new Game();
            game.Seat();
            game.Cruiser.carHP = hitPoints;
            game.SetTurboBoosts(boosts);

            game.Frames();

            Assert.Equal(health, game.Row("Health"));
            Assert.Equal(turbo, game.Row("Turbo"));
        }

        [Fact]
        public void GearAndSeatsFallBack()
        {
            Game game = new Game();
            // 7 is not a named gear. The dead driver reads NO DRIVER, and the local player in the
            // passenger seat reads Local.
            game.Cruiser.gear = (CarGearShift)7;
            game.Cruiser.localPlayerInPassengerSeat = true;
            game.Cruiser.currentDriver = game.AddPlayer("Ghost", new Vector3(0f, 0f, 40f));
            game.Cruiser.currentDriver.isPlayerDead = true;

            game.Frames();

            Assert.Equal("UNKNOWN", game.Row("Gear"));
            Assert.Equal("NO DRIVER / Local", game.Row("Seat"));

            // With an empty username the local passenger reads PASSENGER instead of Local.
            game.Player.playerUsername = "";
            game.Frames();

            Assert.Equal("NO DRIVER / PASSENGER", game.Row("Seat"));
        }

        [Fact]
        public void CargoCountsOnlyALivingUnseatedPlayerOnTheVehicle()
        {
            Game game = new Game();
            game.Cruiser.localPlayerInControl = true;
            Game.StandOn(game.Player);
            // Sam at (1, 1, 2) is alive, on the vehicle and in no seat, so Cargo reads OCCUPIED.
            // Seating Sam or killing Sam clears it.
            PlayerControllerB rider = game.AddPlayer("Sam", new Vector3(1f, 1f, 2f));

            game.Frames();
            Assert.Equal("OCCUPIED", game.Row("Cargo"));

            game.Cruiser.currentPassenger = rider;
            game.Frames();
            Assert.Equal("NO RIDER", game.Row("Cargo"));

            game.Cruiser.currentPassenger = null;
            rider.isPlayerDead = true;
            game.Frames();
            Assert.Equal("NO RIDER", game.Row("Cargo"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelledDragSavesNothing(bool bySceneLoad)
        {
            Game game = new Game();
            game.Seat();
            game.Frames();
            EngineLoop.Mouse(EventType.MouseDown, new Vector2(1600f, 500f));
            game.Frames();
            EngineLoop.Mouse(EventType.MouseDrag, new Vector2(1500f, 600f));
            game.Frames();

            // Both a scene load and the host's destruction must drop the drag in progress. The
            // later MouseUp then saves nothing, and the box is back at its default place.
            if (bySceneLoad)
            {
                EngineLoop.LoadScene("Next");
                game.BuildScene();
                game.Seat();
            }
            else
            {
                Object.Destroy(CruiserStatusHost.Instance.gameObject);
            }

            game.Frames();
            EngineLoop.Mouse(EventType.MouseUp, new Vector2(1500f, 600f));
            game.Frames();

            Assert.Contains("Position X = 700", game.Saved);
            Assert.Equal(new Rect(1550f, 448f, 220f, 184f), game.Box);
        }
    }
}
