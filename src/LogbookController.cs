/*
 * Collects log entries in a text buffer and sends them to the server in one encrypted message.
 * UpdateJson appends an entry only when its second argument matches an exact string.
 * UpdateDataClient flushes a non-empty buffer with the player id through UpdateDataSERVER and then
 * clears it. UpdateDataSERVER serializes the id and text, encrypts them with AES, base64-encodes
 * the result, wraps it in JSON and sends it as "update_logbook".
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class LogbookController : MonoBehaviour
{
    public CanvasController CanvasController;
    public ServerInfo ServerInfo;
    public DatabaseController DatabaseController;

    public string Json;

    /// <summary>
    /// In batch mode the method returns first, so Json keeps whatever value was serialized on the
    /// component.
    /// </summary>
    private void Start() {

        if (Application.isBatchMode)
        {
            return;
        }

        Json = "";
    }

    /// <summary>
    /// Entries are concatenated with a trailing comma each. Two calls with "{a}" and "{b}" leave
    /// "{a},{b},", which is sent as it stands.
    /// </summary>
    public void UpdateJson(string newData, string isVerified = "n")
    {
        if (isVerified != "PrivateUpdate") return;

        Json = Json + newData + ",";
    }

    public void UpdateDataClient()
    {
        if (Json != "")
        {
            UpdateDataSERVER((int)DatabaseController.Id, Json);
            Json = "";
        }
    }

    /// <summary>
    /// Newtonsoft writes the Tuple as an object with Item1 (the id) and Item2 (the buffered text).
    /// </summary>
    public void UpdateDataSERVER(int id, string json)
    {
        var jsonData = new Tuple<int, string>(id, json);
        string jsonDataString = JsonConvert.SerializeObject(jsonData);

        // Encrypt
        byte[] key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
        byte[] iv = Encoding.UTF8.GetBytes("YOUR_AES_IV_16B_");
        byte[] encryptedData;

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;
            // The receiver must use the same key, IV, CBC mode and PKCS7 padding to read the
            // payload.
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer and CryptoStream flushes the final padded block, so the
                    // memory stream is read only after both blocks have closed.
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(jsonDataString);
                    }
                }
                encryptedData = msEncrypt.ToArray();
            }
        }

        // The ciphertext goes out as base64 inside a one-item Tuple, serialized as {"Item1":
        // "..."}.
        var data = new Tuple<string>(Convert.ToBase64String(encryptedData));

        string dataString = JsonConvert.SerializeObject(data);

        CanvasController.ClientSocketController.Send("update_logbook", dataString, null);
    }
}
