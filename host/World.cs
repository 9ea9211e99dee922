// The scene's objects and prefabs for the world jobs.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class World
    {
        const string Key = "PrivateKeyForFunction";

        public static void Setup()
        {
            var canvas = Scene.Get<CanvasController>();
            var maps = Scene.Get<MapPositions>().mapPositions;

            // The corner triggers on each map's edges, named "<next map>-<side crossed>", and each map's level.
            var sides = new[] { ("R", 3f, 0f, 0.6f, 0f), ("L", -3f, 0f, -0.6f, 0f), ("T", 0f, 3f, 0f, 0.5f), ("B", 0f, -3f, 0f, -0.5f) };
            var corners = new GameObject("MapCorners");
            foreach (var map in maps)
            {
                foreach (var (side, dx, dy, ex, ey) in sides)
                {
                    var next = maps.FirstOrDefault(m => m.Value == map.Value + new Vector3(dx, dy, 0f)).Key;
                    if (next == null) continue;
                    var corner = Child(corners, next + "-" + side);
                    corner.tag = "Corner";
                    corner.transform.position = map.Value + new Vector3(ex, ey, 0f);
                    var box = corner.AddComponent<BoxCollider2D>();
                    box.isTrigger = true;
                    box.size = new Vector2(0.1f, 0.1f);
                }
                if (!char.IsDigit(map.Key[0])) continue;
                var info = Child(canvas.gameObject, map.Key).AddComponent<MapInfo>();
                info.MapName = map.Key;
                info.Level = int.Parse(map.Key.Split('/')[0]);
                info.Tp = (info.Level - 1) * 1000;
                info.MapNotJumpable = Child(info.gameObject, "MapNotJumpable");
                canvas.MapInfoList.Add(info.gameObject);
            }

            // The jump buttons call CanvasController.Jump with the key, as the editor's persistent listeners do.
            foreach (var jump in new[] { canvas.MapJumpGO, canvas.MapJumpGOFullscreen }) Scene.Button(jump, canvas.Jump, Key);

            // The HUD's buttons on the game page: the camera arrows, the minimap, map and settings, the raid, the
            // coordinates move and the safe quit; the raid exit page's.
            var hud = Scene.Shared("GamePage");
            Scene.Buttons(hud, canvas.UIMoveTop, canvas.UIMoveBottom, canvas.UIMoveRight, canvas.UIMoveLeft, canvas.UICenterShip,
                canvas.OpenMinimap, canvas.OpenMap, canvas.OpenSettings, canvas.Quit);
            Scene.Button(hud, canvas.EnterRaidMap, Key);
            Scene.Button(hud, canvas.CoordinatePirateMoveVoid, Key);
            Scene.Button(canvas.ExitRaidGO, canvas.ExitRaidMap, Key);
            Scene.Buttons(canvas.ExitRaidGO, canvas.CloseRaidMapGO);

            // The minimap's picture in the screen's top right corner.
            var minimap = Scene.Get<MinimapController>().canvasRect;
            minimap.sizeDelta = new Vector2(150f, 150f);
            minimap.position = new Vector3(1830f, 990f, 0f);

            // The settings panel: a content column with the sounds row, and the joystick speed row that the
            // HUD scale and language rows are copied from.
            var panel = canvas.SettingsGO;
            // Each toggle row holds its label, its checkmark and a button calling the row's handler.
            var content = Child(panel, "Content");
            var rows = new (string, GameObject, UnityEngine.Events.UnityAction)[]
            {
                ("Sounds", canvas.UISettingsSoundsButtonGO, null), ("VisualEffects", canvas.UISettingsVisualEffectsButtonGO, null),
                ("AutoDeclineTrade", canvas.UISettingsAutoDeclineTradeButtonGO, null), ("Corners", canvas.UISettingsFullscreenButtonGO, canvas.SettingsCorners),
                ("FpsLockVSync", canvas.UISettingsFpsLockVSyncButtonGO, canvas.SettingsFpsLockVSync), ("FpsCounter", canvas.UISettingsFpsCounterButtonGO, canvas.SettingsFpsCounter),
                ("AutoFire", canvas.UISettingsAutoFireButtonGO, canvas.SettingsAutoFire), ("MiniQuest", canvas.UISettingsMiniQuestButtonGO, canvas.SettingsMiniQuest),
            };
            foreach (var (name, checkmark, handler) in rows)
            {
                var row = Child(content, name);
                Child(row, "Text").AddComponent<TextMeshProUGUI>();
                var button = row.AddComponent<Button>();
                if (handler != null) button.onClick.AddListener(handler);
                checkmark.transform.SetParent(row.transform, false);
            }
            var language = Scene.Get<LanguageController>();
            Scene.Buttons(panel, canvas.ResetKeyBindings, canvas.ResetAllUIPositions, canvas.SettingsConfiguration, canvas.CloseGame, language.OpenChooseLanguagePage);
            Scene.Buttons(language.ChooseLanguagePage, language.CloseChooseLanguagePage);
            var joystick = Child(panel, "JoystickSpeed");
            Child(joystick, "Text").AddComponent<TextMeshProUGUI>();
            Child(joystick, "JoystickSpeedCount").AddComponent<TextMeshProUGUI>();
            Child(joystick, "Slider").AddComponent<Slider>();

            // The camera settings: speed and zoom sliders, width and height dropdowns of four steps.
            canvas.CameraSizeSlider2.minValue = 0.09f;
            canvas.CameraSizeSlider2.maxValue = 0.15f;
            canvas.CameraSpeedSlider.onValueChanged.AddListener(_ => canvas.CameraSpeedChanged());
            canvas.CameraSizeSlider2.onValueChanged.AddListener(_ => canvas.CameraSizeChanged());
            canvas.CameraWidthDropdown.onValueChanged.AddListener(_ => canvas.CameraWidthChanged());
            canvas.CameraHeightDropdown.onValueChanged.AddListener(_ => canvas.CameraHeightChanged());
            for (int i = 0; i < 4; i++)
            {
                canvas.CameraWidthDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToString()));
                canvas.CameraHeightDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToString()));
                canvas.CameraWidthObjects.Add(Child(canvas.gameObject, "CameraWidth" + i));
                canvas.CameraHeightObjects.Add(Child(canvas.gameObject, "CameraHeight" + i));
            }

            // The language picker of the settings panel: its pill and a panel with one language button to copy.
            var picker = Child(panel, "LanguagePicker");
            var languages = Child(picker, "LanguageDropDownPanel", typeof(RectTransform));
            var tr = Child(languages, "Lang_tr");
            tr.AddComponent<Button>();
            Child(tr, "Text").AddComponent<TextMeshProUGUI>().text = "Türkçe";
            var pill = picker.AddComponent<LanguageDropdownController>();
            pill.dropdownPanel = languages;
            pill.pillButton = Child(picker, "Pill").AddComponent<Button>();
            pill.pillText = Child(pill.pillButton.gameObject, "Text").AddComponent<TextMeshProUGUI>();

            // The key binding fields, one an action.
            foreach (var action in new[] { "KeyFire", "KeyStopFire", "KeySeize", "KeyRepair", "KeyCenter", "KeyGunpowder", "KeyArmor", "KeySpeed", "KeyRocket", "KeyJump" })
            {
                var field = Child(panel, action);
                field.AddComponent<TMP_InputField>();
                var setter = field.AddComponent<KeyPrefSetter>();
                setter.Name = action;
                setter.CanvasController = canvas;
            }

            // A movable HUD element (the minimap, moved while the UI is unlocked) and its reset button.
            var movable = minimap.gameObject.AddComponent<MovableUIObject>();
            movable.requireConfigMode = true;
            var reset = Child(panel, "ResetMinimap").AddComponent<ResetMovableUIObject>();
            reset.targetRectTransform = minimap;
            reset.DefaultPosition = minimap.anchoredPosition;
            reset.saveKey = "UIPos_" + minimap.name;
        }

        static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
