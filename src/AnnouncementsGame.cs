/*
 * Fetches the announcement list from the server once on Start, clones a draft UI entry from
 * CanvasController for each announcement, and shows a badge counting the announcements whose id is
 * above the last one seen. The last-seen id is kept in PlayerPrefs under "AnnouncementsGame", so
 * Start must load it before the coroutine compares ids against it. After the badge is shown, the
 * stored id moves to the first announcement's id. The same batch then stops counting as new on
 * later launches.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using TMPro;

public class AnnouncementsGame : MonoBehaviour
{
    [SerializeField] public CanvasController CanvasController;

    /// <summary>
    /// Last-seen announcement id, seeded as -1 on first run so that any id of 0 or more counts as
    /// new.
    /// </summary>
    private int announcementsIndex;

    [SerializeField] public GameObject NewAnnouncementImage;
    [SerializeField] public TextMeshProUGUI NewAnnouncementCountText;



    void Start()
    {
        if (!PlayerPrefs.HasKey("AnnouncementsGame"))
        {
            PlayerPrefs.SetInt("AnnouncementsGame", -1);
        }

        announcementsIndex = PlayerPrefs.GetInt("AnnouncementsGame");

        StartCoroutine(GetAnnouncements());
    }

    IEnumerator GetAnnouncements()
    {
        using (UnityWebRequest request = UnityWebRequest.Get(CanvasController.ServerInfo.ServerIp + "api/announcements"))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string jsonResponse = request.downloadHandler.text;
                AnnouncementWrapper wrapper = JsonUtility.FromJson<AnnouncementWrapper>(jsonResponse);

                // JsonUtility cannot read a top-level array, hence the wrapper. A null or empty
                // array creates no entries and leaves the badge exactly as it was.
                if (wrapper.announcements != null)
                {
                    if (wrapper.announcements.Length > 0)
                    {
                        // maxId comes from the first element only and is never updated in the
                        // loop, so the first listed announcement is treated as the newest. For
                        // example, ids [7,5,3] with a stored 5 give maxId 7 and a count of 1.
                        int maxId = wrapper.announcements[0].id;

                        for (int i = 0; i < wrapper.announcements.Length; i++)
                        {
                            AnnouncementData item = wrapper.announcements[i];
                            GameObject annGO = Instantiate(CanvasController.AnnouncementGameDraftGO, CanvasController.AnnouncementGameParentGO.transform);

                            annGO.transform.Find("Content").GetComponent<TextMeshProUGUI>().text = item.content;
                            annGO.transform.Find("Date").GetComponent<TextMeshProUGUI>().text = item.date;
                            annGO.SetActive(true);
                        }

                        // When maxId is not above the stored id, nothing is new, so the badge is
                        // hidden and its count cleared.
                        if (maxId > announcementsIndex)
                        {
                            int newAnnouncementCount = 0;
                            for (int i = 0; i < wrapper.announcements.Length; i++)
                            {
                                if (wrapper.announcements[i].id > announcementsIndex)
                                {
                                    newAnnouncementCount += 1;
                                }
                            }

                            NewAnnouncementCountText.text = newAnnouncementCount.ToString();

                            // Persisting maxId here means these announcements count as already
                            // seen from the next launch on.
                            PlayerPrefs.SetInt("AnnouncementsGame", maxId);
                            NewAnnouncementImage.SetActive(true);
                            announcementsIndex = maxId;
                        }
                        else
                        {
                            NewAnnouncementImage.SetActive(false);
                            NewAnnouncementCountText.text = "";
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Error fetching announcements: " + request.error);
            }
        }
    }
}

[System.Serializable]
public class AnnouncementWrapper
{
    public AnnouncementData[] announcements;
}

[System.Serializable]
public class AnnouncementData
{
    public int id;
    public string content;
    public string date;
}
