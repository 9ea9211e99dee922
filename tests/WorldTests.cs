/*
 * Integration tests drive the game client against a fresh Backend in each test. Each test logs in
 * through LogIn and acts through simulated clicks, key presses, UI callbacks or reflection. It
 * advances the engine with EngineLoop.Frame and Run, or waits on a condition with Game.Fast and
 * Game.Until, then checks transforms, UI text, PlayerPrefs or the backend's stored player_data.
 * Tests that check remembered state pass one temporary data directory to LogIn and again to a
 * later Game.Start, so the restarted game reads back what the first run saved.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    // Move, camera, map jump, raid, quit, language, key bindings, other settings.
    public class WorldTests
    {
        /// <summary>
        /// Resolved through Game.Get on every access rather than cached, so after Game.Start
        /// restarts the game it returns the new canvas instead of the one from the previous run.
        /// </summary>
        static CanvasController Canvas => Game.Get<CanvasController>();
        static Transform CameraT => Canvas.Camera.transform;

        /// <summary>
        /// Clicks the target, then waits (limit 40) until the ship is within 0.001 units of it; z
        /// is dropped because the distance is taken in 2D.
        /// </summary>
        static void SailTo(Player player, Vector3 target)
        {
            Game.Click(target);
            Game.Fast(() => Vector2.Distance(player.transform.position, target) < 0.001f, 40f, "the ship to arrive");
        }

        // What the backend holds for the player, from a later player_data reply.
        static string Stored()
        {
            // reply stays null until the send callback fills it, and Game.Until polls on that, so
            // the method blocks until the backend has answered.
            string reply = null;
            Game.Get<ClientSocketController>().Send("player_data", "{\"username\":\"alice\",\"password\":\"secret1\"}", r => reply = r);
            Game.Until(() => reply != null, what: "the player_data reply");
            return reply;
        }

        /// <summary>
        /// A null dataPath is passed to Game.Start as is. The 0.3 run after the account login lets
        /// the engine loop go on before the caller starts acting.
        /// </summary>
        static Player LogIn(string dataPath = null)
        {
            Game.Start(dataPath: dataPath);
            var player = AccountTests.LogIn();
            EngineLoop.Run(0.3f);
            return player;
        }

        [Fact]
        public void AClickOnTheSeaMovesTheShipThere()
        {
            // Disposed at the end of the test by the using declaration, after every assertion has
            // run.
            using var backend = new Backend();
            var player = LogIn();
            // A point beside the ship, where the camera centres it: no HUD element lies over it.
            var target = new Vector3(0.005f, 0.005f, 0f);

            Game.Click(target);

            // Destination is set by the click itself, before any frame runs, so it can be checked
            // at once.
            Assert.Equal(new Vector2(0.005f, 0.005f), player.GetComponent<PlayerMovementController>().Destination);
            Game.Fast(() => Vector2.Distance(player.transform.position, target) < 0.001f, 10f, "the ship to arrive");
            // The extra 0.2 run lets the position reach the PlayerMovementController2 side before
            // ServerPosition is read.
            EngineLoop.Run(0.2f);
            Assert.Equal(new Vector2(0.005f, 0.005f), player.GetComponent<PlayerMovementController2>().ServerPosition);
        }

        [Fact]
        public void TheServerRefusesAStepTooLongOrOffTheMap()
        {
            using var backend = new Backend();
            LogIn();
            // The second player starts at (0.2, 0.2), so each step below is measured from there.
            var other = Game.JoinSecondPlayer(2, "bob", new Vector3(0.2f, 0.2f, 0f));
            // What bob's client sends from its PlayerMovementController2.Update: a step, a leap, another map, off the map.
            var sync = typeof(PlayerMovementController2).GetMethod("CmdSyncPosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Reflection is needed because CmdSyncPosition is non-public; the object array passes
            // the position first, then the map name.
            void Send(Vector2 p, string map) => sync.Invoke(other.GetComponent<PlayerMovementController2>(), new object[] { p, map });

            // A 0.05 step on the same map "1/1" is accepted and moves the transform.
            Send(new Vector2(0.25f, 0.2f), "1/1");
            Assert.Equal(new Vector2(0.25f, 0.2f), (Vector2)other.transform.position);
            // From (0.25, 0.2): a 0.65 leap, a change to map "1/2" and y = 1.2 are each refused,
            // so the position stays at (0.25, 0.2).
            Send(new Vector2(0.9f, 0.2f), "1/1");
            Send(new Vector2(0.3f, 0.2f), "1/2");
            Send(new Vector2(0.25f, 1.2f), "1/1");
            Assert.Equal(new Vector2(0.25f, 0.2f), (Vector2)other.transform.position);
        }

        [Fact]
        public void TheCameraKeysArrowsMinimapAndSpaceMoveTheCamera()
        {
            using var backend = new Backend();
            var player = LogIn();
            float x = CameraT.position.x;

            // Holding D for 0.3 must move the camera right by more than 0.05.
            Input.SetKey(KeyCode.D, true);
            EngineLoop.Run(0.3f);
            Input.SetKey(KeyCode.D, false);
            Assert.True(CameraT.position.x > x + 0.05f);

            // KeyCenter recentres the camera on the ship; the x values are compared to 3 decimal
            // places.
            Game.Press(Canvas.KeyCenter);
            Assert.Equal(player.transform.position.x, CameraT.position.x, 3);

            Canvas.UIMoveLeft();
            EngineLoop.Frame();
            Assert.True(CameraT.position.x < player.transform.position.x);

            var minimap = Game.Get<MinimapController>();
            // A click (70, -70) from the minimap rect's position, right and down on the minimap,
            // must move the camera to x > 0.3 and y < -0.3.
            minimap.OnPointerClick(new PointerEventData(EventSystem.current) { position = (Vector2)minimap.canvasRect.position + new Vector2(70f, -70f) });
            EngineLoop.Frame();
            Assert.True(CameraT.position.x > 0.3f && CameraT.position.y < -0.3f, "camera at " + CameraT.position);
        }

        [Fact]
        public void ACornerOffersTheJumpAndTheJumpPutsThePlayerOnTheNextMap()
        {
            using var backend = new Backend();
            var player = LogIn();

            // (0.56, 0) lies on a corner, so the jump offer appears once the ship arrives.
            SailTo(player, new Vector3(0.56f, 0f, 0f));
            Game.Fast(() => Canvas.MapJumpGO.activeSelf, 3f, "the jump offer");
            Canvas.MapJumpGO.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Game.Fast(() => player.Map == "1/2", 2f, "the jump");
            // After the jump to "1/2", the ship sits at x > 2 and the jump text names the new map.
            Assert.True(player.transform.position.x > 2f);
            Assert.Equal("MAP - 1/2", Canvas.MapJumpTextInfoTMP.text);
            // Stored is called again on each poll until the reply holds both map fields as "1/2";
            // `is var s` binds the reply so both Contains checks read the same string.
            Game.Until(() => Stored() is var s && s.Contains("\"Map\":\"1/2\"") && s.Contains("\"PreviousMap\":\"1/2\""), what: "the stored maps");

            // Back over the corner it landed on, with the C key.
            Game.Fast(() => Canvas.MapJumpGO.activeSelf, 3f, "the jump offer");
            // The C key triggers the offered jump the same way the button does.
            Game.Press(KeyCode.C);
            Game.Fast(() => player.Map == "1/1", 2f, "the jump back");
        }

        [Fact]
        public void ACornerToAMapAboveThePlayersLevelRefusesTheJump()
        {
            using var backend = new Backend();
            var player = LogIn();

            // This corner leads to a map above the player's level: after 1.5 of waiting and a C
            // press, no offer shows and the map stays "1/1".
            SailTo(player, new Vector3(0f, 0.46f, 0f));
            EngineLoop.Run(1.5f);
            Game.Press(KeyCode.C);

            Assert.False(Canvas.MapJumpGO.activeSelf);
            Assert.Equal("1/1", player.Map);
        }

        [Fact]
        public void TheRaidMapIsEnteredAndLeftAfterTheirCountdowns()
        {
            using var backend = new Backend();
            var player = LogIn();

            // Entering shows a countdown starting at "20"; the 21 limit leaves one unit of slack.
            // The raid map places the ship at x < -5.
            Canvas.EnterRaidMap("PrivateKeyForFunction");
            Assert.Equal("20", Canvas.QuitTimerTMP.text);
            Game.Fast(() => player.Map == "Raid", 21f, "the raid map");
            Assert.True(Canvas.ExitRaidGO.activeSelf);
            Assert.True(player.transform.position.x < -5f);

            // Leaving counts down from "10" (limit 11) and puts the ship back within 1 of x = 0.
            Canvas.ExitRaidMap("PrivateKeyForFunction");
            Assert.Equal("10", Canvas.QuitTimerTMP.text);
            Game.Fast(() => player.Map == "1/1", 11f, "the way back");
            Assert.False(Canvas.ExitRaidGO.activeSelf);
            Assert.True(Mathf.Abs(player.transform.position.x) < 1f);
        }

        [Fact]
        public void AClickOnTheSeaCancelsTheRaidAndQuitCountdowns()
        {
            using var backend = new Backend();
            var player = LogIn();

            Canvas.EnterRaidMap("PrivateKeyForFunction");
            EngineLoop.Run(1f);
            // A click on the sea during the raid countdown hides the timer; the same is then
            // checked for the quit countdown.
            Game.Click(new Vector3(0.05f, 0f, 0f));
            Game.Fast(() => !Canvas.QuitTimerTMP.gameObject.activeSelf, 2f, "the countdown to stop");
            Canvas.Quit();
            EngineLoop.Run(1f);
            Game.Click(new Vector3(0.05f, 0.05f, 0f));
            Game.Fast(() => !Canvas.QuitTimerTMP.gameObject.activeSelf, 2f, "the countdown to stop");
            // The final second of running shows that neither cancelled countdown fires later: the
            // map is still "1/1" and no quit was requested.
            EngineLoop.Run(1f);
            Assert.Equal("1/1", player.Map);
            Assert.False(EngineLoop.QuitRequested);
        }

        [Fact]
        public void SafeQuitCountsDownThenQuitsAndCloseGameQuitsAtOnce()
        {
            using var backend = new Backend();
            LogIn();

            Canvas.Quit();
            Assert.Equal("30", Canvas.QuitTimerTMP.text);
            // 29 * 60 = 1740 single frames must leave the quit unrequested while the shown number
            // has already dropped below "30".
            for (int i = 0; i < 29 * 60; i++) EngineLoop.Frame();
            Assert.False(EngineLoop.QuitRequested);
            Assert.NotEqual("30", Canvas.QuitTimerTMP.text);
            Game.Fast(() => EngineLoop.QuitRequested, 4f, "the quit");

            // A restart without login: CloseGame requests the quit at once, with no countdown.
            Game.Start();
            Canvas.CloseGame();
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void PickingALanguageChangesTheLocaleAndTheTextsAndIsRemembered()
        {
            // The directory prefix is arbitrary. The same path goes to both starts, so the restart
            // reads the saved locale.
            string data = Directory.CreateTempSubdirectory("los").FullName;
            using var backend = new Backend();
            LogIn(data);
            Canvas.OpenSettings();
            EngineLoop.Frame();
            var picker = Canvas.SettingsGO.GetComponentInChildren<LanguageDropdownController>();
            var hudLabel = Canvas.SettingsGO.transform.Find("HudScaleSetting/Text").GetComponent<TextMeshProUGUI>();
            // The label as shown under the starting locale, before any pick.
            Assert.Equal("ARAYÜZ BOYUTU", hudLabel.text);

            // The pill button opens the panel. Picking Lang_en closes it, switches the locale code
            // to "en" and relabels the pill, and the HUD label changes at once without a restart.
            picker.pillButton.onClick.Invoke();
            Assert.True(picker.dropdownPanel.activeSelf);
            picker.dropdownPanel.transform.Find("Lang_en").GetComponent<Button>().onClick.Invoke();

            Assert.False(picker.dropdownPanel.activeSelf);
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.StartsWith("English", picker.pillText.text);
            Assert.Equal("HUD SCALE", hudLabel.text);

            // The restart with the same data path must come up already in English.
            Game.Start(dataPath: data);
            EngineLoop.Run(0.3f);
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal("HUD SCALE", Canvas.SettingsGO.transform.Find("HudScaleSetting/Text").GetComponent<TextMeshProUGUI>().text);
        }

        /// <summary>
        /// Finds the input field named after the key action under the settings panel.
        /// </summary>
        static TMP_InputField KeyField(string action) => Canvas.SettingsGO.transform.Find(action).GetComponent<TMP_InputField>();

        [Fact]
        public void ANewKeyIsStoredAndDoesTheActionAndResetRestoresTheDefaults()
        {
            using var backend = new Backend();
            var player = LogIn();
            Canvas.OpenSettings();
            EngineLoop.Frame();
            var center = KeyField("KeyCenter");
            // The KeyCenter field shows "_" while KeyCenter is bound to Space, as the reset at the
            // end confirms.
            Assert.Equal("_", center.text);

            // Assigning the text runs the field's change handling: lowercase "x" is shown and
            // stored in PlayerPrefs as "X".
            center.text = "x";

            Assert.Equal("X", center.text);
            Assert.Equal("X", PlayerPrefs.GetString("KeyCenter"));
            Canvas.UIMoveLeft();
            // After the rebind, Space no longer centres the camera, and X does.
            Game.Press(KeyCode.Space);
            Assert.NotEqual(player.transform.position.x, CameraT.position.x, 3);
            Game.Press(KeyCode.X);
            Assert.Equal(player.transform.position.x, CameraT.position.x, 3);

            // Reset binds KeyCenter to Space again, stores "Space" and shows "_" once more.
            Canvas.ResetKeyBindings();
            Assert.Equal(KeyCode.Space, Canvas.KeyCenter);
            Assert.Equal("Space", PlayerPrefs.GetString("KeyCenter"));
            Assert.Equal("_", center.text);
        }

        [Fact]
        public void AKeyFieldStoresADigitAsItsAlphaKeyAndABlankAsUnbound()
        {
            using var backend = new Backend();
            LogIn();
            Canvas.OpenSettings();
            EngineLoop.Frame();

            // The digit "5" is stored as Alpha5. An empty field is stored as F12, which the test
            // name treats as unbound.
            KeyField("KeyJump").text = "5";
            Assert.Equal("Alpha5", PlayerPrefs.GetString("KeyJump"));
            Assert.Equal(KeyCode.Alpha5, Canvas.KeyJump);
            KeyField("KeyFire").text = "";
            Assert.Equal("F12", PlayerPrefs.GetString("KeyFire"));
            Assert.Equal(KeyCode.F12, Canvas.KeyFire);
        }

        [Fact]
        public void TheSettingsChangeWhatTheyNameAndAreRemembered()
        {
            string data = Directory.CreateTempSubdirectory("los").FullName;
            using var backend = new Backend();
            var player = LogIn(data);
            Canvas.OpenSettings();
            EngineLoop.Frame();
            // Clicks the Button of the named row under Content.
            void Toggle(string row) => Canvas.SettingsGO.transform.Find("Content/" + row).GetComponent<Button>().onClick.Invoke();
            Assert.True(Canvas.UISettingsFpsCounterGO.activeSelf);

            // The FPS counter starts visible, so the toggle below is shown to hide it.
            Toggle("FpsCounter");
            Toggle("FpsLockVSync");
            Toggle("Corners");
            Toggle("AutoFire");
            Toggle("MiniQuest");
            var hud = Canvas.SettingsGO.transform.Find("HudScaleSetting");
            // A slider value of 1.2 shows as "120%"; camera speed 0.8 shows as "80".
            hud.GetComponentInChildren<Slider>().value = 1.2f;
            Canvas.CameraSpeedSlider.value = 0.8f;
            Canvas.CameraSizeSlider2.value = 0.12f;
            Canvas.CameraHeightDropdown.value = 2;
            Canvas.SettingsConfiguration();
            var minimap = Game.Get<MinimapController>().canvasRect;
            Vector2 home = minimap.anchoredPosition;
            var drag = minimap.GetComponent<MovableUIObject>();
            // A single delta of (-200, -100) sent through begin, drag and end must shift the
            // minimap's anchoredPosition by exactly that amount.
            var e = new PointerEventData(EventSystem.current) { delta = new Vector2(-200f, -100f) };
            drag.OnBeginDrag(e);
            drag.OnDrag(e);
            drag.OnEndDrag(e);

            Assert.False(Canvas.UISettingsFpsCounterGO.activeSelf);
            Assert.False(Canvas.UISettingsFpsLockVSyncButtonGO.activeSelf);
            Assert.True(Canvas.IsFullScreenBool);
            Assert.Equal(1, PlayerPrefs.GetInt("Fullscreen"));
            Assert.False(Canvas.UISettingsAutoFireButtonGO.activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt("AutoFire"));
            Assert.False(PlayerPrefs.HasKey("MobileUI"));
            Assert.Equal("120%", hud.Find("HudScaleCount").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(0.8f, player.GetComponent<CameraController>().speed);
            Assert.Equal("80", Canvas.CameraSpeedCount.text);
            Assert.Equal(0.12f, Canvas.CameraMain.orthographicSize);
            Assert.True(Canvas.CameraHeightObjects[2].activeSelf);
            Assert.True(Canvas.CameraMain.rect.y > 0f);
            Assert.Equal(home + new Vector2(-200f, -100f), minimap.anchoredPosition);

            // After the restart the minimap and HUD rows are looked up again, since the earlier
            // references belong to the previous run.
            Game.Start(dataPath: data);
            EngineLoop.Run(0.3f);
            minimap = Game.Get<MinimapController>().canvasRect;
            hud = Canvas.SettingsGO.transform.Find("HudScaleSetting");
            Assert.False(Canvas.UISettingsFpsCounterGO.activeSelf);
            Assert.False(Canvas.UISettingsFpsLockVSyncButtonGO.activeSelf);
            Assert.Equal("120%", hud.Find("HudScaleCount").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(0.12f, Canvas.CameraMain.orthographicSize);
            Assert.True(Canvas.CameraHeightObjects[2].activeSelf);
            Assert.Equal(home + new Vector2(-200f, -100f), minimap.anchoredPosition);

            // The `true` argument lets GetComponentInChildren find the reset component even if it
            // is inactive. Clicking it returns the minimap to home.
            Canvas.SettingsGO.GetComponentInChildren<ResetMovableUIObject>(true).OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.Equal(home, minimap.anchoredPosition);
            // Resetting all UI positions also puts the HUD scale back to "100%" and turns camera
            // height object 2 off.
            Canvas.SettingsGO.transform.Find("ResetAllUIPositions").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("100%", hud.Find("HudScaleCount").GetComponent<TextMeshProUGUI>().text);
            Assert.False(Canvas.CameraHeightObjects[2].activeSelf);
        }
    }
}
