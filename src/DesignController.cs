/*
 * Holds a fixed table of ship designs with their stats and unlock rules, and lets the local player
 * switch to one of them. Awake copies two inspector-edited sprite lists into name-keyed
 * dictionaries, and ChangeDesign later reads one of them for the ship picture. ChangeDesign checks
 * on the client whether the player may use the chosen design. It then sends ChangeDesignCMD,
 * stores the name in DatabaseController and refreshes the UI image. On the server the command
 * accepts only the "Private" tag and a sender that owns the target player object, then sets that
 * player's design name.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class DesignController : NetworkBehaviour
{
    /// <summary>
    /// Keys must equal each entry's Name, since ChangeDesign looks up by DesignInfo.Name but then
    /// sends and stores design.Name. Only Name, Ep, EliteShip and AdminShip are read in this class.
    /// Entries with eliteShip true and adminShip false unlock by Ep alone, rising from 0 for Boat
    /// to 1750000 for Elite9. Elite entries with adminShip true need Admin. For entries with
    /// eliteShip false, ChangeDesign never reads the adminShip flag or the Ep value.
    /// </summary>
    public Dictionary<string, DesignFeatures> DesignFeaturesDict = new Dictionary<string, DesignFeatures>
    {
        {
            "Boat", new DesignFeatures(
                name: "Boat",
                hp: 20000,
                speed: 0.03f,
                cannon: 15,
                ep: 0,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite1", new DesignFeatures(
                name: "Elite1",
                hp: 75000,
                speed: 0.035f,
                cannon: 75,
                ep: 5000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite2", new DesignFeatures(
                name: "Elite2",
                hp: 77500,
                speed: 0.036f,
                cannon: 76,
                ep: 10000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite3", new DesignFeatures(
                name: "Elite3",
                hp: 80000,
                speed: 0.037f,
                cannon: 77,
                ep: 20000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite4", new DesignFeatures(
                name: "Elite4",
                hp: 82500,
                speed: 0.038f,
                cannon: 78,
                ep: 50000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite5", new DesignFeatures(
                name: "Elite5",
                hp: 85000,
                speed: 0.039f,
                cannon: 79,
                ep: 100000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite6", new DesignFeatures(
                name: "Elite6",
                hp: 87500,
                speed: 0.040f,
                cannon: 80,
                ep: 200000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite7", new DesignFeatures(
                name: "Elite7",
                hp: 90000,
                speed: 0.041f,
                cannon: 81,
                ep: 485000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite8", new DesignFeatures(
                name: "Elite8",
                hp: 92500,
                speed: 0.042f,
                cannon: 82,
                ep: 895000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite9", new DesignFeatures(
                name: "Elite9",
                hp: 95000,
                speed: 0.043f,
                cannon: 83,
                ep: 1750000,
                eliteShip: true,
                adminShip: false
            )
        },
        {
            "Elite18", new DesignFeatures(
                name: "Elite18",
                hp: 97500,
                speed: 0.15f,
                cannon: 83,
                ep: 0,
                eliteShip: true,
                adminShip: true
            )
        },
        {
            "Elite21", new DesignFeatures(
                name: "Elite21",
                hp: 97500,
                speed: 0.15f,
                cannon: 83,
                ep: 0,
                eliteShip: true,
                adminShip: true
            )
        },

        {
            "Elite27", new DesignFeatures(
                name: "Elite27",
                hp: 97500,
                speed: 0.15f,
                cannon: 83,
                ep: 0,
                eliteShip: true,
                adminShip: true
            )
        },

        {
            "Frostbite", new DesignFeatures(
                name: "Frostbite",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "Hellhammer", new DesignFeatures(
                name: "Hellhammer",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },
        {
            "GhostKilimatu", new DesignFeatures(
                name: "GhostKilimatu",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "GhostRider", new DesignFeatures(
                name: "GhostRider",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "Nerus", new DesignFeatures(
                name: "Nerus",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "GrandFinn", new DesignFeatures(
                name: "GrandFinn",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "SeaScare", new DesignFeatures(
                name: "SeaScare",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "RedBaron", new DesignFeatures(
                name: "RedBaron",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "Sagitta", new DesignFeatures(
                name: "Sagitta",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "IcePearl", new DesignFeatures(
                name: "IcePearl",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        },

        {
            "ParadiseHammer", new DesignFeatures(
                name: "ParadiseHammer",
                hp: 0,
                speed: 0f,
                cannon: 0,
                ep: 0,
                eliteShip: false,
                adminShip: true
            )
        }
    };

    public CanvasController CanvasController;
    /// <summary>
    /// Unity does not show a Dictionary in the inspector, so the sprites are entered here as
    /// key/list pairs and copied into DesignSpritesDict in Awake.
    /// </summary>
    public List<DesignSprites> DesignSpritesList = new List<DesignSprites>();
    public Dictionary<string, List<Sprite>> DesignSpritesDict = new Dictionary<string, List<Sprite>>();

    /// <summary>
    /// The UI pictures use the same pattern. ChangeDesign takes index 0 of a design's list as the
    /// ship image, so each selectable design needs a key here with at least one sprite.
    /// </summary>
    public List<DesignSprites> DesignPicturesList = new List<DesignSprites>();
    public Dictionary<string, List<Sprite>> DesignPicturesDict = new Dictionary<string, List<Sprite>>();

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a repeated key, so a duplicate key in either list
    /// stops Awake at that pair and leaves the later pairs out.
    /// </summary>
    private void Awake()
    {
        foreach (DesignSprites designSprites in DesignSpritesList)
        {
            DesignSpritesDict.Add(designSprites.key, designSprites.value);
        }

        foreach (DesignSprites designSprites in DesignPicturesList)
        {
            DesignPicturesDict.Add(designSprites.key, designSprites.value);
        }
    }


    /// <summary>
    /// A name missing from DesignFeaturesDict throws KeyNotFoundException after the ship panel is
    /// already open. When a check fails, a localized "DontHaveDesign" message is shown and nothing
    /// is sent or stored. Admin passes every check.
    /// </summary>
    public void ChangeDesign(DesignInfo designInfo)
    {
        CanvasController.OpenShip();
        DesignFeatures design = DesignFeaturesDict[designInfo.Name];

        // Non-elite designs are gated by ownership only. Elite ones go to the else branch, where
        // an admin-only design or an Ep requirement above the player's Ep fails. For example,
        // Elite3 needs 20000, so a non-admin with 15000 is refused, while exactly 20000 passes
        // because the test is strictly greater-than.
        if (design.EliteShip == false)
        {
            // SpecialDesigns is a comma-separated list of owned names. Split keeps spaces and
            // case, so "Boat, Nerus" yields " Nerus", and Contains("Nerus") is false.
            List<string> shipInventory = new List<string>(CanvasController.DatabaseController.SpecialDesigns.Split(','));
            if (shipInventory.Contains(designInfo.Name) == false )
            {
                if ((bool)CanvasController.DatabaseController.Admin == false)
                {
                    CanvasController.KillInfoTextWriter(CanvasController.Localize("DontHaveDesign"));
                    return;
                }
            }
            shipInventory.Clear();
            shipInventory = null;
        }
        else if (design.AdminShip || design.Ep > (long)CanvasController.DatabaseController.Ep)
        {
            if ((bool)CanvasController.DatabaseController.Admin == false)
            {
                CanvasController.KillInfoTextWriter(CanvasController.Localize("DontHaveDesign"));
                return;
            }
            
        }

        // The command changes the design name on the player object on the server, while the lines
        // after it update the locally stored design and picture. DatabaseController.Design is set
        // before UpdateValue, which receives that field by ref together with the "Design" key.
        ChangeDesignCMD(NetworkClient.localPlayer.gameObject, design.Name, "Private");
        CanvasController.DatabaseController.Design = design.Name;
        CanvasController.UIShipShipImage.sprite = CanvasController.DesignController.DesignPicturesDict[design.Name][0];
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Design, "Design", "PrivateUpdate");
    }

    /// <summary>
    /// requiresAuthority = false lets any client call this for any object, so the body does its own
    /// checks: a k other than "Private" is ignored, and a client sender must be the connection that
    /// owns player.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void ChangeDesignCMD(GameObject player, string designName, string k, NetworkConnectionToClient sender = null)
    {
        if (k != "Private")
            return;
        // A client changes its own ship only; Mirror gives the sender of a command that came from a client.
        if (sender != null && player.GetComponent<NetworkIdentity>().connectionToClient != sender)
            return;
        player.GetComponent<Player>().NetworkDesignName = designName;
    }
}

/// <summary>
/// Serializable so Unity can edit key/list pairs in the inspector; key is the design name used by
/// DesignSpritesDict and DesignPicturesDict.
/// </summary>
[Serializable]
public class DesignSprites
{
    public string key;
    public List<Sprite> value = new List<Sprite>();
}

/// <summary>
/// Stats for one design; every field is readonly and set only by the constructor. adminShip
/// defaults to false when omitted, though every table entry passes it explicitly.
/// </summary>
public class DesignFeatures
{
    public readonly string Name;
    public readonly int Hp;
    public readonly float Speed;
    public readonly int Cannon;
    public readonly long Ep;
    public readonly bool EliteShip;
    public readonly bool AdminShip;

    public DesignFeatures(string name, int hp, float speed, int cannon, long ep, bool eliteShip, bool adminShip = false)
    {
        Name = name;
        Hp = hp;
        Speed = speed;
        Cannon = cannon;
        Ep = ep;
        EliteShip = eliteShip;
        AdminShip = adminShip;
    }
}
