using UnityEngine;

public class ServerInfo : MonoBehaviour
{
    public string ServerIp = "http://203.0.113.10:8080/";
    void Awake()
    {
        ServerIp = "http://203.0.113.10:8080/";
    }
}
