/*
 * Handles the bookkeeping after a shot and the server-side side of a hit. The two Decrease methods
 * take ammunition out of the counters on CanvasController.DatabaseController and copy the new
 * counts onto the on-screen labels. They pass each changed counter to UpdateValue, credit Ep and
 * add the damage to a per-target-category total, then call the same chain of refresh methods.
 * CalculateFireCooldown turns the Cannon*E counts into a per-ball cooldown. TakeDamageServer
 * lowers a target's Hp on the server and tells the target's client about the hit. On a kill it
 * also notifies the shooter's client, schedules the target's destruction and broadcasts a
 * kill-list entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;
using TMPro;
using UnityEngine.UI;

public partial class AttackSystem : NetworkBehaviour
{
    /// <summary>
    /// shootType 1 takes the cannon-ball path and 2 takes the harpoon path. Any other value skips
    /// ammo and Ep and only records damage and refreshes. enemyType picks the damage total: 0 goes
    /// to PlayerDamage, 1 to 3 to NpcDamage, 4 to TowerDamage, and any other value adds to none.
    /// The damage argument is added exactly as passed in.
    /// </summary>
    private void DecreaseCannonAmount(int shootType, int enemyType, int damage)
    {
        // Stays at 1 when Cannon matches none of the cases, so Ep is still credited, at ×1, for an
        // unknown ball type.
        float epMultiplicator = 1f;
        if (shootType == 1)
        {
            // Every case follows the same steps. It subtracts CalculateTotalBalls() from that
            // ball's counter, so one shot spends as many balls as that method returns. It then
            // writes the count to the three shared current-cannon labels and the two labels for
            // that type, passes the counter to UpdateValue and sets the label colour.
            switch (Cannon)
            {
                case "Hollowball":
                    // The ref-passed field is changed before UpdateValue is called, so UpdateValue
                    // receives the count after the shot.
                    CanvasController.DatabaseController.Hollowball -= CanvasController.BallController.CalculateTotalBalls();
                    CanvasController.CurrentCannonTMP.text = CanvasController.DatabaseController.Hollowball.ToString();
                    CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Hollowball.ToString();
                    CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Hollowball.ToString();
                    CanvasController.HollowballCountTMP.text = CanvasController.DatabaseController.Hollowball.ToString();
                    CanvasController.HollowballCountTMPAndroid.text = CanvasController.DatabaseController.Hollowball.ToString();

                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Hollowball, "Hollowball", "PrivateUpdate");

                    // At 1000000 or more, the three current-cannon labels show ∞ in red, while the
                    // two type-specific labels keep the plain number. The else branch sets white
                    // again, because the current-cannon labels are shared by all ball types and
                    // may still be red from a type shown earlier.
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
                    // The Ep multipliers are Hollowball 1, Eliteball 1.5, Fireworkball 2, Healball
                    // 1.5 and Snowball 1.5.
                    epMultiplicator = 1f;
                    break;
                case "Eliteball":
                    CanvasController.DatabaseController.Eliteball -= CanvasController.BallController.CalculateTotalBalls();
                    CanvasController.CurrentCannonTMP.text = CanvasController.DatabaseController.Eliteball.ToString();
                    CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Eliteball.ToString();
                    CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Eliteball.ToString();
                    CanvasController.EliteballCountTMP.text = CanvasController.DatabaseController.Eliteball.ToString();
                    CanvasController.EliteballCountTMPAndroid.text = CanvasController.DatabaseController.Eliteball.ToString();

                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Eliteball, "Eliteball", "PrivateUpdate");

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
                    epMultiplicator = 1.5f;
                    break;
                case "Fireworkball":
                    CanvasController.DatabaseController.Fireworkball -= CanvasController.BallController.CalculateTotalBalls();
                    CanvasController.CurrentCannonTMP.text = CanvasController.DatabaseController.Fireworkball.ToString();
                    CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Fireworkball.ToString();
                    CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Fireworkball.ToString();
                    CanvasController.FireworkballCountTMP.text = CanvasController.DatabaseController.Fireworkball.ToString();
                    CanvasController.FireworkballCountTMPAndroid.text = CanvasController.DatabaseController.Fireworkball.ToString();

                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Fireworkball, "Fireworkball", "PrivateUpdate");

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
                    epMultiplicator = 2f;
                    break;
                case "Healball":
                    CanvasController.DatabaseController.Healball -= CanvasController.BallController.CalculateTotalBalls();
                    CanvasController.CurrentCannonTMP.text = CanvasController.DatabaseController.Healball.ToString();
                    CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Healball.ToString();
                    CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Healball.ToString();
                    CanvasController.HealballCountTMP.text = CanvasController.DatabaseController.Healball.ToString();
                    CanvasController.HealballCountTMPAndroid.text = CanvasController.DatabaseController.Healball.ToString();

                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Healball, "HealBall", "PrivateUpdate");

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
                    epMultiplicator = 1.5f;
                    break;
                case "Snowball":
                    CanvasController.DatabaseController.Snowball -= CanvasController.BallController.CalculateTotalBalls();
                    CanvasController.CurrentCannonTMP.text = CanvasController.DatabaseController.Snowball.ToString();
                    CanvasController.CurrentCannonTMP2.text = CanvasController.DatabaseController.Snowball.ToString();
                    CanvasController.CurrentCannonTMPAndroid.text = CanvasController.DatabaseController.Snowball.ToString();
                    CanvasController.SnowballCountTMP.text = CanvasController.DatabaseController.Snowball.ToString();
                    CanvasController.SnowballCountTMPAndroid.text = CanvasController.DatabaseController.Snowball.ToString();

                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Snowball, "Snowball", "PrivateUpdate");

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
                    epMultiplicator = 1.5f;
                    break;
            }
            // While isGunpowder is set, each cannon shot also uses one gunpowder. At a count of 1
            // or less, GunpowderVoid runs first and the count is forced to 0 instead of
            // decremented. For example, 1 goes to GunpowderVoid then 0, and 5 goes to 4.
            if (isGunpowder)
            {
                if (CanvasController.DatabaseController.Gunpowder <= 1)
                {
                    GunpowderVoid();
                    CanvasController.DatabaseController.Gunpowder = 0;
                }
                else
                {
                    CanvasController.DatabaseController.Gunpowder -= 1;
                }

                // Called in both branches, so the forced 0 is also passed on.
                CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Gunpowder, "Gunpowder", "PrivateUpdate");

                CanvasController.GunpowderCountTMP.text = CanvasController.DatabaseController.Gunpowder.ToString();
                CanvasController.GunpowderCountTMPAndroid.text = CanvasController.DatabaseController.Gunpowder.ToString();

            }

            // The Ep base is the sum of the six Cannon*E counters, independent of how many balls
            // the shot used.
            int BallDamageWriter = CanvasController.DatabaseController.Cannon15E + CanvasController.DatabaseController.Cannon30E + CanvasController.DatabaseController.Cannon45E + CanvasController.DatabaseController.Cannon60E + CanvasController.DatabaseController.Cannon75E + CanvasController.DatabaseController.Cannon90E;
            // The int cast truncates toward zero. For example, a sum of 7 with Eliteball gives 7 ×
            // 1.5 = 10.5, credited as 10.
            int incrementedBallDamageWrite = (int)(epMultiplicator * BallDamageWriter);
            CanvasController.DatabaseController.Ep += incrementedBallDamageWrite;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Ep, "Ep", "PrivateUpdate");
        }
        else if (shootType == 2)
        {
            // A harpoon shot always costs exactly one harpoon, whatever CalculateTotalBalls
            // returns, and this branch credits no Ep.
            switch (Harpoon)
            {
                case "Woodharpoon":
                    // Only counts above 1 are decremented. A count of 1 or less goes to the else
                    // branch and becomes 0, so 1 ends at 0 just as a decrement would, and 0 or
                    // below is reset to 0 rather than reduced further.
                    if (CanvasController.DatabaseController.Woodharpoon > 1)
                    {
                        CanvasController.DatabaseController.Woodharpoon -= 1;
                        CanvasController.CurrentHarpoonTMP.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                        CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                        CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                        CanvasController.WoodharpoonCountTMP.text = CanvasController.DatabaseController.Woodharpoon.ToString();
                        CanvasController.WoodharpoonCountTMPAndroid.text = CanvasController.DatabaseController.Woodharpoon.ToString();

                        // The same ∞-in-red rule as the cannon labels, checked only after a
                        // decrement.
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
                    }
                    else
                    {
                        // This branch writes the literal "0" to the labels instead of formatting
                        // the counter.
                        CanvasController.DatabaseController.Woodharpoon = 0;
                        CanvasController.CurrentHarpoonTMP.text = "0";
                        CanvasController.CurrentHarpoonTMP2.text = "0";
                        CanvasController.CurrentHarpoonTMPAndroid.text = "0";
                        CanvasController.WoodharpoonCountTMP.text = "0";
                        CanvasController.WoodharpoonCountTMPAndroid.text = "0";

                    }
                    // Runs after either branch, so the decremented or zeroed count is passed to
                    // UpdateValue.
                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Woodharpoon, "Woodharpoon", "PrivateUpdate");
                    break;
                case "Eliteharpoon":
                    if (CanvasController.DatabaseController.Eliteharpoon > 1)
                    {
                        CanvasController.DatabaseController.Eliteharpoon -= 1;
                        CanvasController.CurrentHarpoonTMP.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                        CanvasController.CurrentHarpoonTMP2.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                        CanvasController.CurrentHarpoonTMPAndroid.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                        CanvasController.EliteharpoonCountTMP.text = CanvasController.DatabaseController.Eliteharpoon.ToString();
                        CanvasController.EliteharpoonCountTMPAndroid.text = CanvasController.DatabaseController.Eliteharpoon.ToString();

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
                    }
                    else
                    {
                        CanvasController.DatabaseController.Eliteharpoon = 0;
                        CanvasController.CurrentHarpoonTMP.text = "0";
                        CanvasController.CurrentHarpoonTMP2.text = "0";
                        CanvasController.CurrentHarpoonTMPAndroid.text = "0";
                        CanvasController.EliteharpoonCountTMP.text = "0";
                        CanvasController.EliteharpoonCountTMPAndroid.text = "0";

                    }
                    CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Eliteharpoon, "Eliteharpoon", "PrivateUpdate");
                    break;
            }
        }


        // This damage bookkeeping runs for every shootType, including values that matched neither
        // ammo branch.
        if (enemyType == 0)
        {
            CanvasController.DatabaseController.PlayerDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.PlayerDamage, "PlayerDamage", "PrivateUpdate");
        }
        else if (enemyType == 1 || enemyType == 2 || enemyType == 3)
        {
            CanvasController.DatabaseController.NpcDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.NpcDamage, "NpcDamage", "PrivateUpdate");
        }
        else if (enemyType == 4)
        {
            CanvasController.DatabaseController.TowerDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.TowerDamage, "TowerDamage", "PrivateUpdate");
        }

        // Runs after every counter change in this method. It recalculates the ball maximum,
        // movement speed, Hp, the player UI and the next design Ep, in that order, so each of
        // those reads the updated database values.
        CanvasController.BallController.CalculateTotalBallsMax();
        PlayerMovementController.SpeedController();
        Player.HpController();
        Player.UpdateUIController();
        CanvasController.CalculateNextDesignEp();
    }

    /// <summary>
    /// Spends one rocket per call and credits Ep with CalculateTotalBalls(), with no multiplier.
    /// Damage is routed with the same enemyType rules as DecreaseCannonAmount, and the same refresh
    /// chain follows. shootType is not read.
    /// </summary>
    private void DecreaseRocketAmount(int shootType, int enemyType, int damage)
    {
        // Read before any counter changes in this method, so the Ep credit uses the ball total as
        // it stood at the time of the shot.
        int BallDamageWriter = CanvasController.BallController.CalculateTotalBalls();
        CanvasController.DatabaseController.Rocket -= 1;
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Rocket, "Rocket", "PrivateUpdate");

        CanvasController.DatabaseController.Ep += BallDamageWriter;
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Ep, "Ep", "PrivateUpdate");

        // Unlike the cannon and harpoon paths, the rocket labels get no ∞ or colour handling.
        CanvasController.RocketCountTMP.text = CanvasController.DatabaseController.Rocket.ToString();
        CanvasController.RocketCountTMPAndroid.text = CanvasController.DatabaseController.Rocket.ToString();

        // The categories are 0 for player, 1 to 3 for NPC and 4 for tower. Other values record no
        // damage.
        if (enemyType == 0)
        {
            CanvasController.DatabaseController.PlayerDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.PlayerDamage, "PlayerDamage", "PrivateUpdate");

        }
        else if (enemyType == 1 || enemyType == 2 || enemyType == 3)
        {
            CanvasController.DatabaseController.NpcDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.NpcDamage, "NpcDamage", "PrivateUpdate");
        }
        else if (enemyType == 4)
        {
            CanvasController.DatabaseController.TowerDamage += damage;

            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.TowerDamage, "TowerDamage", "PrivateUpdate");
        }
        // The same refresh sequence as at the end of DecreaseCannonAmount, run after the rocket
        // and Ep changes.
        CanvasController.BallController.CalculateTotalBallsMax();
        PlayerMovementController.SpeedController();
        Player.HpController();
        Player.UpdateUIController();
        CanvasController.CalculateNextDesignEp();
    }


    /// <summary>
    /// For "priv", it returns a weighted sum of the Cannon*E counts divided by the ball total. The
    /// weights are 4, 3.75, 3.5, 3.25, 3 and 3. For example, Cannon15E = 2, Cannon30E = 2 and a
    /// ball total of 4 gives (8 + 7.5) / 4 = 3.875. Any other string returns 999999.
    /// </summary>
    private float CalculateFireCooldown(string t)
    {
        if (t == "priv")
        {
            float incrementedBallDamageWrite = (float)((CanvasController.DatabaseController.Cannon15E * 4f) + (CanvasController.DatabaseController.Cannon30E * 3.75f) + (CanvasController.DatabaseController.Cannon45E * 3.5f) + (CanvasController.DatabaseController.Cannon60E * 3.25f) + (CanvasController.DatabaseController.Cannon75E * 3f) + (CanvasController.DatabaseController.Cannon90E * 3f));
            // The numerator is a float, so this is float division. A ball total of 0 yields
            // Infinity, or NaN when the weighted sum is also 0, rather than throwing.
            return (incrementedBallDamageWrite / CanvasController.BallController.CalculateTotalBalls());
        }
        else
        {
            return (999999.0f);
        }

    }

    /// <summary>
    /// Mirror's [Server] attribute makes the body run only where a server is active. A call on a
    /// pure client returns without changing Hp.
    /// </summary>
    [Server]
    public void TakeDamageServer(GameObject Player, GameObject Shooter, int Damage) //Serverden kullanılan can azaltılması fonksiyonu.
    {
        // A Damage of 0 marks a kill: Damage is replaced by the target's current Hp, so the
        // subtraction lands Hp exactly on 0. A positive Damage that takes Hp to 0 or below does
        // not set isKill here, so no kill handling runs for it.
        bool isKill = false;

        if (Damage == 0)
        {
            Damage = Player.GetComponent<Player>().Hp;
            isKill = true;
        }


        // Hp is changed on the server's copy of the Player component.
        Player.GetComponent<Player>().Hp -= Damage;

        // The RPC goes to the target's own client connection and carries the damage actually
        // applied, which is the former Hp in the kill case.
        TakeDamageRpc(Player.GetComponent<NetworkIdentity>().connectionToClient, Shooter, Damage);

        if (isKill == true)
        {
            Player shooterplayer = Shooter.GetComponent<Player>();
            Player targetplayer = Player.GetComponent<Player>();

            // The shooter's client is notified through PrizeDisplay, with two empty lists.
            PrizeDisplay(Shooter.GetComponent<NetworkIdentity>().connectionToClient, new List<string>(), new List<int>());
            // Destruction is delayed through a coroutine instead of done immediately, so the RPCs
            // above are sent while the target object still exists.
            StartCoroutine(DestroyPlayer(Player));

            // Uses a TextMeshPro rich-text colour tag around the bracketed fleet. For example,
            // fleet "A" and name "B" give "<color=#FFFF00>[A]</color> B".
            string shooterName = "<color=#FFFF00>[" + shooterplayer.Fleet + "]</color> " + shooterplayer.Name;
            string playerName = "<color=#FFFF00>[" + targetplayer.Fleet + "]</color> " + targetplayer.Name;

            // If the CanvasController reference is not set, it is looked up by the scene object
            // name "CanvasController" before the kill-list broadcast.
            if (CanvasController == null)
            {
                CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();
            }

            CanvasController.CanvasControllerNetwork.UpdateKillListRPC(shooterName, playerName);
        }
    }

    /// <summary>
    /// Waits 1.5 seconds, then destroys the player across the network through
    /// NetworkServer.Destroy.
    /// </summary>
    IEnumerator DestroyPlayer(GameObject player)
    {
        yield return new WaitForSeconds(1.5f);
        // The object may already have been destroyed during the wait. Unity's overloaded null
        // check then reports it as null, so Destroy is not called a second time.
        if (player != null)
        {
            NetworkServer.Destroy(player);
        }
    }
}
