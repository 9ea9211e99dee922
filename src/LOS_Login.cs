/*
 * Shapes for login and client-state data. Only ClientDataMessage implements Mirror's
 * NetworkMessage, so it can be sent with Mirror's message API; LoginMessage is a plain
 * serializable struct.
 */
using System;
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Networking;

using UnityEngine.Localization.Settings;

[Serializable]
public struct LoginMessage
{
    public string Username;
    public string Password;
    public string Country;
    public string Isp;
    public string Ip;
    public string Mac;
}

[Serializable]
public struct ClientDataMessage : NetworkMessage
{
    public int Id;
    public string Nickname;
    /// <summary>
    /// Position is a string, so sender and receiver must agree on its text format.
    /// </summary>
    public string Position;
    public string Map;
}
