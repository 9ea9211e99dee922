/*
 * Server-side resolution of cannon and rocket shots and the client RPCs around it. A client sends
 * FireControl or RocketControl, and the server keeps the shot only if the sender is this object
 * and the target lies within the capped range. It then clamps lethal damage to the target's
 * remaining HP, applies it through the target's controller or TakeDamageServer, and broadcasts
 * FireControlRpc or RocketControlRpc so clients continue the hit. Out-of-range shots get
 * FireFailed or RocketFailed, which snap positions to the server's and start a short cooldown.
 * TakeDamageRpc is the hit player's side: it updates the damage panel, resets repair timing,
 * spends armor and stores the new HP.
 */
using Mirror;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static DatabaseController;

public partial class AttackSystem : NetworkBehaviour
{
    #region Abilities





    #region TakeDamage
    /// <summary>
    /// Runs on the hit player's client, and all work is done on the local player's components
    /// rather than on this instance.
    /// </summary>
    [TargetRpc]
    public void TakeDamageRpc(NetworkConnectionToClient conn, GameObject Shooter, int damage)
    {
        // Get Player Localy from for client.
        Player _Player = NetworkClient.localPlayer.GetComponent<Player>();

        // Any pending quit or raid-transition flags are cleared when damage arrives.
        _Player.CanvasController.isQuitting = false;
        _Player.CanvasController.isEnteringRaid = false;
        _Player.CanvasController.isExittingRaid = false;

        // Get Attackers Player
        Player PC = Shooter.GetComponent<Player>();
        // The shooter is checked as player first, then NPC, admiral and tower; the first component
        // found decides the damage-panel entry.
        NpcController NPC = Shooter.GetComponent<NpcController>();
        AdmiralController Admiral = Shooter.GetComponent<AdmiralController>();
        TowerController TC = Shooter.GetComponent<TowerController>();
        // If it has Armor
        if (_Player.GetComponent<AttackSystem>().isArmor == true)
        {
            // Save armor and refresh its counters
            _Player.CanvasController.DatabaseController.UpdateValue(ref _Player.CanvasController.DatabaseController.Armor, "Armor", "PrivateUpdate");
            _Player.CanvasController.ArmorCountTMP.text = _Player.CanvasController.DatabaseController.Armor.ToString();
            _Player.CanvasController.ArmorCountTMPAndroid.text = _Player.CanvasController.DatabaseController.Armor.ToString();
        }
        
        if (PC != null)
        {
            _Player.CanvasController.DamageInfo2(GetTargetSprite(Shooter), PC.Name, PC.Hp, PC.FullHp, Shooter);
            // Only player shots with positive damage delay repair, while hits from NPCs, admirals
            // and towers delay it even at 0 damage; each sets the repair timer to 8 and the start
            // cooldown to 5 and stops a running repair.
            if (damage > 0)
            {
                _Player.CanvasController.PAttackSystemC._repairTimer = 8f;
                _Player.CanvasController.PAttackSystemC.RepairStartCooldown = 5f;
                _Player.CanvasController.PAttackSystemC._isRepairing = false;
            }
        }
        else if (NPC != null)
        {
            _Player.CanvasController.DamageInfo2(GetTargetSprite(Shooter), NPC.Name, NPC.Hp, NPC.FullHp, Shooter);
            _Player.CanvasController.PAttackSystemC._repairTimer = 8f;
            _Player.CanvasController.PAttackSystemC.RepairStartCooldown = 5f;
            _Player.CanvasController.PAttackSystemC._isRepairing = false;
        }
        else if (Admiral != null)
        {
            _Player.CanvasController.DamageInfo2(GetTargetSprite(Shooter), Admiral.Name, Admiral.Hp, Admiral.FullHp, Shooter);
            _Player.CanvasController.PAttackSystemC._repairTimer = 8f;
            _Player.CanvasController.PAttackSystemC.RepairStartCooldown = 5f;
            _Player.CanvasController.PAttackSystemC._isRepairing = false;
        }
        else if (TC != null)
        {
            // Towers use their own sprite and a name built from the island tag and number, e.g.
            // "[X] Tower - 2".
            _Player.CanvasController.DamageInfo2(Shooter.GetComponent<TowerController>().TowerDamageInfoSprite, "[" + TC.NetworkIslandMap.Tag + "] Tower - " + TC.Number, TC.Hp, TC.FullHp, Shooter, true);
            _Player.CanvasController.PAttackSystemC._repairTimer = 8f;
            _Player.CanvasController.PAttackSystemC.RepairStartCooldown = 5f;
            _Player.CanvasController.PAttackSystemC._isRepairing = false;
        }

        if (_Player.CanvasController.PAttackSystemC.isArmor == true)
        {
            // With 1 armor or less, ArmorVoid runs while Armor is still 1, so its zero check
            // passes and armor toggles off, and only then is the count set to 0; otherwise each
            // hit spends one piece.
            if (_Player.CanvasController.DatabaseController.Armor <= 1)
            {

                _Player.CanvasController.PAttackSystemC.ArmorVoid();
                _Player.CanvasController.DatabaseController.Armor = 0;
            }
            else
            {
                _Player.CanvasController.DatabaseController.Armor--;
            }

            _Player.CanvasController.DatabaseController.UpdateValue(ref _Player.CanvasController.DatabaseController.Armor, "Armor", "PrivateUpdate");
        }

        // The new HP is the player's current Hp minus the damage, stored through
        // DatabaseController.
        _Player.CanvasController.DatabaseController.Hp = (int)_Player.Hp - damage;
        _Player.CanvasController.DatabaseController.UpdateValue(ref _Player.CanvasController.DatabaseController.Hp, "Hp", "PrivateUpdate");
    }
    #endregion



    #endregion





    #region Cannons

    #region Cannon

    /// <summary>
    /// Command sent by the firing client with its own damage, crit flag and range; Player must be
    /// this object, and TargetType here is the client's parameter, not the field.
    /// </summary>
    [Command]
    public void FireControl(GameObject Player, GameObject Target, int Damage, int TargetType, bool isGunpowder, bool isCrit, float dist, int cannon_type)
    {
        // Only the ship's own client fires it, and no cannon reaches farther than the longest one (CalculateShootableDistance).
        if (Player != gameObject) return;
        // Range is capped at 0.115 (0.1 + 0.015): a requested 0.5 becomes 0.115, while 0.08 stays
        // 0.08.
        dist = Mathf.Min(dist, 0.1f + 0.015f);
        
        // Both branches run the same switch, and TargetType 2 only selects which copy runs.
        if (TargetType == 2)
        {
            
            // The target must be strictly closer than dist; at exactly dist the shot fails.
            if (Vector2.Distance(Player.transform.position, Target.transform.position) < dist - 0.00f) 
            {

            switch (TargetType) {

                case 0:
                        // A dead target ends the call with no RPC and no failure notice.
                        if (Target.GetComponent<Player>().Hp <= 0) {
                            return;
                        }
                        else if (Target.GetComponent<Player>().Hp - Damage <= 0) {
                            Damage = Target.GetComponent<Player>().Hp;
                            TakeDamageServer(Target, Player, 0);

                            // Player targets pass their own armor flag on to clients, while every
                            // other kind passes false.
                            FireControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target, isCrit, cannon_type);
                        } else {
                            TakeDamageServer(Target, Player, Damage);

                            FireControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    
                    case 1:
                    case 5:
                        // Types 1 and 5 both resolve to NpcController.
                        NpcController npcS = Target.GetComponent<NpcController>();

                        if (npcS.Hp <= 0) {
                            return;
                        }
                        else if (npcS.Hp - Damage <= 0) {
                            Damage = npcS.Hp;
                            // Non-player targets take damage through their own controller's
                            // TakeDamage, which also receives the shooter.
                            npcS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            npcS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 2:
                        MonsterController monsterS = Target.GetComponent<MonsterController>();

                        if (monsterS.Hp <= 0) {
                            return;
                        }
                        else if (monsterS.Hp - Damage <= 0) {
                            Damage = monsterS.Hp;
                            monsterS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            monsterS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 3:
                        AdmiralController AdmiralS = Target.GetComponent<AdmiralController>();

                        if (AdmiralS.Hp <= 0) {
                            return;
                        }
                        else if (AdmiralS.Hp - Damage <= 0) {
                            Damage = AdmiralS.Hp;
                            AdmiralS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            AdmiralS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 4:
                        TowerController TowterS = Target.GetComponent<TowerController>();

                        if (TowterS.Hp <= 0) {
                            return;
                        }
                        else if (TowterS.Hp - Damage <= 0) {
                            Damage = TowterS.Hp;
                            TowterS.TakeDamage(Player, Damage);
                            
                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            TowterS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 6:
                        AdmiralController objectiveS = Target.GetComponent<AdmiralController>();

                        if (objectiveS.Hp <= 0) {
                            return;
                        }
                        else if (objectiveS.Hp - Damage <= 0) {
                            Damage = objectiveS.Hp;
                            objectiveS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            objectiveS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    // Unknown types are dropped silently, with neither damage nor RPC.
                    default:
                        break;
                }
            }
            else
            {
                // Out of range: only the shooter is told, and it receives the server's positions
                // of both objects.
                FireFailed(Player.GetComponent<NetworkIdentity>().connectionToClient, Target, new Vector2(Target.transform.position.x, Target.transform.position.y), new Vector2(Player.transform.position.x, Player.transform.position.y)); // Server out of shooting range is returing fail.
            }
        }
        else
        {
            // Same range test and per-type handling as the TargetType 2 branch above.
            if (Vector2.Distance(Player.transform.position, Target.transform.position) < dist - 0.00f) 
            {
                switch (TargetType) {
                    case 0:
                        if (Target.GetComponent<Player>().Hp <= 0) {
                            return;
                        }
                        else if (Target.GetComponent<Player>().Hp - Damage <= 0) {
                            Damage = Target.GetComponent<Player>().Hp;
                            // As above, a lethal shot on a player passes 0 to TakeDamageServer and
                            // broadcasts the clamped damage.
                            TakeDamageServer(Target, Player, 0);

                            FireControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target, isCrit, cannon_type);
                        } else {
                            TakeDamageServer(Target, Player, Damage);

                            FireControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    
                case 1:
                case 5:
                    NpcController npcS = Target.GetComponent<NpcController>();

                    if (npcS.Hp <= 0) {
                        return;
                    }
                    else if (npcS.Hp - Damage <= 0) {
                        // Damage is clamped to the NPC's remaining HP before it is applied and
                        // broadcast.
                        Damage = npcS.Hp;
                        npcS.TakeDamage(Player, Damage);

                        FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                    }
                    else
                    {
                        npcS.TakeDamage(Player, Damage);

                        FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                    }
                    break;
                    case 2:
                        MonsterController monsterS = Target.GetComponent<MonsterController>();

                        if (monsterS.Hp <= 0) {
                            return;
                        }
                        else if (monsterS.Hp - Damage <= 0) {
                            Damage = monsterS.Hp;
                            monsterS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            monsterS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 3:
                        AdmiralController AdmiralS = Target.GetComponent<AdmiralController>();

                        if (AdmiralS.Hp <= 0) {
                            return;
                        }
                        else if (AdmiralS.Hp - Damage <= 0) {
                            Damage = AdmiralS.Hp;
                            AdmiralS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            AdmiralS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 4:
                        TowerController TowerS = Target.GetComponent<TowerController>();

                        if (TowerS.Hp <= 0) {
                            return;
                        }
                        else if (TowerS.Hp - Damage <= 0) {
                            // Tower damage is clamped to the remaining HP in the same way as for
                            // the other kinds.
                            Damage = TowerS.Hp;
                            TowerS.TakeDamage(Player, Damage);
                            
                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            TowerS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    case 6:
                        AdmiralController objectiveS = Target.GetComponent<AdmiralController>();

                        if (objectiveS.Hp <= 0) {
                            return;
                        }
                        else if (objectiveS.Hp - Damage <= 0) {
                            Damage = objectiveS.Hp;
                            objectiveS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        else
                        {
                            objectiveS.TakeDamage(Player, Damage);

                            FireControlRpc(Player, isGunpowder, false, Damage, TargetType, Target, isCrit, cannon_type);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Rejection path of this branch; it sends the same data as the one above.
                FireFailed(Player.GetComponent<NetworkIdentity>().connectionToClient, Target, new Vector2(Target.transform.position.x, Target.transform.position.y), new Vector2(Player.transform.position.x, Player.transform.position.y)); // Server out of shooting range is returing fail.
            }
        }
    }
    /// <summary>
    /// Runs on the shooter's client after a rejected shot. The target snaps to the server position
    /// only when it has an AILerp, and the own ship snaps only when it is more than 0.22 away, so
    /// small drift is left alone.
    /// </summary>
    [TargetRpc]
    public void FireFailed(NetworkConnectionToClient conn, GameObject g, Vector2 pos, Vector2 serverPlayerPos)
    {
        // Set target position
        if (g != null)
        {
            Vector3 correctedPosition = new Vector3(pos.x, pos.y, 0);
            
            AILerp monsterAILerp = g.GetComponent<AILerp>();
            if (monsterAILerp != null)
            {
                monsterAILerp.Teleport(correctedPosition);
            }
        }

        // Set player position if needed
        if (PlayerMovementController != null && PlayerMovementController.AILerp != null && Vector2.Distance(new Vector2(transform.position.x, transform.position.y), serverPlayerPos) > 0.22f)
        {
            Vector3 correctedPosition = new Vector3(serverPlayerPos.x, serverPlayerPos.y, 0);
            
            PlayerMovementController.AILerp.Teleport(correctedPosition);
            // The transform is set as well as the AILerp, so the ship stands at the corrected spot
            // at once.
            transform.position = correctedPosition;
        } 

        // Now change canFire.
        _canFire = false;
        // Both cooldowns are set to 0.35, briefly blocking cannon and harpoon shots.
        _fireCooldown = 0.35f;
        _harpoonCooldown = 0.35f;
    }

    /// <summary>
    /// Broadcast to every client; either object may be null on a client where it is destroyed or
    /// not spawned, and the effect is then skipped.
    /// </summary>
    [ClientRpc]
    public void FireControlRpc(GameObject player, bool isGunpowder, bool isArmor, int damage, int TargetType, GameObject Target, bool isCrit, int cannon_type)
    {
        if (player == null || Target == null) {
            return;
        }
        FireContinue(player, isGunpowder, isArmor, damage, TargetType, Target, isCrit, cannon_type);
    }

    #endregion

    #region Rocket
    /// <summary>
    /// Rocket version of FireControl with the same owner check, range cap and damage clamping, but
    /// no crit flag or cannon type.
    /// </summary>
    [Command]
    public void RocketControl(GameObject Player, GameObject Target, int Damage, int TargetType, bool isGunpowder, float dist)
    {
        if (Player != gameObject) return;
        dist = Mathf.Min(dist, 0.1f + 0.015f);
        
        // Monsters (TargetType 2) cannot be hit by rockets: the call returns with no damage and no
        // failure notice, and the switch below has no case 2 either.
        if (TargetType != 2)
        {
            
            if (Vector2.Distance(Player.transform.position, Target.transform.position) < dist - 0.00f) 
            {
            switch (TargetType) {

                case 0:
                        if (Target.GetComponent<Player>().Hp <= 0) {
                            return;
                        }
                        else if (Target.GetComponent<Player>().Hp - Damage <= 0) {
                            // A lethal rocket on a player reports the remaining HP and passes 0 to
                            // TakeDamageServer, as in FireControl.
                            Damage = Target.GetComponent<Player>().Hp;
                            TakeDamageServer(Target, Player, 0);

                            RocketControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target);
                        } else {
                            TakeDamageServer(Target, Player, Damage);

                            RocketControlRpc(Player, isGunpowder, Target.GetComponent<AttackSystem>().isArmor, Damage, TargetType, Target);
                        }
                        break;
                    
                    case 1:
                    case 5:
                        NpcController npcS = Target.GetComponent<NpcController>();

                        if (npcS.Hp <= 0) {
                            return;
                        }
                        else if (npcS.Hp - Damage <= 0) {
                            Damage = npcS.Hp;
                            npcS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        else
                        {
                            npcS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        break;
                    case 3:
                        AdmiralController AdmiralS = Target.GetComponent<AdmiralController>();

                        if (AdmiralS.Hp <= 0) {
                            return;
                        }
                        else if (AdmiralS.Hp - Damage <= 0) {
                            Damage = AdmiralS.Hp;
                            AdmiralS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        else
                        {
                            AdmiralS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        break;
                    case 4:
                        TowerController TowerS = Target.GetComponent<TowerController>();

                        if (TowerS.Hp <= 0) {
                            return;
                        }
                        else if (TowerS.Hp - Damage <= 0) {
                            Damage = TowerS.Hp;
                            TowerS.TakeDamage(Player, Damage);
                            
                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        else
                        {
                            TowerS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        break;
                    case 6:
                        AdmiralController objectiveS = Target.GetComponent<AdmiralController>();

                        if (objectiveS.Hp <= 0) {
                            return;
                        }
                        else if (objectiveS.Hp - Damage <= 0) {
                            Damage = objectiveS.Hp;
                            objectiveS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        else
                        {
                            objectiveS.TakeDamage(Player, Damage);

                            RocketControlRpc(Player, isGunpowder, false, Damage, TargetType, Target);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Out of range: the shooter gets RocketFailed with the server's positions.
                RocketFailed(Player.GetComponent<NetworkIdentity>().connectionToClient, Target, new Vector2(Target.transform.position.x, Target.transform.position.y), new Vector2(Player.transform.position.x, Player.transform.position.y)); // Server out of shooting range is returing fail.
            }
        }
    }
    /// <summary>
    /// Same position correction as FireFailed, but only rockets are blocked afterwards.
    /// </summary>
    [TargetRpc]
    public void RocketFailed(NetworkConnectionToClient conn, GameObject g, Vector2 pos, Vector2 serverPlayerPos)
    {
        // Set target position
        if (g != null)
        {
            Vector3 correctedPosition = new Vector3(pos.x, pos.y, 0);
            
            AILerp monsterAILerp = g.GetComponent<AILerp>();
            if (monsterAILerp != null)
            {
                monsterAILerp.Teleport(correctedPosition);
            }
        }

        // Set player position if needed
        if (PlayerMovementController != null && PlayerMovementController.AILerp != null && Vector2.Distance(new Vector2(transform.position.x, transform.position.y), serverPlayerPos) > 0.22f)
        {
            Vector3 correctedPosition = new Vector3(serverPlayerPos.x, serverPlayerPos.y, 0);
            
            PlayerMovementController.AILerp.Teleport(correctedPosition);
            transform.position = correctedPosition;
        } 

        // Now change canRocket.
        _canRocket = false;
        // Only the rocket cooldown is set to 0.35; cannon and harpoon stay available.
        _rocketCooldown = 0.35f;
    }

    /// <summary>
    /// Broadcast like FireControlRpc, skipped on any client where either object is missing.
    /// </summary>
    [ClientRpc]
    public void RocketControlRpc(GameObject player, bool isGunpowder, bool isArmor, int damage, int TargetType, GameObject Target)
    {
         if (player == null || Target == null) {
            return;
         }
        RocketContinue(player, isGunpowder, isArmor, damage, TargetType, Target);
    }
    #endregion

    #endregion
}
