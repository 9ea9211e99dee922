/*
 * Three seconds after each enable, activates RespawnGO; disabling this object hides it again.
 */
using UnityEngine;

public class RespawnTimer : MonoBehaviour
{
    public GameObject RespawnGO;
    private void OnEnable()
    {
        Invoke("Respawn", 3f);
    }
    private void OnDisable()
    {
        RespawnGO.SetActive(false);
    }
    private void Respawn()
    {
        RespawnGO.SetActive(true);
    }    
}
