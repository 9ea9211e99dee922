/*
 * Sets ServerIp in Awake from the SERVER_URL environment variable, keeping the default when unset
 * or empty.
 */
using UnityEngine;

public class ServerInfo : MonoBehaviour
{
    public string ServerIp = "http://203.0.113.10:8080/";
    void Awake()
    {
        string serverUrl = System.Environment.GetEnvironmentVariable("SERVER_URL");
        ServerIp = string.IsNullOrEmpty(serverUrl) ? "http://203.0.113.10:8080/" : serverUrl;
    }
}
