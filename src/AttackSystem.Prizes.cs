/*
 * Client-side prize and seize handling plus its server relays. PrizeDisplay runs on the killer's
 * client after a sinking: it reports the kill using the TargetType and target fields set earlier
 * by SetTargetComponents, updates kill counters and daily lists, raises the prize values by a gate
 * bonus and hands them to DatabaseController.SwitchCaseUpdate. The seize runs as a chain:
 * SeizeVoidCMD on the server validates and records it, then the target's client pays out a tenth
 * of its gold through SeizeVoidSendTargetGoldToServer. The server forwards that amount to the
 * seizer's client in SeizeVoidGetGold, or reports that there is no gold through the Failed pair.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public partial class AttackSystem : NetworkBehaviour
{

    /// <summary>
    /// Sent only to the killer's connection; it reads this instance's TargetType and target
    /// references rather than anything in the message, so they must still describe the sunk target.
    /// </summary>
    [TargetRpc]
    public void PrizeDisplay(NetworkConnectionToClient conn, List<string> PrizeKeys, List<int> PrizeValues)
    {
   
        // Looks the controller up by object name when the field is not set yet.
        if (CanvasController == null)
        {
            CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>(); 
        }
        // Firing stops after a kill unless auto-fire is enabled in settings.
        if (!CanvasController.SettingsAutoFire_bool)
        {
            _shooting = false;
        }
        Target = null;
        CanvasController._lastDamageInfoTime = System.DateTime.UtcNow.AddMinutes(-1);
        
        int level = CanvasController.QuestController.CalculateLevel();
        
        
        if (TargetType == 0)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSank", TargetPlayer.Name));
          
            // Counts earlier kills of this player in DailyKilledPlayers by comparing trimmed ids;
            // e.g. "7/7/" splits into 7, 7 and an empty entry, giving 2.
            int karsihedefdi = 0;
            string[] arr = CanvasController.DatabaseController.DailyKilledPlayers.Split('/');
            foreach (var t in arr)
            {
                if (t.Trim()==TargetPlayer.Id.ToString().Trim())
                {
                    karsihedefdi += 1;
                    
                }
            }
            // From the third kill of the same player on, only the times message shows and no Bp is
            // given, and the count+1 shown includes this kill; the first two kills give 2 Bp each.
            if (karsihedefdi>=2)
            {
                
                CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSankTimes",TargetPlayer.Name,(karsihedefdi+1).ToString()));
                
            }
            else
            {
                CanvasController.DatabaseController.Bp += 2;
                CanvasController.KillInfoTextWriter(CanvasController.Localize("YouWonBp",2.ToString()));
                
                
                CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Bp, 
                    "Bp", "PrivateUpdate");
            }
            // The kill is appended and saved even when no Bp was given, so the count for that
            // player keeps growing.
            CanvasController.DatabaseController.KilledPlayer += 1;
            CanvasController.DatabaseController.DailyKilledPlayers += TargetPlayer.Id.ToString()+ "/";

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.DailyKilledPlayers, 
                "DailyKilledPlayers", "PrivateUpdate");

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.KilledPlayer, 
                "KilledPlayer", "PrivateUpdate");
        }
        else if(TargetType == 1 || TargetType==5)
        {
            // NPC kills (types 1 and 5) and monster kills both raise KilledNpc and advance quests
            // by the NPC id.
            CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSank",TargetNpcData.NpcName));
            
            CanvasController.DatabaseController.KilledNpc += 1;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.KilledNpc,
                "KilledNpc", "PrivateUpdate");  
            CanvasController.QuestController.UpdateQuestsWithNpcId(TargetNpcData.NpcId);
        }
        else if (TargetType == 2)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSank",TargetNpcData.NpcName));
            
            CanvasController.DatabaseController.KilledNpc += 1;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.KilledNpc,
                "KilledNpc", "PrivateUpdate");   
            CanvasController.QuestController.UpdateQuestsWithNpcId(TargetNpcData.NpcId);
        }
        else if (TargetType == 3 || TargetType==6)
        {
            // Admiral and event kills only show the message here; the prize values below still
            // apply.
            CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSank",TargetNpcData.NpcName));
        }
        else if (TargetType==4)
        {

            
            // After a tower kill the reticle is hidden on the pending target, and that reference
            // is cleared.
            if (NewTarget != null)
            {
                SetTargetReticleVisual(NewTarget, false);

                NewTarget = null;
            }
            
            if (Target != null)
            {
                SetTargetReticleVisual(Target, false);

                Target = null;
            }


        }

        bool NearGateBool = false;
        bool ClosestGateBool = false;
        int NearGateMulti = 0;
        
        // Gate bonus at level 5 and up: island maps tagged with the player's fleet are counted,
        // one gives +3% on each prize and two or more give +5%, truncated to int. E.g. 150 with
        // +3% becomes 150 + (int)4.5 = 154.
        if (level >=5)
        {
            int NearGates=0;
            bool isInMap = false;
            foreach (var islandMap in CanvasController.IslandController.IslandMaps)
            {
                if (islandMap.Tag==CanvasController.DatabaseController.Fleet)
                {
                    if (CanvasController.DatabaseController.Map == islandMap.Map)
                    {
                        isInMap = true;
                    }    
                    NearGates += 1;
                }

                             
            }
  
            if (NearGates==1)
            {
                NearGateMulti = 3;
                for (int i = 0; i < PrizeValues.Count; i++)
                {
                    PrizeValues[i] += (int) (PrizeValues[i] * 0.03f);
                }
            }
            else if (NearGates>=2)
            {
                NearGateMulti = 5;
                for (int i = 0; i < PrizeValues.Count; i++)
                {
                    PrizeValues[i] += (int) (PrizeValues[i] * 0.05f);
                }
            }


            // If the player is on none of those maps, the multiplier passed on becomes 0 but the
            // raised values stay; with no fleet map at all NearGates is 0 and nothing changes.
            if (!isInMap)
            {
                NearGateMulti = 0;
            }

            if (NearGateMulti != 0 )
            {
                NearGateBool = true;
            }
           
            
        }
        else
        {

            // Below level 5 every prize gets +5% and the multiplier 5, but NearGateBool stays
            // false.
            NearGateMulti = 5;
            for (int i = 0; i < PrizeValues.Count; i++)
            {
                PrizeValues[i] += (int) (PrizeValues[i] * 0.05f);
            }
               ClosestGateBool = true;
        }
        // Whichever branch ran, ClosestGateBool reaches SwitchCaseUpdate as false.
        ClosestGateBool = false;

        if (PrizeKeys != null && PrizeValues != null)
        {

            // Prizes are applied through the local player's DatabaseController, on the client
            // where this RPC lands.
            NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>().CanvasController.DatabaseController
                .SwitchCaseUpdate(PrizeKeys, PrizeValues, true, NearGateMulti, NearGateBool, ClosestGateBool);    
        }
        
    }

    /// <summary>
    /// Applies admiral prizes exactly as sent, with no gate bonus and no message.
    /// </summary>
    [TargetRpc]
    public void GetAdmiralPrize(NetworkConnectionToClient conn, List<string> PrizeKeys, List<int> PrizeValues)
    {
        
     
        NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>().CanvasController.DatabaseController
            .SwitchCaseUpdate(PrizeKeys, PrizeValues, true);  

    }

    /// <summary>
    /// Same as GetAdmiralPrize, but it also announces the sinking under the given name.
    /// </summary>
    [TargetRpc]
    public void GetAdmiralLastHitPrize(NetworkConnectionToClient conn, List<string> PrizeKeys, List<int> PrizeValues,string npcname)
    {
        
        CanvasController.KillInfoTextWriter(CanvasController.Localize("YouSank",npcname));
        NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>().CanvasController.DatabaseController
            .SwitchCaseUpdate(PrizeKeys, PrizeValues, true);   
    }

    
    // Who seized whom on which day, as the server saw it: "seizerId/targetId/yyyy-MM-dd".
    static readonly HashSet<string> ServerSeizes = new HashSet<string>();

    [Command]
    void SeizeVoidCMD(GameObject player, GameObject target)
    {
            // The server holds the seize to the client's rules: its own ship, a near player alive at a third of his HP or less, once a day.
            Player self = gameObject.GetComponent<Player>(), targetPlayer = target != null ? target.GetComponent<Player>() : null;
            if (player != gameObject || targetPlayer == null || self.Hp <= 0 || targetPlayer.Hp <= 0 || targetPlayer.Hp > targetPlayer.FullHp / 3
                || Vector2.Distance(transform.position, target.transform.position) >= 0.03f) { return; }
            // HashSet.Add returns false when the key is present, so a second seize of the same
            // target by the same seizer within one UTC day stops here, and the next UTC date makes
            // a new key. The set is static and shared by every instance on the server.
            if (!ServerSeizes.Add(self.Id + "/" + targetPlayer.Id + "/" + DateTime.UtcNow.ToString("yyyy-MM-dd"))) { return; }
            // The payout step runs on the target's client, reached through the target's own
            // connection.
            SeizeVoidGetTargetGold(target.GetComponent<NetworkIdentity>().connectionToClient, player);
    }
    
    [TargetRpc]
    void SeizeVoidGetTargetGold(NetworkConnectionToClient conn, GameObject player)
    {
        // Runs on the seized player's client and reads that player's own stored gold.
        long playerGold = NetworkClient.localPlayer.gameObject.GetComponent<Player>().CanvasController.DatabaseController.Gold;

        // More than 10 gold gives up a tenth by integer division, e.g. 1234 becomes 123; with 10
        // or less the failure is sent back instead.
        if (playerGold>10)
        {

           playerGold /= 10;
            // The amount goes back through the local player's own AttackSystem, the object this
            // client owns and can send commands from.
            var aSys = NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>();
            aSys.SeizeVoidSendTargetGoldToServer(player, playerGold);
                aSys.CanvasController.KillInfoTextWriter(String.Format("{0} " + "seized" + " {1} gold from you.", player.GetComponent<Player>().Name ,playerGold));


                // The target deducts and saves the loss locally after sending the amount on.
                aSys.CanvasController.DatabaseController.Gold -= playerGold;
                aSys.CanvasController.DatabaseController.UpdateValue(ref aSys.CanvasController.DatabaseController.Gold,
                    "Gold", "PrivateUpdate");    
              
        }
        else
        {
            SeizeVoidFailedCMD(player);
        }
      
    }
    
    /// <summary>
    /// Server relay: forwards the amount unchanged to the seizer's connection.
    /// </summary>
    [Command]
    void SeizeVoidSendTargetGoldToServer(GameObject player, long gold)
    {
        SeizeVoidGetGold(player.GetComponent<NetworkIdentity>().connectionToClient, gold);
    }
    
    [TargetRpc]
    void SeizeVoidGetGold(NetworkConnectionToClient conn, long gold)
    {
        // Runs on the seizer's client: it adds and saves the gold, naming the loser from the local
        // AttackSystem's TargetPlayer.
        var dbc = NetworkClient.localPlayer.gameObject.GetComponent<Player>().CanvasController.DatabaseController;
        dbc.Gold += gold;
        dbc.UpdateValue(ref dbc.Gold,
            "Gold", "PrivateUpdate");
        dbc.CanvasController.KillInfoTextWriter(String.Format("You " +"seized" +" {0} gold from the" + " {1}.", gold,
            NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>().TargetPlayer.Name  )); 
            
    }

    /// <summary>
    /// Server relay of the no-gold case to the seizer's connection.
    /// </summary>
    [Command]
    void SeizeVoidFailedCMD(GameObject player)
    {
        SeizeVoidFailedRPC(player.GetComponent<NetworkIdentity>().connectionToClient);
    }
    
    [TargetRpc]
    void SeizeVoidFailedRPC(NetworkConnectionToClient conn)
    {
        // Shown on the seizer's client when the target had 10 gold or less.
        NetworkClient.localPlayer.gameObject.GetComponent<Player>().CanvasController.DatabaseController.CanvasController.KillInfoTextWriter("The enemy doesn't have gold!"); 
    }
    
}
