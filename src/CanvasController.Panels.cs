/*
 * Handles the game canvas: button handlers that open and close panels, run timed transitions for
 * quitting, raids and the pirate map, and toggle settings that are saved to PlayerPrefs. Most
 * main-panel handlers follow one pattern. They first clear every other panel's Is...Open flag and
 * deactivate its GameObject, then flip their own flag and object together, so each flag stays in
 * step with its object. Each transition starts a coroutine that counts down on the shared
 * QuitTimerTMP and checks an is... flag on every tick. When another handler clears that flag, the
 * countdown stops. The raid and pirate-map handlers act only with the expected key string, and
 * before counting down they call MoveToClosestPosition and stop repairing.
 */
using Mirror;
using Pathfinding;
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;

public partial class CanvasController : MonoBehaviour
{
    /// <summary>
    /// Toggles the harpoon menu on Android layouts. Opening it hides the cannon and item menus and
    /// clears their flags, so the harpoon menu is the only one of the three left shown. Closing it
    /// touches only the harpoon menu.
    /// </summary>
    public void OpenHarpoonMenuAndroid()
    {
        // On the map named PirateMap the button does nothing. If DatabaseController is null, the
        // check is skipped and the menu still toggles.
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;

        if (IsHarpoonMenuOpenAndroid)
        {
            IsHarpoonMenuOpenAndroid = false;
            HarpoonMenuGOAndroid.SetActive(false);
        }
        else
        {
            IsHarpoonMenuOpenAndroid = true;

            CannonMenuGOAndroid.SetActive(false);
            ItemMenuGOAndroid.SetActive(false);

            HarpoonMenuGOAndroid.SetActive(true);

            IsCannonMenuOpenAndroid = false;
            IsItemMenuOpenAndroid = false;
        }
    }

    /// <summary>
    /// Same toggle for the item menu. Opening it hides the cannon and harpoon menus and clears
    /// their flags. Closing it touches only the item menu.
    /// </summary>
    public void OpenItemMenuAndroid()
    {
        if (DatabaseController != null && DatabaseController.Map == "PirateMap") return;

        if (IsItemMenuOpenAndroid)
        {
            IsItemMenuOpenAndroid = false;
            ItemMenuGOAndroid.SetActive(false);
        }
        else
        {
            IsItemMenuOpenAndroid = true;

            CannonMenuGOAndroid.SetActive(false);
            HarpoonMenuGOAndroid.SetActive(false);

            ItemMenuGOAndroid.SetActive(true);

            IsHarpoonMenuOpenAndroid = false;
            IsCannonMenuOpenAndroid = false;
        }
    }

    /// <summary>
    /// Fills the market's pirate-ticket, trade-item and amount fields, then closes every other main
    /// panel and toggles the market. The three setup calls run on every press, including the press
    /// that closes the market.
    /// </summary>
    public void OpenMarket()
    {
        SetupMarketPirateTicket();
        SetupMarketTradeItem();
        InitializeMarketAmountPlaceholders();

        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsShipOpen = false;
        IsQuestOpen = false;
        IsFleetOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        QuestGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        ShipGO.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        // Only the market's own flag decides open or close, because the code above has already
        // cleared every other flag. For example, if the market is open it closes; if the quest
        // panel was open instead, that panel is now hidden and the market opens.
        if (IsMarketOpen)
        {
            IsMarketOpen = false;
            MarketGO.SetActive(false);
        }
        else
        {
            IsMarketOpen = true;
            MarketGO.SetActive(true);
        }

    }

    /// <summary>
    /// Settings toggle in the shared pattern: all other main panels and their flags are cleared
    /// first, then IsSettingsOpen decides.
    /// </summary>
    public void OpenSettings()
    {
        IsMarketOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsShipOpen = false;
        IsQuestOpen = false;
        IsFleetOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        QuestGO.SetActive(false);
        MarketGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        ShipGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        // Pressing this while settings are open closes them and leaves no main panel open, since
        // the others were just closed.
        if (IsSettingsOpen)
        {
            IsSettingsOpen = false;
            SettingsGO.SetActive(false);
        }
        else
        {
            IsSettingsOpen = true;
            SettingsGO.SetActive(true);
        }

    }

    /// <summary>
    /// Tender toggle in the shared pattern: every other main panel is closed before IsTenderOpen is
    /// read.
    /// </summary>
    public void OpenTender()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsShipOpen = false;
        IsQuestOpen = false;
        IsFleetOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        QuestGO.SetActive(false);
        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        ShipGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsTenderOpen)
        {
            IsTenderOpen = false;
            TenderGO.SetActive(false);
        }
        else
        {
            IsTenderOpen = true;
            TenderGO.SetActive(true);
        }

    }

    /// <summary>
    /// Minimap toggle in the shared pattern. The large map from OpenMap is a separate object and is
    /// not touched here.
    /// </summary>
    public void OpenMinimap()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsTenderOpen = false;
        IsShipOpen = false;
        IsQuestOpen = false;
        IsFleetOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        QuestGO.SetActive(false);
        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        TenderGO.SetActive(false);
        ShipGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsMinimapOpen)
        {
            IsMinimapOpen = false;
            MinimapGO.SetActive(false);
        }
        else
        {
            IsMinimapOpen = true;
            MinimapGO.SetActive(true);
        }
    }

    /// <summary>
    /// Ship window toggle in the shared pattern. It does not choose which ship subpage is shown;
    /// OpenDesignsPage, OpenBallsPage and OpenShipPage do that.
    /// </summary>
    public void OpenShip()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsQuestOpen = false;
        IsFleetOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        QuestGO.SetActive(false);
        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsShipOpen)
        {
            IsShipOpen = false;
            ShipGO.SetActive(false);
        }
        else
        {
            IsShipOpen = true;
            ShipGO.SetActive(true);
        }

    }

    /// <summary>
    /// Quest toggle in the shared pattern, with an extra step when the panel opens.
    /// </summary>
    public void OpenQuest()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsFleetOpen = false;
        IsShipOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        FleetGO.SetActive(false);
        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        ShipGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsQuestOpen)
        {
            IsQuestOpen = false;
            QuestGO.SetActive(false);
        }
        else
        {
            IsQuestOpen = true;
            QuestGO.SetActive(true);
            // Only on opening, QuestController.SwitchQuest is called with
            // QuestController.LastQuestInfo. If no last quest is set, the call is skipped.
            if (QuestController.LastQuestInfo != null ) QuestController.SwitchQuest(QuestController.LastQuestInfo);
        }
    }

    /// <summary>
    /// Fleet toggle in the shared pattern: every other main panel is closed before IsFleetOpen is
    /// read.
    /// </summary>
    public void OpenFleet()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsQuestOpen = false;
        IsShipOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        QuestGO.SetActive(false);
        ShipGO.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsFleetOpen)
        {
            IsFleetOpen = false;
            FleetGO.SetActive(false);
        }
        else
        {
            IsFleetOpen = true;
            FleetGO.SetActive(true);
        }
    }

    /// <summary>
    /// Logbook toggle. Like the others, it clears the other panels before reading IsLogbookOpen.
    /// </summary>
    public void OpenLogbook()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsQuestOpen = false;
        IsShipOpen = false;
        IsProfileOpen = false;

        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        QuestGO.SetActive(false);
        ShipGO.SetActive(false);

        ProfileUI.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsLogbookOpen)
        {
            IsLogbookOpen = false;
            LogbookUI.SetActive(false);
        }
        else
        {
            IsLogbookOpen = true;
            LogbookUI.SetActive(true);
        }

    }

    /// <summary>
    /// Enter-code toggle in the shared pattern, which here also closes the fleet panel.
    /// </summary>
    public void OpenEnterCode()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsQuestOpen = false;
        IsShipOpen = false;
        IsProfileOpen = false;
        ProfileUI.SetActive(false);

        IsLogbookOpen = false;
        LogbookUI.SetActive(false);

        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        QuestGO.SetActive(false);
        ShipGO.SetActive(false);

        IsFleetOpen = false;
        FleetGO.SetActive(false);

        IsLeaderboardOpen = false;
        LeaderboardGO.SetActive(false);

        if (IsEnterCodeOpen)
        {
            IsEnterCodeOpen = false;
            EnterCodeUI.SetActive(false);
        }
        else
        {
            IsEnterCodeOpen = true;
            EnterCodeUI.SetActive(true);
        }
    }

    /// <summary>
    /// Leaderboard toggle with a first-open step. While IsLeaderboardFirst is set, LeaderboardFirst
    /// runs and the panel opens without reading IsLeaderboardOpen; after that, presses toggle
    /// normally.
    /// </summary>
    public void OpenLeaderboard()
    {
        IsMarketOpen = false;
        IsSettingsOpen = false;
        IsMinimapOpen = false;
        IsTenderOpen = false;
        IsQuestOpen = false;
        IsShipOpen = false;
        IsProfileOpen = false;

        MarketGO.SetActive(false);
        SettingsGO.SetActive(false);
        MinimapGO.SetActive(false);
        TenderGO.SetActive(false);
        QuestGO.SetActive(false);
        ShipGO.SetActive(false);

        ProfileUI.SetActive(false);

        IsEnterCodeOpen = false;
        EnterCodeUI.SetActive(false);

        LogbookUI.SetActive(false);
        IsLogbookOpen = false;

        // The fleet panel is closed here as well; the leaderboard flag is left untouched for the
        // logic below.
        IsFleetOpen = false;
        FleetGO.SetActive(false);

        // For example: on the first press, LeaderboardFirst runs, IsLeaderboardFirst is cleared
        // and the panel opens. On the second press IsLeaderboardOpen is true, so the panel closes.
        // The third press reopens it without running LeaderboardFirst again, unless
        // IsLeaderboardFirst has been set again.
        if (IsLeaderboardFirst)
        {
            LeaderboardFirst();
            IsLeaderboardFirst = false;
            IsLeaderboardOpen = true;
            LeaderboardGO.SetActive(true);
        }
        else
        {
            if (IsLeaderboardOpen)
            {
                IsLeaderboardOpen = false;
                LeaderboardGO.SetActive(false);
            }
            else
            {
                IsLeaderboardOpen = true;
                LeaderboardGO.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The spy, chat and map toggles do not close the main panels, so they can be shown alongside
    /// whichever main panel is open.
    /// </summary>
    public void OpenSpy()
    {
        if (IsSpyOpen)
        {
            IsSpyOpen = false;
            SpyGO.SetActive(false);
        }
        else
        {
            IsSpyOpen = true;
            SpyGO.SetActive(true);
        }
    }

    public void OpenChat()
    {
        if (IsChatOpen)
        {
            IsChatOpen = false;
            ChatGO.SetActive(false);
        }
        else
        {
            IsChatOpen = true;
            ChatGO.SetActive(true);
        }
    }

    public void OpenMap()
    {
        if (IsMapOpen)
        {
            IsMapOpen = false;
            MapGO.SetActive(false);
        }
        else
        {
            IsMapOpen = true;
            MapGO.SetActive(true);
        }
    }

    /// <summary>
    /// Starts the safe-quit countdown once; further presses are ignored while isQuitting is set.
    /// Clearing isEnteringRaid and isExittingRaid makes a running raid countdown stop at its next
    /// check, because those coroutines check the flags each tick.
    /// </summary>
    public void Quit()
    {
        if (isQuitting) { return; }

        isEnteringRaid = false;
        isExittingRaid = false;

        isQuitting = true;
        PAttackSystemC.PlayerMovementController.MoveToClosestPosition();
        PAttackSystemC._isRepairing = false;
        PAttackSystemC.RepairStartCooldown = 7f;
        StartCoroutine(QuitIENUM());
    }

    /// <summary>
    /// Hides the exit-raid object without changing any raid flag or running countdown.
    /// </summary>
    public void CloseRaidMapGO()
    {
        ExitRaidGO.SetActive(false);
    }

    /// <summary>
    /// Counts down 30 seconds, or 10 when PPlayerC.Vip is set, in 0.25 s steps and checks
    /// isQuitting on each step. EnterRaidMap, ExitRaidMap, EnterPirateMap and ExitPirateMap all
    /// clear that flag. When it is cleared, the label is hidden and reset to 30, QuitFailedTag is
    /// sent, and the coroutine ends without quitting.
    /// </summary>
    IEnumerator QuitIENUM()
    {
        float timer = 30f;
        bool isQuitSuccessfulyCompleted = true;
        QuitTimerTMP.text = "30";
        if (PPlayerC.Vip) 
        {
            timer = 10f;
            QuitTimerTMP.text = "10";
        }
        QuitTimerTMP.gameObject.SetActive(true);
        while (timer > 0f)
        {
            if (!isQuitting)
            {
                isQuitSuccessfulyCompleted = false;

                QuitTimerTMP.gameObject.SetActive(false);
                QuitTimerTMP.text = "30";

                PPlayerC.QuitFailedTag("SafeQuit");

                yield break;
            }
            else
            {
                // The label shows whole seconds cut down toward zero. For example, 29.75 left
                // shows 29 and 0.25 left shows 0.
                QuitTimerTMP.text = ((int)timer).ToString();
                yield return new WaitForSeconds(0.25f);
                timer -= 0.25f;
                
                // The exact float comparison works because 0.25 is exact in binary: 30 − 108×0.25
                // and 10 − 28×0.25 both land exactly on 3. So QuitTag fires once, three seconds
                // before the end.
                if (timer == 3f)
                {
                    PPlayerC.QuitTag("SafeQuit");
                }
            }
        }
        
        // Reached only when the loop runs out. A cancel leaves through the yield break above, so
        // Application.Quit runs only after a full countdown.
        if (isQuitSuccessfulyCompleted) { Application.Quit(); }
    }

    /// <summary>
    /// Returns silently without the expected key. First it makes both map jump buttons clickable.
    /// It then looks for a MapController on PAttackSystemC, then on PPlayerC's object, then on
    /// Player, and starts the first one found's Jump coroutine on this component. If none is found,
    /// nothing happens.
    /// </summary>
    public void Jump(string key)
    {
        if (key != "PrivateKeyForFunction")
        {
            return;
        }

        EnsureMapJumpButtonClickable(MapJumpGO);
        EnsureMapJumpButtonClickable(MapJumpGOFullscreen);

        MapController mapController = PAttackSystemC != null ? PAttackSystemC.MapController : null;
        if (mapController == null && PPlayerC != null)
        {
            mapController = PPlayerC.GetComponent<MapController>();
        }
        if (mapController == null && Player != null)
        {
            mapController = Player.GetComponent<MapController>();
        }

        if (mapController != null)
        {
            StartCoroutine(mapController.Jump());
        }
    }

    /// <summary>
    /// Makes a jump button take clicks. It finds the first Button under jumpGO, inactive children
    /// included. It sets raycastTarget on the button's target graphic, or on the button's own
    /// Graphic if no target graphic is assigned. It removes a UIDragForwarder from the button
    /// unless jumpGO's MovableUIObject has requireConfigMode set. A null object or a missing button
    /// ends the method early; a missing Graphic skips only the raycast step.
    /// </summary>
    public static void EnsureMapJumpButtonClickable(GameObject jumpGO)
    {
        if (jumpGO == null) return;

        Button btn = jumpGO.GetComponentInChildren<Button>(true);
        if (btn == null) return;

        Graphic graphic = btn.targetGraphic != null ? btn.targetGraphic : btn.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.raycastTarget = true;
        }

        UIDragForwarder forwarder = btn.GetComponent<UIDragForwarder>();
        MovableUIObject movable = jumpGO.GetComponent<MovableUIObject>();
        if (forwarder != null && (movable == null || !movable.requireConfigMode))
        {
            // Destroy removes the component at the end of the frame and is meant for play mode.
            // Outside play mode, DestroyImmediate removes it at once.
            if (Application.isPlaying) Destroy(forwarder);
            else DestroyImmediate(forwarder);
        }
    }

    /// <summary>
    /// Starts the 20-second raid-entry countdown once; further calls are ignored while
    /// isEnteringRaid is set. Clearing isQuitting cancels a running safe quit, and clearing
    /// isExittingRaid cancels a running raid exit.
    /// </summary>
    public void EnterRaidMap(string key)
    {
        if (key != "PrivateKeyForFunction")
        {
            return;
        }

        if (isEnteringRaid) { return; }

        isQuitting = false;
        isExittingRaid = false;

        isEnteringRaid = true;
        PAttackSystemC.PlayerMovementController.MoveToClosestPosition();
        PAttackSystemC._isRepairing = false;
        PAttackSystemC.RepairStartCooldown = 7f;
        StartCoroutine(EnterRaidIENUM());
    }

    /// <summary>
    /// Counts 20 down in whole seconds, checking isEnteringRaid on each tick. Quit clears that
    /// flag; when it is cleared, the label is hidden and reset to 20 and the coroutine ends. After
    /// a full count it hides the label, calls MapController.EnterRaid and shows the exit-raid
    /// object.
    /// </summary>
    IEnumerator EnterRaidIENUM()
    {
        float timer = 20f;

        bool isEnterRaidSuccessfulyCompleted = true;

        QuitTimerTMP.text = "20";
        QuitTimerTMP.gameObject.SetActive(true);
        while (timer > 0f)
        {
            if(!isEnteringRaid)
            {
                isEnterRaidSuccessfulyCompleted = false;

                QuitTimerTMP.gameObject.SetActive(false);
                QuitTimerTMP.text = "20";
                yield break;
            }
            else
            {
                // timer holds only whole numbers here, so the label reads 20, 19, … 1. It never
                // shows 0, because the loop ends as soon as timer reaches it.
                QuitTimerTMP.text = timer.ToString();
                yield return new WaitForSeconds(1f);
                timer -= 1f;
            }
        }

        if (isEnterRaidSuccessfulyCompleted)
        {
            QuitTimerTMP.gameObject.SetActive(false);

            PAttackSystemC.MapController.EnterRaid("PrivateKeyForFunction");

            ExitRaidGO.SetActive(true);

        }
    }

    /// <summary>
    /// On the map named PirateMap, the request goes to ExitPirateMap and no raid flags change.
    /// Anywhere else, the 10-second raid exit starts once, and clearing isQuitting cancels a
    /// running safe quit.
    /// </summary>
    public void ExitRaidMap(string key)
    {
        if (key != "PrivateKeyForFunction")
        {
            return;
        }

        if (DatabaseController != null && DatabaseController.Map == "PirateMap")
        {
            ExitPirateMap("PrivateKeyForFunction");
            return;
        }

        if (isExittingRaid) { return; }

        isQuitting = false;
        isExittingRaid = true;

        PAttackSystemC.PlayerMovementController.MoveToClosestPosition();
        PAttackSystemC._isRepairing = false;
        PAttackSystemC.RepairStartCooldown = 7f;

        StartCoroutine(ExitRaidIENUM());
    }

    /// <summary>
    /// Same countdown as raid entry, but for 10 seconds and with isExittingRaid as the cancel flag.
    /// When it completes, MapController.ExitRaid runs and the exit-raid object is hidden.
    /// </summary>
    IEnumerator ExitRaidIENUM()
    {
        float timer = 10f;

        bool isExitRaidSuccessfulyCompleted = true;

        QuitTimerTMP.text = "10";
        QuitTimerTMP.gameObject.SetActive(true);
        while (timer > 0f)
        {
            if (!isExittingRaid)
            {
                isExitRaidSuccessfulyCompleted = false;

                QuitTimerTMP.gameObject.SetActive(false);
                QuitTimerTMP.text = "10";
                yield break;
            }
            else
            {
                QuitTimerTMP.text = timer.ToString();
                yield return new WaitForSeconds(1f);
                timer -= 1f;
            }
        }

        if (isExitRaidSuccessfulyCompleted)
        {
            QuitTimerTMP.gameObject.SetActive(false);

            PAttackSystemC.MapController.ExitRaid("PrivateKeyForFunction");

            ExitRaidGO.SetActive(false);

        }
    }

    /// <summary>
    /// Runs three checks in order; each failure writes a message through KillInfoTextWriter and
    /// returns. The player must not already be on the pirate map, must have at least one ticket
    /// (PirateTicket above 0), and must hold the minimum pearls. Without a PirateModeConfig
    /// instance, the map name falls back to PirateMap and the minimum to 10000.
    /// </summary>
    public void EnterPirateMap(string key)
    {
        if (key != "PrivateKeyForFunction") return;
        if (isEnteringPirateMap) return;

        string pirateMapName = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.PirateMapName : "PirateMap";
        long minPearl = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MinEntryPearlRequirement : 10000;

        if (PAttackSystemC != null && PAttackSystemC.MapController != null && PAttackSystemC.MapController.Map == pirateMapName)
        {
            KillInfoTextWriter("Zaten Korsan Haritasındasınız!");
            return;
        }
        
        if ((long)DatabaseController.PirateTicket <= 0)
        {
            KillInfoTextWriter("Korsan Adası Biletiniz yok! Markette 1.000 inciye satın alabilirsiniz.");
            return;
        }

        if ((long)DatabaseController.Pearl < minPearl)
        {
            // N0 adds the current culture's thousands separators, and Replace turns commas into
            // dots. For example, 10000 formatted as 10,000 is shown as 10.000.
            KillInfoTextWriter($"Girmek için en az {minPearl:N0} incin olmalı!".Replace(',', '.'));
            return;
        }

        // isEnteringPirateMap blocks a second start. Clearing isExittingPirateMap stops a running
        // pirate-map exit, and clearing isQuitting stops a running safe quit.
        isQuitting = false;
        isExittingPirateMap = false;
        isEnteringPirateMap = true;

        PAttackSystemC.PlayerMovementController.MoveToClosestPosition();
        PAttackSystemC._isRepairing = false;
        PAttackSystemC.RepairStartCooldown = 7f;
        StartCoroutine(EnterPirateMapIENUM());
    }

    /// <summary>
    /// Counts down from the configured seconds (10 without config) in 0.1 s ticks. It cancels when
    /// isEnteringPirateMap is cleared elsewhere, when HP drops, or when the player moves further
    /// than the threshold. The damage and movement checks stay on unless the config turns them off;
    /// without a config both are on and the threshold is 0.015.
    /// </summary>
    IEnumerator EnterPirateMapIENUM()
    {
        float timer = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.CountdownSeconds : 10f;
        bool cancelOnDamage = PirateModeConfig.Instance == null || PirateModeConfig.Instance.CancelOnDamage;
        bool cancelOnMove = PirateModeConfig.Instance == null || PirateModeConfig.Instance.CancelOnMovement;
        float moveThreshold = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MovementCancelThreshold : 0.015f;
        bool isEnterPirateSuccessfulyCompleted = true;

        QuitTimerTMP.text = Mathf.CeilToInt(timer).ToString();
        QuitTimerTMP.gameObject.SetActive(true);

        // HP is recorded from both DatabaseController and PPlayerC, and a drop in either cancels.
        // Without PPlayerC, the player HP falls back to the database value, so the second
        // comparison repeats the first.
        int startHp = (int)DatabaseController.Hp;
        int startPlayerHp = PPlayerC != null ? PPlayerC.Hp : startHp;
        // The start position is read only after this 0.15 s wait. Any movement during the wait
        // becomes part of the starting position rather than a reason to cancel.
        yield return new WaitForSeconds(0.15f);
        Vector3 startPos = Player != null ? Player.transform.position : Vector3.zero;
        const float uiTickSeconds = 0.1f;

        while (timer > 0f)
        {
            // ExitPirateMap clears this flag. When that happens, the label is hidden and a message
            // is written before the coroutine ends.
            if (!isEnteringPirateMap)
            {
                isEnterPirateSuccessfulyCompleted = false;

                QuitTimerTMP.gameObject.SetActive(false);
                KillInfoTextWriter("Hareket ettiğiniz için Korsan Adası girişi iptal edildi!");

                yield break;
            }

            if (cancelOnDamage)
            {
                int currentHp = (int)DatabaseController.Hp;
                int currentPlayerHp = PPlayerC != null ? PPlayerC.Hp : currentHp;
                // Only a decrease counts. Healing during the countdown raises HP above the
                // starting value and does not cancel.
                if (currentHp < startHp || currentPlayerHp < startPlayerHp)
                {
                    isEnteringPirateMap = false;
                    isEnterPirateSuccessfulyCompleted = false;

                    QuitTimerTMP.gameObject.SetActive(false);
                    KillInfoTextWriter("Hasar aldığınız için ışınlanma iptal edildi!");

                    yield break;
                }
            }

            if (cancelOnMove)
            {
                Vector3 currentPos = Player != null ? Player.transform.position : startPos;
                // Vector2.Distance converts both Vector3 positions to Vector2 and drops z, so only
                // x/y movement counts. For example, a 0.02 shift in x exceeds the default 0.015
                // and cancels, while a change in z alone does not. If Player is missing,
                // currentPos equals startPos and this check never fires.
                if (Vector2.Distance(currentPos, startPos) > moveThreshold)
                {
                    isEnteringPirateMap = false;
                    isEnterPirateSuccessfulyCompleted = false;

                    QuitTimerTMP.gameObject.SetActive(false);
                    KillInfoTextWriter("Hareket ettiğiniz için ışınlanma iptal edildi!");

                    yield break;
                }
            }

            yield return new WaitForSeconds(uiTickSeconds);
            timer -= uiTickSeconds;
            // Rounding up keeps the label on whole seconds: 9.9 left shows 10 and 0.05 left shows
            // 1. Max shows 0 if the remainder slips below zero.
            QuitTimerTMP.text = Mathf.Max(0, Mathf.CeilToInt(timer)).ToString();
        }

        // Pearls and ticket are checked again because they can change during the countdown. If
        // either fails, the coroutine ends without a server request; isEnteringPirateMap was
        // already cleared above, so a new entry can start.
        if (isEnterPirateSuccessfulyCompleted)
        {
            QuitTimerTMP.gameObject.SetActive(false);
            isEnteringPirateMap = false;

            long minPearl = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.MinEntryPearlRequirement : 10000;
            if ((long)DatabaseController.Pearl < minPearl)
            {
                KillInfoTextWriter($"Girmek için en az {minPearl:N0} incin olmalı!".Replace(',', '.'));
                yield break;
            }

            if ((long)DatabaseController.PirateTicket <= 0)
            {
                KillInfoTextWriter("Korsan Adası Biletiniz yok!");
                yield break;
            }

            // The current map, position and HP are stored on DatabaseController before the server
            // request. HP comes from PPlayerC when it is present and above 0, otherwise from
            // DatabaseController.Hp; for example, a PPlayerC.Hp of 0 falls back to the stored Hp.
            DatabaseController.PrePirateMap = DatabaseController.Map;
            DatabaseController.PrePiratePosition = Player.transform.position;
            DatabaseController.PrePirateHp = (SecureInt)(PPlayerC != null && PPlayerC.Hp > 0 ? PPlayerC.Hp : (int)DatabaseController.Hp);
            PAttackSystemC.MapController.RequestEnterPirateMapServer("PrivateKeyForFunction");
        }
    }

    /// <summary>
    /// Starts the 10-second pirate-map exit once. Clearing isEnteringPirateMap cancels a running
    /// entry countdown, and clearing isQuitting cancels a safe quit.
    /// </summary>
    public void ExitPirateMap(string key)
    {
        if (key != "PrivateKeyForFunction") return;
        if (isExittingPirateMap) return;

        isQuitting = false;
        isEnteringPirateMap = false;
        isExittingPirateMap = true;

        PAttackSystemC.PlayerMovementController.MoveToClosestPosition();
        PAttackSystemC._isRepairing = false;
        StartCoroutine(ExitPirateMapIENUM());
    }

    /// <summary>
    /// The wait comes before each label update, so after the initial 10 the label shows 9 down to
    /// 0. EnterPirateMap cancels the exit by clearing isExittingPirateMap. If it is not cancelled,
    /// the flag is cleared, MapController.ExitPirateMap runs, and the exit-raid object is hidden if
    /// it is assigned.
    /// </summary>
    IEnumerator ExitPirateMapIENUM()
    {
        float timer = 10f;
        QuitTimerTMP.text = "10";
        QuitTimerTMP.gameObject.SetActive(true);

        while (timer > 0f)
        {
            if (!isExittingPirateMap)
            {
                QuitTimerTMP.gameObject.SetActive(false);
                yield break;
            }
            
            yield return new WaitForSeconds(1f);
            timer -= 1f;
            QuitTimerTMP.text = Mathf.CeilToInt(timer).ToString();
        }

        QuitTimerTMP.gameObject.SetActive(false);
        isExittingPirateMap = false;

        PAttackSystemC.MapController.ExitPirateMap("PrivateKeyForFunction");

        if (ExitRaidGO != null) ExitRaidGO.SetActive(false);
    }

    /// <summary>
    /// The ship window holds three pages. Each of these three handlers shows its own page and hides
    /// the other two.
    /// </summary>
    public void OpenDesignsPage()
    {
        UIShipShipPage.SetActive(false);
        UIShipBallsPage.SetActive(false);
        UIShipDesignsPage.SetActive(true);
    }

    public void OpenBallsPage()
    {
        UIShipDesignsPage.SetActive(false);
        UIShipShipPage.SetActive(false);
        UIShipBallsPage.SetActive(true);
    }

    public void OpenShipPage()
    {
        UIShipDesignsPage.SetActive(false);
        UIShipBallsPage.SetActive(false);
        UIShipShipPage.SetActive(true);
    }

    public void OpenChangeNicknamePage()
    {
        UIChangeNicknamePage.SetActive(true);
    }

    public void CloseChangeNicknamePage()
    {
        UIChangeNicknamePage.SetActive(false);

    }

    /// <summary>
    /// Toggles the fleet upgrade page. On opening, it finds the scene object named after
    /// DatabaseController.Map and assigns that object's IslandMap component to
    /// FleetUpgradePage.IslandMap. GameObject.Find only returns active objects, so that object must
    /// be active when the page opens.
    /// </summary>
    public void OpenUpgradePage()
    {
        if (FleetUpdatePageGO.activeSelf)
        {
            FleetUpdatePageGO.SetActive(false);
            return;
        }

        FleetUpdatePageGO.SetActive(true);
        FleetUpgradePage.IslandMap = GameObject.Find(DatabaseController.Map).GetComponent<IslandMap>();
    }

    /// <summary>
    /// Calls TimeLeftUpdaterIENUMStop on the page's FleetUpgradePage before deactivating it, then
    /// also hides the right-side object. The close branch in OpenUpgradePage only hides the page.
    /// </summary>
    public void CloseUpgradePage()
    {
        FleetUpdatePageGO.GetComponent<FleetUpgradePage>().TimeLeftUpdaterIENUMStop();
        FleetUpdatePageGO.SetActive(false);
        FleetUpgradePageRightSide.SetActive(false);
    }

    public void OpenUpgraderUI()
    {
        UpgraderUI.SetActive(true);
    }

    public void CloseUpgraderUI()
    {
        UpgraderUI.SetActive(false);
    }

    private void LeaderboardFirst()
    {
        LeaderboardController.LeaderboardFirst();
    }

    /// <summary>
    /// Flips fullscreen, stores it under the Fullscreen key as 1 or 0, shows the button object only
    /// when it is on, and calls SwitchScreen.
    /// </summary>
    public void SettingsCorners()
    {
        if (SettingsFullscreen_bool)
        {
            SettingsFullscreen_bool = false;
            PlayerPrefs.SetInt("Fullscreen", 0);
        }
        else
        {
            SettingsFullscreen_bool = true;
            PlayerPrefs.SetInt("Fullscreen", 1);
        }

        UISettingsFullscreenButtonGO.SetActive(SettingsFullscreen_bool);

        SwitchScreen();
    }

    /// <summary>
    /// Only the flag, the stored FpsLockVSync key and the button object change here.
    /// </summary>
    public void SettingsFpsLockVSync()
    {
        if (SettingsFpsLockVSync_bool)
        {
            SettingsFpsLockVSync_bool = false;
            PlayerPrefs.SetInt("FpsLockVSync", 0);
        }
        else
        {
            SettingsFpsLockVSync_bool = true;
            PlayerPrefs.SetInt("FpsLockVSync", 1);
        }

        UISettingsFpsLockVSyncButtonGO.SetActive(SettingsFpsLockVSync_bool);
    }

    /// <summary>
    /// Both the counter display and its button object follow the flag, which is stored under
    /// FpsCounter.
    /// </summary>
    public void SettingsFpsCounter()
    {
        if (SettingsFpsCounter_bool)
        {
            SettingsFpsCounter_bool = false;
            PlayerPrefs.SetInt("FpsCounter", 0);
        }
        else
        {
            SettingsFpsCounter_bool = true;
            PlayerPrefs.SetInt("FpsCounter", 1);
        }

        UISettingsFpsCounterGO.SetActive(SettingsFpsCounter_bool);
        UISettingsFpsCounterButtonGO.SetActive(SettingsFpsCounter_bool);
    }

    /// <summary>
    /// On mobile, flips auto fire, stores it, and sets PAttackSystemC._shooting to match, so that
    /// flag follows the setting at once. On other platforms the button object is hidden and neither
    /// the flag nor the pref changes.
    /// </summary>
    public void SettingsAutoFire()
    {
        if (Application.isMobilePlatform)
        {
            if (SettingsAutoFire_bool)
            {
                SettingsAutoFire_bool = false;
                PlayerPrefs.SetInt("AutoFire", 0);
                PAttackSystemC._shooting = false;
            }
            else
            {
                SettingsAutoFire_bool = true;
                PlayerPrefs.SetInt("AutoFire", 1);
                PAttackSystemC._shooting = true;
            }

            UISettingsAutoFireButtonGO.SetActive(SettingsAutoFire_bool);
        }
        else
        {
            UISettingsAutoFireButtonGO.SetActive(false);
        }
    }

    /// <summary>
    /// Mobile only. Each call writes 0 to the MiniQuest key. The SettingsMiniQuest_bool toggle
    /// itself is stored under MobileUI, and it also shows or hides BarsAndroid and the joystick
    /// object.
    /// </summary>
    public void SettingsMiniQuest()
    {
        if (!Application.isMobilePlatform) return;

        PlayerPrefs.SetInt("MiniQuest", 0);
        if (SettingsMiniQuest_bool)
        {
            SettingsMiniQuest_bool = false;
            PlayerPrefs.SetInt("MobileUI", 0);
            BarsAndroid.SetActive(false);
            AndroidControlsJoystick.gameObject.SetActive(false);
        }
        else
        {
            SettingsMiniQuest_bool = true;
            PlayerPrefs.SetInt("MobileUI", 1);
            BarsAndroid.SetActive(true);
            AndroidControlsJoystick.gameObject.SetActive(true);
        }

        UISettingsMiniQuestGO.SetActive(SettingsMiniQuest_bool);
        UISettingsMiniQuestButtonGO.SetActive(SettingsMiniQuest_bool);
    }
}
