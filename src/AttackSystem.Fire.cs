/*
 * Resolves a player's cannon, harpoon and rocket shots against the current target and hands a
 * precomputed damage value to FireControl or RocketControl. Fire and Rocket share one pipeline: a
 * key gate, then range and own-HP checks, then ammunition and friendly-fire rules chosen by
 * TargetType, and finally cooldown, damage roll, on-screen info and the shot itself. The private
 * helpers CalculateDamage, CalculateShootableDistance and CalculateCriticalShoot read equipment
 * counts from CanvasController.DatabaseController and the ball total from BallController, so their
 * results follow the current inventory. The flags _canFire, _canRocket and _shooting are shared
 * with the rest of the partial class, and most rejection branches set the ready flag back so a
 * later call can try again.
 */
using Mirror;
using UnityEngine;
using Pathfinding;

public partial class AttackSystem : NetworkBehaviour
{
    /// <summary>
    /// Runs one cannon or harpoon shot attempt. It returns early on a wrong key, in pirate mode
    /// (where a sword attack runs instead), while not ready, when the target is out of range, or
    /// when the own ship is dead. Otherwise it checks ammunition, picks the projectile style and
    /// dispatches by TargetType: 0 uses the Player component, 1 and 5 the NPC controller, 2 the
    /// monster controller with a harpoon, 3 and 6 the admiral controller, and 4 the tower
    /// controller. Any other TargetType only clears _canFire and ends.
    /// </summary>
    public void Fire(string key)
    {
        if (key != "PrivateKeyForFunction") return;
        
        // Pirate mode is detected from four independent sources. Any one of them reporting
        // "PirateMap" or pirate mode is enough, and null sources are skipped.
        bool isPirateMap = false;
        if (Player != null && Player.Map == "PirateMap") isPirateMap = true;
        if (MapController != null && MapController.Map == "PirateMap") isPirateMap = true;
        if (CanvasController != null && CanvasController.DatabaseController != null && (string)CanvasController.DatabaseController.Map == "PirateMap") isPirateMap = true;
        if (GetComponent<PirateAvatarController>() != null && GetComponent<PirateAvatarController>().IsInPirateMode) isPirateMap = true;

        // In pirate mode the sword attack replaces the shot entirely, so none of the readiness,
        // range or ammunition rules below apply. If no PirateCombatController is attached, nothing
        // happens.
        if (isPirateMap)
        {
            PirateCombatController pirateCombatController = GetComponent<PirateCombatController>();
            if (pirateCombatController != null) pirateCombatController.ExecuteSwordAttack();
            return;
        }

        // Harpoon shots (TargetType 2) skip the _canFire gate and are limited only by
        // _harpoonCooldown further down. All other target types need _canFire set.
        if (TargetType != 2 && !_canFire) return;
        if (Target == null) return;
        
        // Computed before the type split because both the range test and the later FireControl
        // call use it. For harpoon targets it is replaced by the fixed 0.035 reach.
        float _shootableDistance = CalculateShootableDistance("priv");

        if (TargetType == 2)
        {
            // Harpoons have a fixed reach of 0.035 world units, whatever the cannon loadout.
            if (Vector2.Distance(transform.position, Target.transform.position) > 0.035f)
            {
                // Leaving range ends continuous shooting unless the auto-fire setting is on, in
                // which case _shooting is left unchanged.
                if (!CanvasController.SettingsAutoFire_bool) _shooting = false;
                return;
            }
        }
        else
        {
            if (Vector2.Distance(transform.position, Target.transform.position) > _shootableDistance)
            {
                if (!CanvasController.SettingsAutoFire_bool) _shooting = false;
                return;
            }
        }
        
        // A dead own ship cannot shoot. This check comes after the range check, so an out-of-range
        // target still clears _shooting even when Player.Hp is zero.
        if (Player.Hp <= 0) return;

        // Overwrites the computed distance, so the range handed to FireControl for a harpoon is
        // 0.035 + 0.015 = 0.05.
        if (TargetType == 2) _shootableDistance = 0.035f;

        // The ready flag is claimed before any rejection check below; each rejection meant to
        // allow a retry sets _canFire back to true.
        _canFire = false;
        _tempDamage = 0;
        
        // A fire attempt that gets this far clears any pending quit, raid-entry and raid-exit
        // state on the canvas.
        CanvasController.isQuitting = false;
        CanvasController.isEnteringRaid = false;
        CanvasController.isExittingRaid = false;

        // The ammunition checks only reject; nothing is deducted in this method. For a harpoon, a
        // stock of zero gives -1 and is refused, so one harpoon in stock is enough. An
        // unrecognised Harpoon value passes without a check.
        if (TargetType == 2)
        {
            switch (Harpoon)
            {
                case "Woodharpoon":
                    if ((int)CanvasController.DatabaseController.Woodharpoon - 1 < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughHarpoon"));
                        _canFire = true;
                        return;
                    }
                    break;
                case "Eliteharpoon":
                    if ((int)CanvasController.DatabaseController.Eliteharpoon - 1 < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughHarpoon"));
                        _canFire = true;
                        return;
                    }
                    break;
            }
        }
        else
        {
            // For cannons, the stock of the loaded ball type must be at least the value from
            // CalculateTotalBalls. With 12 Hollowball and a total of 15, 12 - 15 = -3 and the shot
            // is refused. A Cannon value outside the five listed types passes without a check.
            int _ballCount = CanvasController.BallController.CalculateTotalBalls();

            switch (Cannon)
            {
                case "Hollowball":
                    if ((int)CanvasController.DatabaseController.Hollowball - _ballCount < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughCannonball"));
                        _canFire = true;
                        return;
                    }
                    break;
                case "Eliteball":
                    if ((int)CanvasController.DatabaseController.Eliteball - _ballCount < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughCannonball"));
                        _canFire = true;
                        return;
                    }
                    break;
                case "Healball":
                    if ((int)CanvasController.DatabaseController.Healball - _ballCount < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughCannonball"));
                        _canFire = true;
                        return;
                    }
                    break;
                case "Fireworkball":
                    if ((int)CanvasController.DatabaseController.Fireworkball - _ballCount < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughCannonball"));
                        _canFire = true;
                        return;
                    }
                    break;
                case "Snowball":
                    if ((int)CanvasController.DatabaseController.Snowball - _ballCount < 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughCannonball"));
                        _canFire = true;
                        return;
                    }
                    break;
            }
        }

        // Picks the projectile style passed as the last FireControl argument: Hollowball and
        // Eliteball 1, Fireworkball 2, Healball 3, Snowball 4, anything else 0. It is chosen from
        // Cannon even for harpoon shots.
        int arrow = 0;

        switch (Cannon)
        {
            case "Hollowball":
                arrow = 1;
                break;
            case "Eliteball":
                arrow = 1;
                break;
            case "Fireworkball":
                arrow = 2;
                break;
            case "Healball":
                arrow = 3;
                break;
            case "Snowball":
                arrow = 4;
                break;
        }

        // Each case below repeats the same order: cooldown check, target-specific refusals, ball
        // check, cooldown, damage, info panel, critical roll and FireControl. A change to one case
        // usually has to be mirrored in the others.
        switch (TargetType)
        {
            case 0:
                if (Target != null)
                {
                    // A TargetType 0 target without a Player component is acted on only if it
                    // carries PirateDestructible, which gets a sword attack. Either way the cannon
                    // stops and is made ready again.
                    if (TargetPlayer == null)
                    {
                        // Check if it's a PirateDestructible being targeted
                        PirateDestructible pirateDestructible = Target.GetComponent<PirateDestructible>();
                        if (pirateDestructible != null)
                        {
                            PirateCombatController pirateCombatController = GetComponent<PirateCombatController>();
                            if (pirateCombatController != null) pirateCombatController.ExecuteSwordAttack();
                        }
                        
                        _canFire = true;
                        _shooting = false;
                        return;
                    }

                    // A Healball shot at a full-HP ship is skipped without a message.
                    // CalculateDamage would cap its amount at the zero missing HP anyway.
                    if (TargetPlayer.Hp >= TargetPlayer.FullHp && Cannon == "Healball")
                    {
                        _canFire = true;
                        return;
                    }

                    // Same-fleet damage is refused when the own fleet name is non-empty after
                    // trimming. Healball is exempt, so fleet mates can still be targeted with it.
                    if (TargetPlayer.Fleet == Player.Fleet && Player.Fleet.Trim() != "" && Cannon != "Healball")
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("FriendlyFire"));
                        _canFire = true;
                        return;
                    }

                    // Also refuses damage against fleets on the player's FriendlyFleets list. The
                    // target's fleet name is trimmed before the lookup, and an empty name never
                    // counts as friendly here.
                    if (CanvasController.FleetController.PlayerFleetData != null && CanvasController.FleetController.PlayerFleetData.FriendlyFleets.Contains(TargetPlayer.Fleet.Trim()) && Cannon != "Healball" && TargetPlayer.Fleet.Trim() != "")
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("FriendlyFire"));
                        _canFire = true;
                        return;
                    }

                    if (TargetPlayer.Hp > 0)
                    {
                        // While the cooldown is still positive, the call returns without a message
                        // and without restoring _canFire.
                        if (_fireCooldown > 0) return;

                        // Player-versus-player shots are refused on the maps "1/1" to "1/4". The
                        // NPC, monster, admiral and tower cases do not check this.
                        if ((string)CanvasController.DatabaseController.Map == "1/1" ||
                            (string)CanvasController.DatabaseController.Map == "1/2" ||
                            (string)CanvasController.DatabaseController.Map == "1/3" ||
                            (string)CanvasController.DatabaseController.Map == "1/4")
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("PVE"));
                            _canFire = true;
                            return;
                        }

                        // A ball total of zero or less means there is nothing to fire. The check
                        // runs before CalculateDamage, which divides by the same total.
                        int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                        if (_ballCount <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canFire = true;
                            return;
                        }

                        // The cooldown is set before the damage roll and shown on the canvas; it
                        // gates later calls at the _fireCooldown check above.
                        _fireCooldown = CalculateFireCooldown("priv");
                        // Passes the target's own AttackSystem.isArmor flag, so armour lowers the
                        // base damage by 10 percent inside CalculateDamage.
                        _tempDamage = CalculateDamage(0, TargetPlayer.GetComponent<AttackSystem>().isArmor, _ballCount);
                        
                        CanvasController.FireCooldown(_fireCooldown);
                        
                        _shooting = true;
                        _isRepairing = false;
                        // Shows the target's sprite, name and HP on the damage panel, using the HP
                        // values read at this moment.
                        CanvasController.DamageInfo1(GetTargetSprite(Target), TargetPlayer.Name, TargetPlayer.Hp, TargetPlayer.FullHp, Target);
                        // A critical adds 10 percent using integer division: 1234 becomes 1234 +
                        // 123 = 1357, and any damage under 10 gains nothing.
                        bool isCritical = CalculateCriticalShoot();

                        if (isCritical) 
                        {
                            _tempDamage += (_tempDamage * 10 / 100);
                        }
                        // The range handed to FireControl is the shootable distance plus 0.015.
                        FireControl(gameObject, Target, _tempDamage, 0, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                    }
                }
                break;
            case 1:
                // NPC targets (TargetType 1) cannot be hit with Healball at all, and a dead NPC is
                // ignored; neither case restores _canFire.
                if (Target != null && TargetNpcController.Hp > 0 && Cannon != "Healball")
                {
                    if (_fireCooldown > 0) return;

                    int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canFire = true;
                        return;
                    }

                    _fireCooldown = CalculateFireCooldown("priv");
                    // NPCs have no armour flag here, so damage is computed with armor false.
                    _tempDamage = CalculateDamage(0, false, _ballCount);
                    
                    CanvasController.FireCooldown(_fireCooldown);
                    
                    _shooting = true;
                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetNpcController.Name, TargetNpcController.Hp, TargetNpcController.FullHp, Target);
                    bool isCritical = CalculateCriticalShoot();

                    if (isCritical) 
                    {
                        _tempDamage += (_tempDamage * 10 / 100);
                    }
                    FireControl(gameObject, Target, _tempDamage, 1, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                }
                break;
            // Harpoon shots use their own cooldown field and fire-type 1 damage, a flat 50 or 150
            // before the fleet bonus. They never crit and ignore gunpowder.
            case 2:
                if (Target != null)
                {
                    if (_harpoonCooldown > 0) return;

                    if (TargetMonsterController.Hp >= TargetMonsterController.FullHp && Cannon == "Healball")
                    {
                        _canFire = true;
                        return;
                    }

                    if (TargetMonsterController.Hp > 0)
                    {
                        // The harpoon still needs a positive ball total even though the ball count
                        // plays no part in its damage.
                        if (CanvasController.BallController.CalculateTotalBalls() <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canFire = true;
                            return;
                        }

                        _harpoonCooldown = CalculateFireCooldown("priv");
                        // Ball count 0 is passed because fire type 1 never multiplies by it.
                        _tempDamage = CalculateDamage(1, false, 0);
                        
                        CanvasController.FireCooldown(_harpoonCooldown);
                        
                        _shooting = true;
                        _isRepairing = false;
                        CanvasController.DamageInfo1(Target.GetComponent<MonsterController>().DamageInfoSprite, TargetMonsterController.Name, TargetMonsterController.Hp, TargetMonsterController.FullHp, Target);
                        bool isCritical = false;
                        FireControl(gameObject, Target, _tempDamage, 2, false, isCritical, _shootableDistance + 0.015f, arrow);
                    }
                }
                break;
            // For admiral targets (TargetType 3), the cooldown is checked before the Healball
            // rule.
            case 3:
                if (Target != null)
                {
                    if (_fireCooldown > 0) return;

                    if (TargetAdmiralController.Hp >= TargetAdmiralController.FullHp && Cannon == "Healball")
                    {
                        _canFire = true;
                        return;
                    }

                    // Healball never fires at admirals: a damaged admiral fails this test, and the
                    // case ends without restoring _canFire.
                    if (TargetAdmiralController.Hp > 0 && Cannon != "Healball")
                    {
                        int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                        if (_ballCount <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canFire = true;
                            return;
                        }

                        _fireCooldown = CalculateFireCooldown("priv");

                        _tempDamage = CalculateDamage(0, false, _ballCount);
                        
                        CanvasController.FireCooldown(_fireCooldown);

                        _shooting = true;
                        _isRepairing = false;
                        CanvasController.DamageInfo1(GetTargetSprite(Target), TargetAdmiralController.Name, TargetAdmiralController.Hp, TargetAdmiralController.FullHp, Target);
                        bool isCritical = CalculateCriticalShoot();

                        if (isCritical) 
                        {
                            _tempDamage += (_tempDamage * 10 / 100);
                        }
                        FireControl(gameObject, Target, _tempDamage, 3, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                    }
                }
                break;
            // Tower targets (TargetType 4) are the only non-player case where Healball can fire.
            // The own-tower rule exempts Healball, so a tower owned by the player's fleet can
            // receive a Healball shot while any other shot at it is refused.
            case 4:
                if(Target != null)
                {
                    if (_fireCooldown > 0) return;

                    if (TargetTowerController.Hp >= TargetTowerController.FullHp && Cannon == "Healball")
                    {
                        _canFire = true;
                        return;
                    }

                    // Ownership is decided by the tower's island map Tag equalling the player's
                    // fleet name, compared without trimming.
                    if (TargetTowerController.NetworkIslandMap.Tag == Player.Fleet && Cannon != "Healball")
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("OwnTower"));
                        _canFire = true;
                        return;
                    }

                    // The ball-total and damage flow matches the other cannon cases, with no
                    // armour for towers.
                    if (TargetTowerController.Hp > 0)
                    {
                        int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                        if (_ballCount <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canFire = true;
                            return;
                        }

                        _fireCooldown = CalculateFireCooldown("priv");

                        _tempDamage = CalculateDamage(0, false, _ballCount);
                        
                        CanvasController.FireCooldown(_fireCooldown);

                        _shooting = true;
                        _isRepairing = false;
                        // The panel title is built from the island tag and the tower number,
                        // giving for example "[ABC] Tower - 3".
                        CanvasController.DamageInfo1(Target.GetComponent<TowerController>().TowerDamageInfoSprite, "[" + TargetTowerController.NetworkIslandMap.Tag + "] Tower - " + TargetTowerController.Number, TargetTowerController.Hp, TargetTowerController.FullHp, Target);
                        bool isCritical = CalculateCriticalShoot();

                        if (isCritical) 
                        {
                            _tempDamage += (_tempDamage * 10 / 100);
                        }

                        FireControl(gameObject, Target, _tempDamage, 4, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                    }
                }
                break;
            // TargetType 5 follows the NPC path of case 1 and passes 1, the same value as case 1,
            // to FireControl as its type.
            case 5:
                if (Target != null && TargetNpcController.Hp > 0 && Cannon != "Healball")
                {
                    if (_fireCooldown > 0) return;

                    int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canFire = true;
                        return;
                    }

                    _fireCooldown = CalculateFireCooldown("priv");
                    _tempDamage = CalculateDamage(0, false, _ballCount);
                    
                    CanvasController.FireCooldown(_fireCooldown);
                    
                    _shooting = true;
                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetNpcController.Name, TargetNpcController.Hp, TargetNpcController.FullHp, Target);
                    bool isCritical = CalculateCriticalShoot();

                    if (isCritical) 
                    {
                        _tempDamage += (_tempDamage * 10 / 100);
                    }
                    FireControl(gameObject, Target, _tempDamage, 1, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                }
                break;
            // TargetType 6 repeats the admiral path of case 3, including passing 3 to FireControl.
            case 6:
                if (Target != null)
                {
                    if (_fireCooldown > 0) return;

                    if (TargetAdmiralController.Hp >= TargetAdmiralController.FullHp && Cannon == "Healball")
                    {
                        _canFire = true;
                        return;
                    }

                    if (TargetAdmiralController.Hp > 0 && Cannon != "Healball")
                    {
                        int _ballCount = CanvasController.BallController.CalculateTotalBalls();

                        if (_ballCount <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canFire = true;
                            return;
                        }

                        _fireCooldown = CalculateFireCooldown("priv");

                        _tempDamage = CalculateDamage(0, false, _ballCount);
                        
                        CanvasController.FireCooldown(_fireCooldown);
                        
                        _shooting = true;
                        _isRepairing = false;
                        CanvasController.DamageInfo1(GetTargetSprite(Target), TargetAdmiralController.Name, TargetAdmiralController.Hp, TargetAdmiralController.FullHp, Target);
                        bool isCritical = CalculateCriticalShoot();

                        if (isCritical) 
                        {
                            _tempDamage += (_tempDamage * 10 / 100);
                        }
                        FireControl(gameObject, Target, _tempDamage, 3, isGunpowder, isCritical, _shootableDistance + 0.015f, arrow);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Fires a rocket at the current target, using the same key, range and HP checks as Fire but
    /// its own _canRocket flag. It applies a fixed cooldown of 10, deals two thirds of a
    /// rocket-mode damage roll and never crits. Monster targets (TargetType 2) are never valid.
    /// Unlike Fire, it neither sets _shooting nor shows a cooldown on the canvas.
    /// </summary>
    public void Rocket(string key)
    {
        if (key != "PrivateKeyForFunction") return;
        
        // Unlike Fire, failing the range or HP checks here leaves _canRocket and _shooting
        // untouched; the call just ends.
        if (_canRocket == false) return;
        if (Target == null) return;

        float _shootableDistance = CalculateShootableDistance("priv");

        if (TargetType == 2) return;
        if (Vector2.Distance(transform.position, Target.transform.position) > _shootableDistance) return;
        if (Player.Hp <= 0) return;

        _canRocket = false;
        _tempDamage = 0;
        
        CanvasController.isQuitting = false;
        CanvasController.isEnteringRaid = false;
        CanvasController.isExittingRaid = false;

        // Read once and reused by every case except towers, which read it again.
        int _ballCount = CanvasController.BallController.CalculateTotalBalls();

        // Only the rocket stock is checked, and a stock of one is enough; nothing is deducted in
        // this method.
        if ((int)CanvasController.DatabaseController.Rocket <= 0) 
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughRocket"));
            _canRocket = true;
            return;
        }

        switch (TargetType)
        {
            case 0:
                if (Target != null)
                {
                    // Same handling as in Fire: a target without a Player component gets the sword
                    // attack only if it carries PirateDestructible.
                    if (TargetPlayer == null)
                    {
                        // Check if it's a PirateDestructible being targeted
                        PirateDestructible pirateDestructible = Target.GetComponent<PirateDestructible>();
                        if (pirateDestructible != null)
                        {
                            PirateCombatController pirateCombatController = GetComponent<PirateCombatController>();
                            if (pirateCombatController != null) pirateCombatController.ExecuteSwordAttack();
                        }
                        
                        _canFire = true;
                        _shooting = false;
                        return;
                    }

                    if (TargetPlayer.Hp > 0)
                    {
                        // Here a non-positive ball total is reported with the rocket-stock
                        // message, while the other cases report NoCannon.
                        if (_ballCount <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NotEnoughRocket"));
                            _canRocket = true;
                            return;
                        }

                        // The allied-fleet rule is the same as in Fire. The same-fleet rule below
                        // compares trimmed names on both sides and has no Healball exemption.
                        if (CanvasController.FleetController.PlayerFleetData != null && CanvasController.FleetController.PlayerFleetData.FriendlyFleets.Contains(TargetPlayer.Fleet.Trim()) && Cannon != "Healball" && TargetPlayer.Fleet.Trim() != "")
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("FriendlyFire"));
                            _canRocket = true;
                            return;
                        }
                        
                        if (TargetPlayer.Fleet.Trim() == Player.Fleet.Trim() && Player.Fleet.Trim() != "")
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("FriendlyFire"));
                            _canRocket = true;
                            return;
                        }

                        // Rockets obey the same PVE maps as cannon shots against players.
                        if ((string)CanvasController.DatabaseController.Map == "1/1" ||
                            (string)CanvasController.DatabaseController.Map == "1/2" ||
                            (string)CanvasController.DatabaseController.Map == "1/3" ||
                            (string)CanvasController.DatabaseController.Map == "1/4")
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("PVE"));
                            _canRocket = true;
                            return;
                        }

                        // Rockets use a fixed cooldown instead of CalculateFireCooldown and do not
                        // pass it to CanvasController.FireCooldown.
                        _rocketCooldown = 10f;
                        // Passing isrocket true makes CalculateDamage start from a base of 1 for
                        // every ball type and skip the Healball conversion to a negative amount.
                        _tempDamage = CalculateDamage(0, TargetPlayer.GetComponent<AttackSystem>().isArmor, _ballCount, true);
                        // Takes two thirds with integer arithmetic, e.g. 901 * 2 / 3 = 1802 / 3 =
                        // 600.
                        _tempDamage = _tempDamage * 2 / 3;

                        _isRepairing = false;
                        CanvasController.DamageInfo1(GetTargetSprite(Target), TargetPlayer.Name, TargetPlayer.Hp, TargetPlayer.FullHp, Target);

                        RocketControl(gameObject, Target, _tempDamage, 0, isGunpowder, _shootableDistance + 0.015f);
                    }
                }
                break;
            case 1:
                // The NPC and admiral rocket cases have no Healball or friendly-fire rules. The Hp
                // test sits in the case condition, so a dead target ends the call with _canRocket
                // still false.
                if (Target != null && TargetNpcController.Hp > 0)
                {
                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canRocket = true;
                        return;
                    }

                    _rocketCooldown = 10f;
                    _tempDamage = CalculateDamage(0, false, _ballCount, true);
                    _tempDamage = _tempDamage * 2 / 3;

                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetNpcController.Name, TargetNpcController.Hp, TargetNpcController.FullHp, Target);

                    RocketControl(gameObject, Target, _tempDamage, 1, isGunpowder, _shootableDistance + 0.015f);
                }
                break;
            case 3:
                if (Target != null && TargetAdmiralController.Hp > 0)
                {
                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canRocket = true;
                        return;
                    }

                    _rocketCooldown = 10f;
                    _tempDamage = CalculateDamage(0, false, _ballCount, true);
                    _tempDamage = _tempDamage * 2 / 3;

                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetAdmiralController.Name, TargetAdmiralController.Hp, TargetAdmiralController.FullHp, Target);

                    RocketControl(gameObject, Target, _tempDamage, 3, isGunpowder, _shootableDistance + 0.015f);
                }
                break;
            case 4:
                if (Target != null)
                {
                    // Own towers are refused for rockets with no Healball exemption, and this
                    // check runs before the Hp test.
                    if (TargetTowerController.NetworkIslandMap.Tag == Player.Fleet)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("OwnTower"));
                        _canRocket = true;
                        return;
                    }

                    if (TargetTowerController.Hp > 0)
                    {
                        // Reads the ball total again rather than reusing _ballCount from the top
                        // of the method.
                        int _ballCount2 = CanvasController.BallController.CalculateTotalBalls();

                        if (_ballCount2 <= 0)
                        {
                            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                            _canRocket = true;
                            return;
                        }
                        
                        _rocketCooldown = 10f;
                        _tempDamage = CalculateDamage(0, false, _ballCount2, true);
                        _tempDamage = _tempDamage * 2 / 3;

                        _isRepairing = false;
                        CanvasController.DamageInfo1(Target.GetComponent<TowerController>().TowerDamageInfoSprite, "[" + TargetTowerController.NetworkIslandMap.Tag + "] Tower - " + TargetTowerController.Number, TargetTowerController.Hp, TargetTowerController.FullHp, Target);

                        RocketControl(gameObject, Target, _tempDamage, 4, isGunpowder, _shootableDistance + 0.015f);
                    }
                }
                break;
            // TargetType 5 rockets pass 1 as the type, matching case 1.
            case 5:
                if (Target != null && TargetNpcController.Hp > 0)
                {
                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canRocket = true;
                        return;
                    }

                    _rocketCooldown = 10f;
                    _tempDamage = CalculateDamage(0, false, _ballCount, true);
                    _tempDamage = _tempDamage * 2 / 3;

                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetNpcController.Name, TargetNpcController.Hp, TargetNpcController.FullHp, Target);

                    RocketControl(gameObject, Target, _tempDamage, 1, isGunpowder, _shootableDistance + 0.015f);
                }
                break;
            // TargetType 6 rockets pass 3 as the type, matching case 3.
            case 6:
                if (Target != null && TargetAdmiralController.Hp > 0)
                {
                    if (_ballCount <= 0)
                    {
                        CanvasController.KillInfoTextWriter(CanvasController.Localize("NoCannon"));
                        _canRocket = true;
                        return;
                    }

                    _rocketCooldown = 10f;
                    _tempDamage = CalculateDamage(0, false, _ballCount, true);
                    _tempDamage = _tempDamage * 2 / 3;

                    _isRepairing = false;
                    CanvasController.DamageInfo1(GetTargetSprite(Target), TargetAdmiralController.Name, TargetAdmiralController.Hp, TargetAdmiralController.FullHp, Target);

                    RocketControl(gameObject, Target, _tempDamage, 3, isGunpowder, _shootableDistance + 0.015f);
                }
                break;
        }
    }

    /// <summary>
    /// Ends continuous shooting and calls CanvasController.FireStopColor2. _canFire, the cooldowns
    /// and the target are left as they are.
    /// </summary>
    public void FireStop(string key)
    {
        if (key != "PrivateKeyForFunction") return;

        _shooting = false;
        CanvasController.FireStopColor2();
    }

    /// <summary>
    /// Returns one shot's damage as an int, or a negative amount for a Healball cannon shot.
    /// fire_type 0 is cannon damage: a per-ball multiplier times ball_count times cb5, adjusted by
    /// gunpowder, armour and a random term. fire_type 1 is a flat harpoon value. The fleet bonus is
    /// applied last to whichever value results, and the final cast truncates toward zero.
    /// </summary>
    private int CalculateDamage(int fire_type, bool armor, int ball_count, bool isrocket = false)
    {
        // Weighted sum over the six cannon equipment counts, with weights from 90 to 165 in steps
        // of 15.
        int cb15 = ((int)CanvasController.DatabaseController.Cannon15E * 90) +
                    ((int)CanvasController.DatabaseController.Cannon30E * 105) +
                    ((int)CanvasController.DatabaseController.Cannon45E * 120) +
                    ((int)CanvasController.DatabaseController.Cannon60E * 135) +
                    ((int)CanvasController.DatabaseController.Cannon75E * 150) +
                    ((int)CanvasController.DatabaseController.Cannon90E * 165);
        // Integer division of the weighted sum by the ball total. Two Cannon15E and one Cannon30E
        // give 180 + 105 = 285, and with a ball total of 3 that is 95.
        int cb5 = cb15 / CanvasController.BallController.CalculateTotalBalls();

        float _damage = 0;

        if (!isrocket)
        {
            // Per-ball multipliers. An unknown Cannon or Harpoon value leaves 0, which makes the
            // roll 0 apart from the random term in the cannon case.
            switch (fire_type)
            {
                case 0:
                    switch (Cannon)
                    {
                        case "Hollowball":
                            _damage = 1;
                            break;
                        case "Eliteball":
                            _damage = 1.5f;
                            break;
                        case "Fireworkball":
                            _damage = 2;
                            break;
                        case "Healball":
                            _damage = 1;
                            break;
                        case "Snowball":
                            _damage = 1.5f;
                            break;
                    }
                    break;
                case 1:
                    switch (Harpoon)
                    {
                        case "Woodharpoon":
                            _damage = 50;
                            break;
                        case "Eliteharpoon":
                            _damage = 150;
                            break;
                    }
                    break;
            }
            
            // On targets tagged EventNpc or EventAdmiral, Snowball's multiplier rises from 1.5 to
            // 2.5.
            if(Target.tag == "EventNpc" || Target.tag == "EventAdmiral")
            {
                if(Cannon == "Snowball")
                {
                    _damage = 2.5f;
                }
            }

            if (fire_type == 0)
            {
                // Worked example: Hollowball (1) with ball_count 3 and cb5 95 gives 285. Gunpowder
                // adds 10 percent to reach 313.5, armour then removes 10 percent to reach 282.15,
                // and the random term adds between -32 and 73.
                _damage = _damage * ball_count;
                _damage = _damage * cb5;

                if (isGunpowder) _damage = _damage + (_damage * 10 / 100);
                if (armor) _damage = _damage - (_damage * 10 / 100);
                
                // The int overload of Random.Range excludes its upper bound, so the added amount
                // runs from -32 to 73 inclusive.
                _damage = _damage + UnityEngine.Random.Range(-32, 74);
            }
        } 
        else
        {
            // Rockets use a base of 1 regardless of ball type, then the same scaling, gunpowder,
            // armour and random term as cannon shots.
            _damage = 1;

            if (fire_type == 0)
            {
                _damage = _damage * ball_count;
                _damage = _damage * cb5;

                if (isGunpowder) _damage = _damage + (_damage * 10 / 100);
                if (armor) _damage = _damage - (_damage * 10 / 100);
                
                _damage = _damage + UnityEngine.Random.Range(-32, 74);
            }
        }

        // Healball cannon shots are capped at the target's missing HP and then negated: FullHp
        // 5000 and Hp 4800 give 200 missing, so a roll of 350 becomes -200. A TargetType without a
        // branch here leaves the cap at 0.
        if(Cannon == "Healball" && fire_type == 0 && isrocket == false)
        {
            int _remainingHp = 0;
            if (TargetType == 0)
            {
                Player TargetPlayer = Target.GetComponent<Player>();
                _remainingHp = TargetPlayer.FullHp - TargetPlayer.Hp;
            }
            else if (TargetType == 1 || TargetType == 5)
            {
                NpcController TargetPlayer = Target.GetComponent<NpcController>();
                _remainingHp = TargetPlayer.FullHp - TargetPlayer.Hp;
            }
            else if (TargetType == 3 || TargetType == 6)
            {
                AdmiralController TargetPlayer = Target.GetComponent<AdmiralController>();
                _remainingHp = TargetPlayer.FullHp - TargetPlayer.Hp;
            }
            else if (TargetType == 4)
            {
                TowerController TargetPlayer = Target.GetComponent<TowerController>();
                _remainingHp = TargetPlayer.FullHp - TargetPlayer.Hp;
            }
            if(_damage > _remainingHp)
            {
                _damage = _remainingHp;
            }
            _damage = -_damage;
        }

        // The bonus counts entries in IslandController.IslandMaps whose Tag equals the fleet from
        // DatabaseController. One match adds 5 percent; two or more add 10 percent.
        int _plusFleetPercentage = 0;
        int _numberOfFleetPlayers = 0;

        for (int i = 0; i < CanvasController.IslandController.IslandMaps.Length; i++)
        {
            if (CanvasController.IslandController.IslandMaps[i].Tag == CanvasController.DatabaseController.Fleet)
            {
                _numberOfFleetPlayers++;
            }
        }

        if (_numberOfFleetPlayers == 1)
        {
            _plusFleetPercentage = 5;
        }
        else if (_numberOfFleetPlayers >= 2)
        {
            _plusFleetPercentage = 10;
        }

        // Applied after the Healball negation, so it enlarges heals too: -200 with 10 percent
        // becomes -220, and 1000 becomes 1100.
        _damage = _damage + ((_damage * _plusFleetPercentage) / 100);

        // Truncates toward zero, so 282.9 becomes 282 and -220.5 becomes -220.
        return (int)_damage;
    }

    /// <summary>
    /// Returns the firing range: a weighted sum of per-cannon reach, from 0.075 for Cannon15E up to
    /// 0.1 for Cannon90E, divided by the ball total. Any argument other than "priv" returns 0.
    /// </summary>
    private float CalculateShootableDistance(string t)
    {
        if (t != "priv") return 0;

        float cb15 = ((int)CanvasController.DatabaseController.Cannon15E * 0.075f) +
                ((int)CanvasController.DatabaseController.Cannon30E * 0.08f) +
                ((int)CanvasController.DatabaseController.Cannon45E * 0.085f) +
                ((int)CanvasController.DatabaseController.Cannon60E * 0.09f) +
                ((int)CanvasController.DatabaseController.Cannon75E * 0.095f) +
                ((int)CanvasController.DatabaseController.Cannon90E * 0.1f);

        // Example: two Cannon15E and one Cannon90E give 0.15 + 0.1 = 0.25; with a ball total of 3
        // the range is about 0.083.
        return cb15 / CanvasController.BallController.CalculateTotalBalls();
    }

    /// <summary>
    /// Returns whether this shot is critical. Healball never crits; otherwise Random.Range(1, 5)
    /// picks an int from 1 to 4 and only 1 counts, a one-in-four chance.
    /// </summary>
    private bool CalculateCriticalShoot()
    {
        if (Cannon == "Healball") return false;

        float _criticalChance = UnityEngine.Random.Range(1, 5);

        if (_criticalChance == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
