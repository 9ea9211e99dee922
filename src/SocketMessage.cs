/*
 * Data shapes for the JSON sent and received over the WebSocket. WebSocketMessage is serialized
 * for outgoing requests, WebSocketResponse is read first to learn a reply's action, and
 * BroadcastMessage with BroadcastData reparses server chat broadcasts.
 */
using System.Collections.Generic;

public class WebSocketMessage
{
    public string action;
    public Dictionary<string, object> data;
}

[System.Serializable]
public class WebSocketResponse
{
    public string action;
    public bool success;
    /// <summary>
    /// Left untyped because callbacks receive the raw message text and parse the data themselves.
    /// </summary>
    public object data;
    public string error;
    public string message;
}

[System.Serializable]
public class BroadcastMessage
{
    public string action;
    public BroadcastData data;
}

[System.Serializable]
public class BroadcastData
{
    public string text;
    public string sender;
    public string badge;
    public string role;
    public string color;
    /// <summary>
    /// Compared against "fleet" when a broadcast is displayed.
    /// </summary>
    public string channel;
    public string message;
}
