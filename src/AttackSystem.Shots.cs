/*
 * Turns a fire order into client-side effects. Each order names a shooter, a target and a target
 * type. FireContinue handles cannonballs and harpoons, and RocketContinue handles rockets. Both
 * take the direction from the target to the shooter and snap it to a diagonal with
 * RoundToNearestAngle. From that they pick a ship sprite, then spawn staggered projectiles. When
 * the shooter is the local player they call DecreaseCannonAmount or DecreaseRocketAmount, so the
 * ammo cost is taken once, on the shooter's own client. ChangeCannon stores the selected ball type
 * in Cannon and mirrors its stock into three text fields. GetNpcPrizeLocal forwards prize updates
 * to the database controller.
 */
using UnityEngine;
using Mirror;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class AttackSystem : NetworkBehaviour
{
    /// <summary>
    /// Passes NPC prize keys and their matching values to the local player's DatabaseController.
    /// The two lists are handed on as they are, so pairing keys with values by position is the
    /// caller's job.
    /// </summary>
    public void GetNpcPrizeLocal(List<string> PrizeKeys, List<int> PrizeValues, string key)
    {
        // Any other key makes the call do nothing at all.
        if (key != "PrivateUpdateNpcPrize")
        {
            return;
        }

        // Looks up the AttackSystem on the local player's object rather than using this instance.
        // The prize therefore always lands in the local player's data, whichever ship's component
        // received the call.
        AttackSystem attackSystem = NetworkClient.localPlayer.gameObject.GetComponent<AttackSystem>();
        attackSystem.CanvasController.DatabaseController.SwitchCaseUpdate(PrizeKeys, PrizeValues, true, 0, false, false);
    }

    /// <summary>
    /// Snaps any angle in degrees to the middle of its 90-degree quadrant. Adding 360 before the
    /// modulo turns the Atan2 range of -180 to 180 into 0 to 360. For example, -30 becomes 330 %
    /// 360 = 330 and returns 315, while 100 returns 135. A boundary such as exactly 90 goes to the
    /// upper quadrant and gives 135.
    /// </summary>
    private float RoundToNearestAngle(float angle)
    {
		// Normalize the angle to the range [0, 360)
		angle = (angle + 360f) % 360f;

		// Map the angle to the centre of its quadrant
		if (angle >= 0f && angle < 90f)
			return 45f;
		else if (angle >= 90f && angle < 180f)
			return 135f;
		else if (angle >= 180f && angle < 270f)
			return 225f;
		else
			return 315f;
	}

    /// <summary>
    /// Returns true when the current pointer position lies over any UI element that the active
    /// EventSystem's raycasters can hit. It builds a fresh PointerEventData each call and does not
    /// keep it.
    /// </summary>
    bool IsPointerOverUIObjectAndroid()
    {
        // Needs EventSystem.current to exist in the scene, since both the event data and the
        // raycast are built from it.
        PointerEventData eventDataCurPosition = new PointerEventData(EventSystem.current);
        eventDataCurPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        List<RaycastResult> results = new List<RaycastResult>();
        // RaycastAll fills the list with every hit from every raycaster, so a count above zero
        // means at least one UI object is under the pointer.
        EventSystem.current.RaycastAll(eventDataCurPosition, results);

        return results.Count > 0;
    }

    

    /// <summary>
    /// Selects the active ball type and refreshes the HUD counters with that type's stock from
    /// DatabaseController. The key string gates the call, and a mismatch returns before anything
    /// changes.
    /// </summary>
    public void ChangeCannon(string key, string cannon_name)
    {
        if (key != "PrivateKeyForFunction") return;

        // Cannon is assigned before the switch, so an unrecognised name is still stored even
        // though no text is updated for it.
        Cannon = cannon_name;
        switch(cannon_name)
        {
            // Every case follows one pattern: write the stock count to the three fields, then
            // choose the display state by size. A count of 1,000,000 or more shows "∞" in red on
            // CurrentCannonTMP, CurrentCannonTMP2 and CurrentCannonTMPAndroid. For example,
            // 999,999 shows as the digits in white, while 1,000,000 shows as a red "∞".
            case "Hollowball":
                CanvasController.CannonValueTMP.text 
                    = CanvasController.DatabaseController.Hollowball.ToString();
                CanvasController.CurrentCannonTMP2.text 
                    = CanvasController.DatabaseController.Hollowball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text 
                    = CanvasController.DatabaseController.Hollowball.ToString();

                if (CanvasController.DatabaseController.Hollowball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text  = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.red;
                }
                else 
                {
                    // This branch only resets the colours to white. The texts written just above
                    // stay as they are.
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.white;
                }
                break;

            // Same display rule as Hollowball, driven by the Eliteball count.
            case "Eliteball":
                CanvasController.CannonValueTMP.text 
                    = CanvasController.DatabaseController.Eliteball.ToString();
                CanvasController.CurrentCannonTMP2.text 
                    = CanvasController.DatabaseController.Eliteball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text 
                    = CanvasController.DatabaseController.Eliteball.ToString();

                if (CanvasController.DatabaseController.Eliteball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text  = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.red;
                }
                else 
                {
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.white;
                }
                break;

            // Same display rule, driven by the Fireworkball count.
            case "Fireworkball":
                CanvasController.CannonValueTMP.text 
                    = CanvasController.DatabaseController.Fireworkball.ToString();
                CanvasController.CurrentCannonTMP2.text 
                    = CanvasController.DatabaseController.Fireworkball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text 
                    = CanvasController.DatabaseController.Fireworkball.ToString();

                if (CanvasController.DatabaseController.Fireworkball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text  = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.red;
                }
                else 
                {
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.white;
                }
                break;

            // Same display rule, driven by the Healball count.
            case "Healball":
                CanvasController.CannonValueTMP.text 
                    = CanvasController.DatabaseController.Healball.ToString();
                CanvasController.CurrentCannonTMP2.text 
                    = CanvasController.DatabaseController.Healball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text 
                    = CanvasController.DatabaseController.Healball.ToString();

                if (CanvasController.DatabaseController.Healball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text  = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.red;
                }
                else 
                {
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.white;
                }
                break;

            // Same display rule, driven by the Snowball count.
            case "Snowball":
                CanvasController.CannonValueTMP.text 
                    = CanvasController.DatabaseController.Snowball.ToString();
                CanvasController.CurrentCannonTMP2.text 
                    = CanvasController.DatabaseController.Snowball.ToString();
                CanvasController.CurrentCannonTMPAndroid.text 
                    = CanvasController.DatabaseController.Snowball.ToString();

                if (CanvasController.DatabaseController.Snowball >= 1000000)
                {
                    CanvasController.CurrentCannonTMP.text  = "∞";
                    CanvasController.CurrentCannonTMP2.text = "∞";
                    CanvasController.CurrentCannonTMPAndroid.text = "∞";
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.red;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.red;
                }
                else 
                {
                    CanvasController.CurrentCannonTMP.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMP2.color = UnityEngine.Color.white;
                    CanvasController.CurrentCannonTMPAndroid.color = UnityEngine.Color.white;
                }
                break;

            // An unlisted name leaves all texts and colours unchanged.
            default:
                break;
        }
    }

    /// <summary>
    /// Plays the shot for one attack. It turns the ship toward the target and spawns cannonballs,
    /// or harpoons when TargetType is 2, each staggered by 0.1 s. The sign of damage chooses
    /// between heal and hit, and cannon_type chooses the prefab and the base count. A missing
    /// player or target ends the call before any sound, sprite change or spawn.
    /// </summary>
    void FireContinue(GameObject player, 
						bool isGunpowder, 
						bool isArmor, 
						int damage, 
						int TargetType, 
                        GameObject Target,
						bool isCrit,
						int cannon_type)
    {
        if (Target == null || player == null)
        {
            return;
        }

        // The vector runs from the target to the shooter, so the angle and the UP, RIGHT, DOWN and
        // LEFT labels below all refer to that direction.
        Vector2 directionToTarget = player.transform.position - Target.transform.position;
        float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;
        
        // Round the angle
        var newDirection = RoundToNearestAngle(angle);

        PlayerMovementController pmc = player.GetComponent<PlayerMovementController>();
        Player p = player.GetComponent<Player>();

        // The fire sound plays only on the shooter's own client. Every other client still sees the
        // sprite change and the projectiles.
        if (p != null && p.FireAudioSource != null
            && NetworkClient.localPlayer != null && player == NetworkClient.localPlayer.gameObject)
        { 
            p.FireAudioSource.Play(); 
        }

        // Both indices stay 0 while the ship is moving. A random pair is chosen only when the
        // movement destination equals the current position, that is, when the ship is standing
        // still.
        int randomFrontSprite = 0;
        int randomBackSprite = 0;

        if (newDirection == 315) // UP
        {
            // For the 315 and 135 directions, the front and back sprites are 1 and 3 in random
            // order. For 225 and 45 they are 0 and 2. The flag passed to FireEffect is true for
            // the first pair and false for the second.
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 1 : 3;
                randomBackSprite = randomFrontSprite == 1 ? 3 : 1;
            }
            p.FireEffect(true);
        }
        else if (newDirection == 225) // RIGHT
        {            
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 0 : 2;
                randomBackSprite = randomFrontSprite == 0 ? 2 : 0;
            }
            p.FireEffect(false);
        }
        else if (newDirection == 135) // DOWN
        {
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 1 : 3;
                randomBackSprite = randomFrontSprite == 1 ? 3 : 1;
            }
            p.FireEffect(true);
        }
        else if (newDirection == 45) // LEFT
        {
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 0 : 2;
                randomBackSprite = randomFrontSprite == 0 ? 2 : 0;
            }
            p.FireEffect(false);
        }
        // Below one third of full health the indices shift into the damaged sprite range. For
        // example, with FullHp 300 the threshold is 100, so at Hp 99 a front sprite of 1 becomes 5
        // and a back sprite of 3 becomes 7.
        if (p.Hp < p.FullHp / 3)
        {
            randomFrontSprite += 4;
            randomBackSprite += 4;
        }

        // The sprite is only swapped when the ship shows neither of the chosen pair. A ship
        // already facing either way of the pair keeps its look, and _lastIndex records the new
        // choice. Nothing happens unless DesignSprites holds more than five entries.
        if (pmc.DesignSprites.Count > 5 && 
            pmc.ShipSprite.sprite != pmc.DesignSprites[randomFrontSprite]
            && pmc.ShipSprite.sprite != pmc.DesignSprites[randomBackSprite])
        {
            pmc.ShipSprite.sprite = pmc.DesignSprites[randomFrontSprite];
            pmc._lastIndex = randomFrontSprite;
        }

        p = null;
        pmc = null;

        // A negative damage marks a heal shot. From here on only the magnitude is used, and the
        // IsHeal flag carries the sign.
        bool isHeal = damage < 0;
        damage = System.Math.Abs(damage);
        GameObject Prefab = null;
        int CannonballAmount = 0;
        bool isFirework = false;
        float cooldown = 0f;

        // Harpoons use their own prefab. For every other target type, cannon_type chooses the
        // prefab and how many balls a player target gets.
        if (TargetType != 2) // not harpoon
        {
            switch (cannon_type)
            {
                // Types 1, 3 and 4 give two balls. Type 2, the firework, gives three and sets
                // IsFirework. Any other value leaves Prefab null and the count 0.
                case 1: // Hollowball
                    Prefab = HollowballPrefab;
                    CannonballAmount = 2;
                    break;

                case 2: // Fireworkball
                    Prefab = FireworkballPrefab;
                    CannonballAmount = 3;
                    isFirework = true;
                    break;

                case 3: // Healball
                    Prefab = HealballPrefab;
                    CannonballAmount = 2;
                    break;

                case 4: // Snowball
                    Prefab = SnowballPrefab;
                    CannonballAmount = 2;
                    break;

                default:
                    break;
            }
        }

        switch (TargetType)
        {
            case 0: // player
                // Against players, a critical shot adds two balls to the type's base count. For
                // example, a critical firework fires 3 + 2 = 5 balls, with CannonCount 4 and
                // cooldowns of 0, 0.1, 0.2, 0.3 and 0.4 s.
                int pCount = isCrit ? CannonballAmount + 2 : CannonballAmount;
                for (int i = 0; i < pCount; i++)
                {
                    GameObject cannon =
                        Instantiate(Prefab,
                        transform.position,
                        Quaternion.identity);

                    CannonballMovement cannonball = cannon.GetComponent<CannonballMovement>();

                    if (isHeal)
                    {
                        cannonball.IsHeal = true;
                    }

                    // Each ball is told its position in the volley, given by Index, and the last
                    // position, given by CannonCount. It also gets a start delay, given by
                    // Cooldown, so the volley can be spread out over time.
                    cannonball.Index = i;
                    cannonball.Damage = damage;
                    cannonball.isGunpowder = isGunpowder;
                    cannonball.isArmor = isArmor;
                    cannonball.Speed = Random.Range(0.065f, 0.08f);
                    cannonball.Player = player;
                    cannonball.Target = Target;
                    cannonball.isCrit = isCrit;
                    cannonball.IsFirework = isFirework;
                    cannonball.Cooldown = cooldown;
                    cannonball.CannonCount = pCount - 1;

                    // Each following ball starts 0.1 s later than the one before it.
                    cooldown += 0.1f;
                }

                // Only the shooter's own client takes the ammo cost of one ball from its stock, so
                // the other clients spawn visuals without spending anything.
                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseCannonAmount(1, TargetType, damage);
                    
                break;

            case 1: // botwarship
            case 5: // enemy guard
                // Bot warships and enemy guards ignore the type's base count. They always get 2
                // balls, or 4 on a critical hit, even for fireworks.
                int bCount = isCrit ? 4 : 2;
                for (int i = 0; i < bCount; i++)
                {
                    GameObject cannon =
                        Instantiate(Prefab,
                        transform.position,
                        Quaternion.identity);

                    CannonballMovement cannonball = cannon.GetComponent<CannonballMovement>();

                    if (isHeal)
                    {
                        cannonball.IsHeal = true;
                    }

                    cannonball.Index = i;
                    cannonball.Damage = damage;
                    cannonball.isGunpowder = isGunpowder;
                    cannonball.isArmor = isArmor;
                    cannonball.Speed = Random.Range(0.065f, 0.08f);
                    cannonball.Player = player;
                    cannonball.Target = Target;
                    cannonball.isCrit = isCrit;
                    cannonball.IsFirework = isFirework;
                    cannonball.Cooldown = cooldown;
                    cannonball.CannonCount = bCount - 1;

                    cooldown += 0.1f;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseCannonAmount(1, TargetType, damage);
                    
                break;

            // The harpoon volley is always two shots with CannonCount 1, whatever the crit flag.
            // It never sets IsHeal, and IsFirework stays false because no cannon type was chosen.
            case 2: // harpoon
                for (int i = 0; i < 2; i++)
                {
                    GameObject harpoon =
                        Instantiate(HarpoonPrefab,
                        transform.position,
                        Quaternion.identity);

                    CannonballMovement cannonball = harpoon.GetComponent<CannonballMovement>();
                    cannonball.Index = i;
                    cannonball.Damage = damage;
                    cannonball.isGunpowder = isGunpowder;
                    cannonball.isArmor = isArmor;
                    // Harpoons get a slightly slower random speed range than cannonballs.
                    cannonball.Speed = Random.Range(0.055f, 0.075f);
                    cannonball.Player = player;
                    cannonball.Target = Target;
                    cannonball.isCrit = isCrit;
                    cannonball.IsFirework = isFirework;
                    cannonball.Cooldown = cooldown;
                    cannonball.CannonCount = 1;

                    cooldown += 0.1f;
                }

                // A harpoon volley costs 2 on the shooter's client, unlike the cost of 1 for ball
                // volleys.
                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseCannonAmount(2, TargetType, damage);
                    
                break;

            case 3: // flagship
            case 6: // super npc
                // Flagships and super NPCs follow the same fixed 2, or 4 on crit, rule as bot
                // warships.
                int fCount = isCrit ? 4 : 2;
                for (int i = 0; i < fCount; i++)
                {
                    GameObject cannon =
                        Instantiate(Prefab,
                        transform.position,
                        Quaternion.identity);

                    CannonballMovement cannonball = cannon.GetComponent<CannonballMovement>();
                    if (isHeal)
                    {
                        cannonball.IsHeal = true;
                    }

                    cannonball.Index = i;
                    cannonball.Damage = damage;
                    cannonball.isGunpowder = isGunpowder;
                    cannonball.isArmor = isArmor;
                    cannonball.Speed = Random.Range(0.065f, 0.08f);
                    cannonball.Player = player;
                    cannonball.Target = Target;
                    cannonball.isCrit = isCrit;
                    cannonball.IsFirework = isFirework;
                    cannonball.Cooldown = cooldown;
                    cannonball.CannonCount = fCount - 1;

                    cooldown += 0.1f;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseCannonAmount(1, TargetType, damage);
                
                break;

            case 4: // kraken
                // The kraken volley is also 2, or 4 on crit.
                int kCount = isCrit ? 4 : 2;
                for (int i = 0; i < kCount; i++)
                {
                    GameObject cannon =
                        Instantiate(Prefab,
                        transform.position,
                        Quaternion.identity);

                    CannonballMovement cannonball = cannon.GetComponent<CannonballMovement>();
                    if (isHeal)
                    {
                        cannonball.IsHeal = true;
                    }

                    cannonball.Index = i;
                    cannonball.Damage = damage;
                    cannonball.isGunpowder = isGunpowder;
                    cannonball.isArmor = isArmor;
                    // Kraken shots use one fixed speed instead of a random one, so all the balls
                    // in the volley travel at the same pace.
                    cannonball.Speed = 0.07f;
                    cannonball.Player = player;
                    cannonball.Target = Target;
                    cannonball.isCrit = isCrit;
                    cannonball.IsFirework = isFirework;
                    cannonball.Cooldown = cooldown;
                    cannonball.CannonCount = kCount - 1;

                    cooldown += 0.1f;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseCannonAmount(1, TargetType, damage);
                
                break;

            // Any other target type returns without spawning anything or spending ammo.
            default:
                return;
        }
    }

    /// <summary>
    /// The rocket version of FireContinue. It applies the same null exit, sound, facing and sprite
    /// rules, then spawns a single rocket for target types 0, 1, 3, 4, 5 and 6 and charges one
    /// rocket on the shooter's client. Rockets never carry a crit or heal flag.
    /// </summary>
    void RocketContinue(GameObject player,
                        bool isGunpowder,
                        bool isArmor,
                        int damage,
                        int TargetType,
                        GameObject Target)
    {
        if (Target == null || player == null)
        {
            return;
        }

        Vector2 directionToTarget = player.transform.position - Target.transform.position;
        float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;

        var newDirection = RoundToNearestAngle(angle);

        PlayerMovementController pmc = player.GetComponent<PlayerMovementController>();
        Player p = player.GetComponent<Player>();

        if (p != null && p.FireAudioSource != null
            && NetworkClient.localPlayer != null && player == NetworkClient.localPlayer.gameObject)
        { 
            p.FireAudioSource.Play(); 
        }

        int randomFrontSprite = 0;
        int randomBackSprite = 0;

        if (newDirection == 315) // UP
        {
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 1 : 3;
                randomBackSprite = randomFrontSprite == 1 ? 3 : 1;
            }
            p.FireEffect(true);
        }
        else if (newDirection == 225) // RIGHT
        {            
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 0 : 2;
                randomBackSprite = randomFrontSprite == 0 ? 2 : 0;
            }
            p.FireEffect(false);
        }
        else if (newDirection == 135) // DOWN
        {
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 1 : 3;
                randomBackSprite = randomFrontSprite == 1 ? 3 : 1;
            }
            p.FireEffect(true);
        }
        else if (newDirection == 45) // LEFT
        {
            if (pmc.Destination == new Vector2(player.transform.position.x, player.transform.position.y))
            {
                randomFrontSprite = Random.Range(0, 2) == 0 ? 0 : 2;
                randomBackSprite = randomFrontSprite == 0 ? 2 : 0;
            }
            p.FireEffect(false);
        }
        if (p.Hp < p.FullHp / 3)
        {
            randomFrontSprite += 4;
            randomBackSprite += 4;
        }

        // The sprite swap has the same rule as in FireContinue: it happens only when the current
        // sprite matches neither of the chosen pair. Here no size check is made on DesignSprites
        // before indexing it.
        if (pmc.ShipSprite.sprite != pmc.DesignSprites[randomFrontSprite] && pmc.ShipSprite.sprite != pmc.DesignSprites[randomBackSprite])
        { 
            pmc.ShipSprite.sprite = pmc.DesignSprites[randomFrontSprite];
            pmc._lastIndex = randomFrontSprite;
        }

        p = null;
        pmc = null;

        // The sign of damage is dropped without setting a heal flag, so a negative value fires an
        // ordinary rocket with the positive amount.
        damage = System.Math.Abs(damage);

        switch(TargetType)
        {
            case 0: // player
                // The loop runs once, so each call gives exactly one rocket with Index 0.
                for (int i = 0; i < 1; i++)
                {
                    GameObject rocket = 
						Instantiate(RocketPrefab, 
						transform.position, 
						Quaternion.identity);

                    RocketMovement rocketMovement 		= rocket.GetComponent<RocketMovement>();

					rocketMovement.Index 			= i;
                    rocketMovement.Damage 			= damage;
					rocketMovement.isGunpowder 		= isGunpowder;
					rocketMovement.isArmor 			= isArmor;
					rocketMovement.Player 			= player;
					rocketMovement.Target 			= Target;
					// Crit is forced off for every rocket, whatever the fire order said.
					rocketMovement.isCrit 			= false;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseRocketAmount(1, TargetType, damage);

                break;
                
            case 1: // botwarship
            case 5: // enemy guard
                for (int i = 0; i < 1; i++)
                {
                    GameObject rocket = 
						Instantiate(RocketPrefab, 
						transform.position, 
						Quaternion.identity);

                    RocketMovement rocketMovement 		= rocket.GetComponent<RocketMovement>();

					rocketMovement.Index 			= i;
                    rocketMovement.Damage 			= damage;
					rocketMovement.isGunpowder 		= isGunpowder;
					rocketMovement.isArmor 			= isArmor;
					rocketMovement.Player 			= player;
					rocketMovement.Target 			= Target;
					rocketMovement.isCrit 			= false;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseRocketAmount(1, TargetType, damage);

                break;

            // Flagship and super targets get the same single rocket and the same cost of one.
            case 3: // flagship                
            case 6: // super
                for (int i = 0; i < 1; i++)
                {
                    GameObject rocket = 
						Instantiate(RocketPrefab, 
						transform.position, 
						Quaternion.identity);

                    RocketMovement rocketMovement 		= rocket.GetComponent<RocketMovement>();

					rocketMovement.Index 			= i;
                    rocketMovement.Damage 			= damage;
					rocketMovement.isGunpowder 		= isGunpowder;
					rocketMovement.isArmor 			= isArmor;
					rocketMovement.Player 			= player;
					rocketMovement.Target 			= Target;
					rocketMovement.isCrit 			= false;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseRocketAmount(1, TargetType, damage);

                break;
                
            case 4: // kraken
                for (int i = 0; i < 1; i++)
                {
                    GameObject rocket = 
						Instantiate(RocketPrefab, 
						transform.position, 
						Quaternion.identity);

                    RocketMovement rocketMovement 		= rocket.GetComponent<RocketMovement>();

					rocketMovement.Index 			= i;
                    rocketMovement.Damage 			= damage;
					rocketMovement.isGunpowder 		= isGunpowder;
					rocketMovement.isArmor 			= isArmor;
					rocketMovement.Player 			= player;
					rocketMovement.Target 			= Target;
					rocketMovement.isCrit 			= false;
                }

                if (player.gameObject == NetworkClient.localPlayer.gameObject)
                    DecreaseRocketAmount(1, TargetType, damage);

                break;

            // TargetType 2, the harpoon type, lands here like any unknown value, so no rocket is
            // fired and no rocket is charged.
            default:
                return;
        }
    }
}
