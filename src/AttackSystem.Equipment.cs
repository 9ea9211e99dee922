/*
 * Client-side helpers of the ship's attack component that keep ammo labels and the gunpowder and
 * armor toggles in step with the shared CanvasController and its DatabaseController. They also
 * turn a clicked object into typed target references by tag, and they start the seize flow.
 * ChangeHarpoon and CannonHarpoonSetter copy stored counts into the desktop and Android text
 * fields. GunpowderVoid and ArmorVoid flip a toggle and save it in PlayerPrefs, and their
 * PlayerPrefs twins restore the saved choice. SetTargetComponents fills the Target fields that
 * SeizeVoid, PrizeDisplay and the fire code read later, and RepairServer is the one server-side
 * member, accepting a client's repaired HP only within range and rate limits.
 */
using Unity.Mathematics;
using UnityEngine; using Mirror;
using TMPro;
using UnityEngine.UI;
using System;

public partial class AttackSystem : NetworkBehaviour
{
    /// <summary>
    /// SetTargetComponents produces only 0, 1, 2, 3, 4 and 6, and the starting 999 matches no case
    /// in the prize or fire switches; 5 is handled there but never set here.
    /// </summary>
    public int TargetType = 999; // 0: player, 1: npc, 2: monster, 3: admiral, 4: tower, 6: event npc (to determine what target's native script is)
    /// <summary>
    /// Each of these seven tags has a case in SetTargetComponents, and both event tags map to
    /// TargetType 6.
    /// </summary>
    private string[] ShootableTargets = {"Enemy", "Npc", "Monster", "Admiral", "Tower", "EventNpc", "EventAdmiral"};
    
    /// <summary>
    /// FireFailed and RocketFailed clear these flags when the server rejects a shot as out of
    /// range.
    /// </summary>
    public bool _canFire = true;
    public bool _canRocket = true;
    
    public SecureFloat _repairTimer = 3f;
    private float doubleClickTimeThreshold = 0.2f;

    public void ChangeHarpoon(string key, string harpoon_name)
    {
        // Returns silently unless the caller passes the fixed key string, so Harpoon and its
        // labels change only through callers that pass it.
        if (key != "PrivateKeyForFunction") { return; }
        // Harpoon is set before the switch, so a name with no case below still becomes the current
        // harpoon while the labels keep their old text.
        Harpoon = harpoon_name;
        
        switch (harpoon_name)
        {
            case "Woodharpoon":
                CanvasController.HarpoonValueTMP.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                // Counts of 1000000 or more show as a red ∞ on the three current-harpoon labels,
                // and lower counts turn them white; e.g. 1000000 wood harpoons show ∞ in red,
                // while 999999 shows the number in white on the labels written above.
                if (CanvasController.DatabaseController.Woodharpoon >= 1000000)
                {
                    CanvasController.CurrentHarpoonTMP.text = "∞";
                    CanvasController.CurrentHarpoonTMP2.text = "∞";
                    CanvasController.CurrentHarpoonTMPAndroid.text = "∞";
                    CanvasController.CurrentHarpoonTMP.color = Color.red;
                    CanvasController.CurrentHarpoonTMP2.color = Color.red;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentHarpoonTMP.color = Color.white;
                    CanvasController.CurrentHarpoonTMP2.color = Color.white;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.white;
                }
                break;
            
            // Same display rule as the wood case, reading the Eliteharpoon count instead.
            case "Eliteharpoon":
                CanvasController.HarpoonValueTMP.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                if (CanvasController.DatabaseController.Eliteharpoon >= 1000000)
                {
                    CanvasController.CurrentHarpoonTMP.text = "∞";
                    CanvasController.CurrentHarpoonTMP2.text = "∞";
                    CanvasController.CurrentHarpoonTMPAndroid.text = "∞";
                    CanvasController.CurrentHarpoonTMP.color = Color.red;
                    CanvasController.CurrentHarpoonTMP2.color = Color.red;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentHarpoonTMP.color = Color.white;
                    CanvasController.CurrentHarpoonTMP2.color = Color.white;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.white;
                }
                break;
        }
    }

    /// <summary>
    /// With no gunpowder in stock it only shows the localized notice and returns, so the flag
    /// cannot be switched at zero.
    /// </summary>
    public void GunpowderVoid()
    {
        if (CanvasController.DatabaseController.Gunpowder <= 0)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoGunpowder"));
            return;
        }
        // The flag is mirrored into CanvasController and saved as 1 or 0, so
        // GunpowderVoidPlayerPrefs can restore it later.
        isGunpowder = !isGunpowder;
        CanvasController.isGunpowder = isGunpowder;
        PlayerPrefs.SetInt("Gunpowder" , isGunpowder ? 1 : 0);
        CanvasController.GunpowderActivatorDeactivator("PrivateKeyForFunction" , isGunpowder , (int) CanvasController.DatabaseController.Gunpowder);
    }

    /// <summary>
    /// Restores the saved gunpowder choice instead of toggling it; PlayerPrefs.GetInt gives 0 for a
    /// missing key, so with nothing saved gunpowder starts off.
    /// </summary>
    public void GunpowderVoidPlayerPrefs()
    {
        // The same zero-stock guard as GunpowderVoid applies here, leaving both flags untouched
        // when stock is empty.
        if (CanvasController.DatabaseController.Gunpowder <= 0)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoGunpowder"));
            return;
        }
        int playerPrefsValue = PlayerPrefs.GetInt("Gunpowder");
        CanvasController.isGunpowder = (playerPrefsValue == 1);
        isGunpowder = (playerPrefsValue == 1);
        CanvasController.GunpowderActivatorDeactivator("PrivateKeyForFunction" , isGunpowder , (int) CanvasController.DatabaseController.Gunpowder);
    }

    /// <summary>
    /// Armor counterpart of GunpowderVoid, saved under the Armor key; TakeDamageRpc calls it to
    /// switch armor off when the last piece is spent.
    /// </summary>
    public void ArmorVoid()
    {
        if (CanvasController.DatabaseController.Armor <= 0)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoArmor"));
            return;
        }
        isArmor = !isArmor; 
        CanvasController.isArmor = isArmor;
        PlayerPrefs.SetInt("Armor" , isArmor ? 1 : 0);
        CanvasController.ArmorActivatorDeactivator("PrivateKeyForFunction" , isArmor , (int) CanvasController.DatabaseController.Armor);
    }

    /// <summary>
    /// Armor counterpart of GunpowderVoidPlayerPrefs: reads the saved 1 or 0 rather than toggling,
    /// behind the same zero-stock guard.
    /// </summary>
    public void ArmorVoidPlayerPrefs()
    {
        if (CanvasController.DatabaseController.Armor <= 0)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoArmor"));
            return;
        }
        int playerPrefsValue = PlayerPrefs.GetInt("Armor");
        CanvasController.isArmor = (playerPrefsValue == 1);
        isArmor = (playerPrefsValue == 1);
        CanvasController.ArmorActivatorDeactivator("PrivateKeyForFunction" , isArmor , (int) CanvasController.DatabaseController.Armor);
    }

    /// <summary>
    /// Pulls the selected cannon and harpoon names from CanvasController, refreshes their
    /// current-ammo labels with the same ∞ rule as ChangeHarpoon, and then rewrites every per-type
    /// count label on both the desktop and Android layouts.
    /// </summary>
    public void CannonHarpoonSetter()
    {
        Cannon = CanvasController.Cannon;
        Harpoon = CanvasController.Harpoon;
        
        // A cannon name without a case here leaves the current-cannon labels as they were; the
        // count labels at the end are still refreshed.
        switch (Cannon)
        {
            case "Hollowball":
                CanvasController.CannonValueTMP.text = CanvasController.DatabaseController.Hollowball.ToString();
                CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Hollowball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Hollowball.ToString();
                // At 1000000 or more the three current-cannon labels show a red ∞, and below that
                // they go white.
                if (CanvasController.DatabaseController.Hollowball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = Color.red;
                    CanvasController.CurrentCannonTMP2.color = Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentCannonTMP.color = Color.white;
                    CanvasController.CurrentCannonTMP2.color = Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                }
                break;
            
            // The remaining cannon cases repeat the Hollowball rule, each reading its own count
            // from DatabaseController.
            case "Eliteball":
                CanvasController.CannonValueTMP.text = CanvasController.DatabaseController.Eliteball.ToString();
                CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Eliteball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Eliteball.ToString();
                if (CanvasController.DatabaseController.Eliteball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = Color.red;
                    CanvasController.CurrentCannonTMP2.color = Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentCannonTMP.color = Color.white;
                    CanvasController.CurrentCannonTMP2.color = Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                }
                break;

            case "Healball":
                CanvasController.CannonValueTMP.text = CanvasController.DatabaseController.Healball.ToString();
                CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Healball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Healball.ToString();
                if (CanvasController.DatabaseController.Healball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = Color.red;
                    CanvasController.CurrentCannonTMP2.color = Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentCannonTMP.color = Color.white;
                    CanvasController.CurrentCannonTMP2.color = Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                }
                break;

            case "Fireworkball":
                CanvasController.CannonValueTMP.text = CanvasController.DatabaseController.Fireworkball.ToString();
                CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Fireworkball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Fireworkball.ToString();
                if (CanvasController.DatabaseController.Fireworkball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = Color.red;
                    CanvasController.CurrentCannonTMP2.color = Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentCannonTMP.color = Color.white;
                    CanvasController.CurrentCannonTMP2.color = Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                }
                break;

            case "Snowball":
                CanvasController.CannonValueTMP.text = CanvasController.DatabaseController.Snowball.ToString();
                CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Snowball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Snowball.ToString();
                if (CanvasController.DatabaseController.Snowball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = Color.red;
                    CanvasController.CurrentCannonTMP2.color = Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentCannonTMP.color = Color.white;
                    CanvasController.CurrentCannonTMP2.color = Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                }
                break;
        }

        // Harpoon labels follow the same logic as ChangeHarpoon, without its key check.
        switch (Harpoon)
        {
            case "Woodharpoon":
                CanvasController.HarpoonValueTMP.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                if (CanvasController.DatabaseController.Woodharpoon >= 1000000)
                {
                    CanvasController.CurrentHarpoonTMP.text = "∞";
                    CanvasController.CurrentHarpoonTMP2.text = "∞";
                    CanvasController.CurrentHarpoonTMPAndroid.text = "∞";
                    CanvasController.CurrentHarpoonTMP.color = Color.red;
                    CanvasController.CurrentHarpoonTMP2.color = Color.red;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentHarpoonTMP.color = Color.white;
                    CanvasController.CurrentHarpoonTMP2.color = Color.white;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.white;
                }
                break;
            
            case "Eliteharpoon":
                CanvasController.HarpoonValueTMP.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                if (CanvasController.DatabaseController.Eliteharpoon >= 1000000)
                {
                    CanvasController.CurrentHarpoonTMP.text = "∞";
                    CanvasController.CurrentHarpoonTMP2.text = "∞";
                    CanvasController.CurrentHarpoonTMPAndroid.text = "∞";
                    CanvasController.CurrentHarpoonTMP.color = Color.red;
                    CanvasController.CurrentHarpoonTMP2.color = Color.red;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.red;
                }
                else
                {
                    CanvasController.CurrentHarpoonTMP.color = Color.white;
                    CanvasController.CurrentHarpoonTMP2.color = Color.white;
                    CanvasController.CurrentHarpoonTMPAndroid.color = Color.white;
                }
                break;
        }

        // Count labels for all seven ammo types are written whatever is selected, so every ammo
        // panel on both layouts matches the stored counts.
        CanvasController.HollowballCountTMP.text = CanvasController.DatabaseController.Hollowball.ToString();
        CanvasController.EliteballCountTMP.text = CanvasController.DatabaseController.Eliteball.ToString();
        CanvasController.HealballCountTMP.text = CanvasController.DatabaseController.Healball.ToString();
        CanvasController.FireworkballCountTMP.text = CanvasController.DatabaseController.Fireworkball.ToString();
        CanvasController.SnowballCountTMP.text = CanvasController.DatabaseController.Snowball.ToString();
        CanvasController.WoodharpoonCountTMP.text = CanvasController.DatabaseController.Woodharpoon.ToString();
        CanvasController.EliteharpoonCountTMP.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
        CanvasController.HollowballCountTMPAndroid.text = CanvasController.DatabaseController.Hollowball.ToString();
        CanvasController.EliteballCountTMPAndroid.text = CanvasController.DatabaseController.Eliteball.ToString();
        CanvasController.FireworkballCountTMPAndroid.text = CanvasController.DatabaseController.Fireworkball.ToString();
        CanvasController.HealballCountTMPAndroid.text = CanvasController.DatabaseController.Healball.ToString();
        CanvasController.SnowballCountTMPAndroid.text = CanvasController.DatabaseController.Snowball.ToString();
        CanvasController.WoodharpoonCountTMPAndroid.text = CanvasController.DatabaseController.Woodharpoon.ToString();
        CanvasController.EliteharpoonCountTMPAndroid.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
    }

    /// <summary>
    /// A null object or a tag outside the seven handled ones leaves Target and TargetType
    /// unchanged. Fields for other target kinds are not cleared, so only those matching TargetType
    /// describe the current target.
    /// </summary>
    public void SetTargetComponents(GameObject go)
    {
        if (go == null) { return; }
        
        switch (go.transform.tag)
        {
            // Enemy-tagged objects are read as players through their Player and AttackSystem
            // components, which SeizeVoid and PrizeDisplay use later.
            case "Enemy":
                
                TargetType = 0;
                Target = go;
                
                TargetPlayer = Target.GetComponent<Player>();
                TargetAttackSystem = Target.GetComponent<AttackSystem>();
                break;
            
            case "Npc":
                TargetType = 1;
                Target = go;
                
                TargetNpcController = Target.GetComponent<NpcController>();
                // NPC, monster and admiral-type targets all expose their data through the same
                // TargetNpcData field, which PrizeDisplay reads for the name and quest id.
                TargetNpcData = TargetNpcController.NpcData;
                break;
            
            case "Monster":
                TargetType = 2;
                Target = go;
                
                TargetMonsterController = Target.GetComponent<MonsterController>();
                TargetNpcData = TargetMonsterController.NpcData;
                break;
            
            case "Admiral":
                TargetType = 3;
                Target = go;
                TargetAdmiralController = Target.GetComponent<AdmiralController>();
                TargetNpcData = TargetAdmiralController.NpcData;
                break;
            
            case "Tower":
                TargetType = 4;
                Target = go;
                // Towers have no NpcData, so TargetNpcData keeps whatever the previous target left
                // in it.
                TargetTowerController = Target.GetComponent<TowerController>();
                break;
            
            // Both event tags use the AdmiralController and share TargetType 6, so later code
            // treats them alike.
            case "EventNpc":
                TargetType = 6;
                Target = go;
                TargetAdmiralController = Target.GetComponent<AdmiralController>();
                TargetNpcData = TargetAdmiralController.NpcData;
                break;
            
            case "EventAdmiral":
                TargetType = 6;
                Target = go;
                TargetAdmiralController = Target.GetComponent<AdmiralController>();
                TargetNpcData = TargetAdmiralController.NpcData;
                break;
        }
    }

    /// <summary>
    /// Client side of seizing: it checks the conditions that the server checks again in
    /// SeizeVoidCMD, blocks repeat clicks through the button's interactable state, and refuses a
    /// player already in the local seized list before asking the server to proceed.
    /// </summary>
    public void SeizeVoid(string key)
    {
        if (key != "PrivateKeyForFunction") { return; }

        if (Target != null && TargetType == 0)
        {
            // The target must be a living player within 0.03 world units of this ship, and this
            // ship must be alive too.
            if (TargetPlayer != null && TargetPlayer.Hp > 0 && Player.Hp > 0 && Vector2.Distance(transform.position , Target.transform.position) < 0.03f)
            {
                // Seizing needs the target at a third of full HP or less; e.g. FullHp 900 allows
                // it at Hp 300 and below.
                if (TargetPlayer.Hp <= TargetPlayer.FullHp / 3)
                {
                    // Disabling the button first turns any second click during the request into a
                    // no-op.
                    if (!CanvasController.SeizeButton.interactable) { return; }
                    CanvasController.SeizeButton.interactable = false;
                    CanvasController.SeizeColor2();
                    
                    // DailySeizedPlayers holds ids each followed by '/', so splitting yields the
                    // ids plus a trailing empty entry.
                    string[] dailySeizedPlayers = CanvasController.DatabaseController.DailySeizedPlayers.Split('/');
                    int checkIsPlayerSeized = 0;
                    foreach (string PlayerId in dailySeizedPlayers) {
                        if (PlayerId == TargetPlayer.Id.ToString()) { checkIsPlayerSeized++; }
                    }
                    // A match means this player is already in the list, so the button is
                    // re-enabled at once and nothing is sent.
                    if (checkIsPlayerSeized >= 1)
                    {
                        CanvasController.KillInfoTextWriter("You can seize only 1 time in a day!");
                        CanvasController.SeizeButton.interactable = true;
                        CanvasController.SeizeColor1();
                    }
                    else
                    {
                        // The id is recorded and saved before the server answers, so the attempt
                        // counts locally even if the server refuses it.
                        CanvasController.DatabaseController.DailySeizedPlayers += TargetPlayer.Id.ToString() + "/";
                        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.DailySeizedPlayers, "DailySeizedPlayers", "PrivateUpdate");

                        // The button comes back after 2.5 seconds through SeizeInvoke, whatever
                        // the server answers.
                        Invoke("SeizeInvoke", 2.5f);
                        SeizeVoidCMD(gameObject , Target);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores the seize button and its colour after the delay set in SeizeVoid.
    /// </summary>
    void SeizeInvoke()
    {
        CanvasController.SeizeButton.interactable = true;
        CanvasController.SeizeColor1();
    }

    // The server's time of the last repair tick it took: a tick comes each 4 seconds and heals one repair at most.
    private float _serverLastRepairTime = -99f;

    /// <summary>
    /// Server check on a client-reported repair: the new HP must lie in 0..FullHp, rise at most
    /// VipRepairAmount above the current Hp, and come at least 3.4 seconds (4 × 0.85) after the
    /// last accepted one. E.g. with the last repair accepted at 10.0, a call at 13.0 is dropped and
    /// one at 13.4 passes; the -99 start lets the first call through.
    /// </summary>
    [Command]
    private void RepairServer(GameObject player , int newHp)
    {
        // The HP written always belongs to this object's own Player component, whatever object the
        // client names.
        Player self = gameObject.GetComponent<Player>();
        if (self == null || newHp < 0 || newHp > self.FullHp) { return; }
        if (newHp > self.Hp + VipRepairAmount || Time.time < _serverLastRepairTime + 4f * 0.85f) { return; }
        _serverLastRepairTime = Time.time;
        self.NetworkHp = newHp;
    }
}
