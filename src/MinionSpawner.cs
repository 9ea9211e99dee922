using Mirror;
using UnityEngine;

public class MinionSpawner : NetworkBehaviour
{
    public GameObject minionPrefab;

    public int spawnCount = 10; // İstediğiniz sayıyı buradan veya inspector'dan ayarlayabilirsiniz

    private void Update()
    {
        // Sadece oyunu oynayan (local) oyuncu kendi ekranında yaratma emri verebilsin
        if (!isLocalPlayer) return;

        // M tuşuna basılınca klonla
        if (Input.GetKeyDown(KeyCode.M))
        {
            CmdSpawnMinions();
        }
    }

    /// <summary>
    /// Runs on the server, so spawnCount and minionPrefab come from the server's copy of this
    /// component.
    /// </summary>
    [Command] // Bu attribute, Client'te çağrılan bu fonksiyonun SADECE Server'da çalışmasını sağlar.
    void CmdSpawnMinions()
    {
        // Both offset ranges are 0 to 0, so every minion appears exactly at this object's
        // position. Each one is spawned with the requesting client's connection as owner.
        for (int i = 0; i < spawnCount; i++)
        {
            // Çok geniş alana spreadlenmesin artık, orijinal yanına en minimal, tam aynı yere bile dpıse (olsa bile) bile sadece yavaş yavaş fırlasınlar diyoruz artık.
            Vector3 spawnPosition = transform.position + new Vector3(Random.Range(0f, 0f), 0, Random.Range(0f, 0f));

            // Prefabı yarat
            GameObject newMinion = Instantiate(minionPrefab, spawnPosition, Quaternion.identity);

            // Sunucuda yaratılan nesneyi veya oyun modundakileri Mirror ağına duyur ki tüm clientlarda (Host dahil çoğu zaman) görünsün
            NetworkServer.Spawn(newMinion, connectionToClient);
        }
        Debug.Log(spawnCount.ToString() + " adet minyon sunucuda başarıyla yaratıldı!");
    }
}
