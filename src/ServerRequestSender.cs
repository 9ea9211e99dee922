/*
 * Sends a JSON body to a URI with POST or GET through coroutines and passes the response text to a
 * callback. The public entry points check the input before starting the coroutine, while calling
 * the IENUM methods directly skips those checks. The callback gets either the response body or a
 * string starting with "Error: ", so callers can tell them apart only by that prefix.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Networking;

public class ServerRequestSender : MonoBehaviour
{
    public void SendRequest(string uri, string json, Action<string> callback)
    {
        // Null or empty input is logged, and the callback is never invoked.
        if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(json))
        {
            Debug.LogError("URI or JSON is null or empty.");
            return;
        }

        // The limit counts UTF-16 characters, not bytes, so 2000 non-ASCII characters can encode
        // to more than 2000 bytes.
        if (json.Length > 2000)
        {
            Debug.LogError("JSON string is too long. Maximum length is 2000 characters.");
            return;
        }

        StartCoroutine(SendRequestIENUM(uri, json, callback));
    }

    public IEnumerator SendRequestIENUM(string uri, string json, Action<string> callback)
    {
        var request = new UnityWebRequest(uri, "POST");
        // The body is sent as raw UTF-8 bytes with a JSON content type.
        byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(jsonToSend);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // Any result other than Success reaches the callback as "Error: " plus request.error, so
        // every started request calls back exactly once.
        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(request.downloadHandler.text);
        }
        else
        {
            callback("Error: " + request.error);
        }
    }



    /// <summary>
    /// Applies the same checks as SendRequest before starting the GET coroutine.
    /// </summary>
    public void SendRequestGet(string uri, string json, Action<string> callback)
    {
        if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(json))
        {
            Debug.LogError("URI or JSON is null or empty.");
            return;
        }

        if (json.Length > 2000)
        {
            Debug.LogError("JSON string is too long. Maximum length is 2000 characters.");
            return;
        }

        StartCoroutine(SendRequestIENUMGet(uri, json, callback));
    }

    public IEnumerator SendRequestIENUMGet(string uri, string json, Action<string> callback)
    {
        // Mirrors the POST path, but uses the GET method with the JSON still attached as the
        // request body.
        var request = new UnityWebRequest(uri, "GET");
        byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(jsonToSend);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(request.downloadHandler.text);
        }
        else
        {
            callback("Error: " + request.error);
        }
    }
}
