/*
 * Shows ranked leaderboards in a scrolling list and a three-row strip around the local player,
 * with one cached DataList per category. LeaderboardFirst or DropdownChanged chooses the visible
 * list in currentDataList. GetData asks the socket for that category, and GetDataCallback fills
 * the list the request was made for. ProcessData sorts the list by points, draws the first 100
 * rows and fills the bottom strip. The page methods move currentPage and redraw one 100-row window
 * through ProcessDataAsPage without touching the strip. Every draw first removes the old rows
 * under the parent, except the "Prefab" template.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// Wrapper that JsonUtility can deserialize. The incoming JSON must be an object whose array field
/// is named DataListData, because JsonUtility matches fields by name.
/// </summary>
[System.Serializable]
public class DataList
{
    public List<Data> DataListData = new List<Data>();
}

/// <summary>
/// One leaderboard row. Sorting and display use only Name and Point.
/// </summary>
[System.Serializable]
public class Data
{
    public int Id;
    public string Name;
    public int Point;
}

public class LeaderboardController : MonoBehaviour
{
    public CanvasController CanvasController;
    public ServerInfo ServerInfo;

    public GameObject LeaderboardOBJPrefabGO;
    public GameObject LeaderboardOBJParentGO;

    public TextMeshProUGUI CurrentPageNameTMP;

    public TMP_Dropdown PageDropdown;

    /// <summary>
    /// One cache per dropdown category. A response replaces a cache's DataListData, and ProcessData
    /// sorts that list in place.
    /// </summary>
    public DataList RankDataList;
    public DataList TpDataList;
    public DataList EpDataList;
    public DataList BpDataList;
    public DataList SunkPlayerDataList;
    public DataList SunkNpcDataList;
    public DataList PlayerDamageDataList;
    public DataList TowerDamageDataList;
    public DataList TotalDeadDataList;
    public DataList EventPointDataList;

    /// <summary>
    /// Zero-based 100-row page index used by ProcessDataAsPage. Page 2 covers sorted entries 200 to
    /// 299.
    /// </summary>
    private int currentPage = 0;
    /// <summary>
    /// The list now on screen. GetData captures it, and GetDataCallback compares against it by
    /// reference.
    /// </summary>
    private DataList currentDataList;

    /// <summary>
    /// First-visit flags, one per category. A category is fetched from the dropdown at most once,
    /// and only if its cache is still empty at that moment.
    /// </summary>
    private bool rankPage;
    private bool tpPage;
    private bool epPage;
    private bool bpPage;
    private bool sunkPlayer;
    private bool sunkNpc;
    private bool playerDamage;
    private bool towerDamage;
    private bool totalDead;
    private bool eventPoint;

    public TextMeshProUGUI RankCalculationTMP;

    public GameObject Bottom3_1GO;
    public GameObject Bottom3_2GO;
    public GameObject Bottom3_3GO;

    /// <summary>
    /// Each case sets the title and current list, then fetches only on the first visit with an
    /// empty cache. The method then redraws straight away from the cache, which may still be empty;
    /// the callback redraws once the response arrives. A value outside 0 to 9 keeps the previous
    /// list.
    /// </summary>
    public void DropdownChanged()
    {
        switch (PageDropdown.value)
        {
            case 0:
                CurrentPageNameTMP.text = CanvasController.Localize("Rank");
                currentDataList = RankDataList;
                if (!rankPage)
                {
                    rankPage = true;

                    if (RankDataList.DataListData.Count <= 0)
                        GetData("rank");
                }
                break;
            case 1:
                CurrentPageNameTMP.text = CanvasController.Localize("ExperiencePointLeaderboard");
                currentDataList = TpDataList;
                if (!tpPage)
                {
                    tpPage = true;

                    if (TpDataList.DataListData.Count <= 0)
                        GetData("tp");
                }
                break;
            case 2:
                CurrentPageNameTMP.text = CanvasController.Localize("ElitePointLeaderboard");
                currentDataList = EpDataList;
                if (!epPage)
                {
                    epPage = true;

                    if (EpDataList.DataListData.Count <= 0)
                        GetData("ep");
                }
                break;
            case 3:
                CurrentPageNameTMP.text = CanvasController.Localize("BattlePointLeaderboard");
                currentDataList = BpDataList;
                if (!bpPage)
                {
                    bpPage = true;

                    if (BpDataList.DataListData.Count <= 0)
                        GetData("bp");
                }
                break;
            case 4:
                CurrentPageNameTMP.text = CanvasController.Localize("PlayerSunkLeaderboard");
                currentDataList = SunkPlayerDataList;
                if (!sunkPlayer)
                {
                    sunkPlayer = true;

                    if (SunkPlayerDataList.DataListData.Count <= 0)
                        GetData("sunkplayer");
                }
                break;
            case 5:
                CurrentPageNameTMP.text = CanvasController.Localize("NpcSunkLeaderboard");
                currentDataList = SunkNpcDataList;
                if (!sunkNpc)
                {
                    sunkNpc = true;

                    if (SunkNpcDataList.DataListData.Count <= 0)
                        GetData("sunknpc");
                }
                break;
            case 6:
                CurrentPageNameTMP.text = CanvasController.Localize("DamageDealtToPlayersLeaderboard");
                currentDataList = PlayerDamageDataList;
                if (!playerDamage)
                {
                    playerDamage = true;

                    if (PlayerDamageDataList.DataListData.Count <= 0)
                        GetData("playerdamage");
                }
                break;
            case 7:
                CurrentPageNameTMP.text = CanvasController.Localize("DamageDealtToTowersLeaderboard");
                currentDataList = TowerDamageDataList;
                if (!towerDamage)
                {
                    towerDamage = true;

                    if (TowerDamageDataList.DataListData.Count <= 0)
                        GetData("towerdamage");
                }
                break;
            case 8:
                CurrentPageNameTMP.text = CanvasController.Localize("TotalDeadLeaderboard");
                currentDataList = TotalDeadDataList;
                if (!totalDead)
                {
                    totalDead = true;

                    if (TotalDeadDataList.DataListData.Count <= 0)
                        GetData("totaldead");
                }
                break;
            case 9:
                CurrentPageNameTMP.text = CanvasController.Localize("EventPointLeaderboard");
                currentDataList = EventPointDataList;
                if (!eventPoint)
                {
                    eventPoint = true;

                    if (EventPointDataList.DataListData.Count <= 0)
                        GetData("eventpoint");
                }
                break;
        }

        // Switching category always returns to the first page, since ProcessData draws only the
        // top 100.
        currentPage = 0;
        ProcessData(currentDataList);
    }


    /// <summary>
    /// Name colour for rows other than the player. Rows reused in the bottom strip are reset to
    /// this after being green.
    /// </summary>
    Color leaderboardDefaultColor = new Color(1f, 0.8539197f, 0.5490565f);

    /// <summary>
    /// Entry point that sets the rank page and always requests fresh rank data, whatever the cache
    /// holds. It does not set rankPage, so the first dropdown pick of rank still checks the cache.
    /// </summary>
    public void LeaderboardFirst()
    {
        RankCalculationTMP.text = CanvasController.Localize("RankCalculation") + ": (" + CanvasController.Localize("ElitePointLeaderboard") + " / 100) + (" + CanvasController.Localize("ExperiencePointLeaderboard") + " / 100) + (" + CanvasController.Localize("BattlePointLeaderboard") + " * 10)";
        CurrentPageNameTMP.text = CanvasController.Localize("Rank");
        currentDataList = RankDataList;

        GetData("rank");
    }

    /// <summary>
    /// The target list is captured now, not when the reply comes, so a slow response fills the
    /// category it was asked for even if the user switched pages. The message name is "get_" plus
    /// the suffix, e.g. "get_rank".
    /// </summary>
    private void GetData(string apiurl)
    {
        DataList targetDataList = currentDataList;
        CanvasController.ClientSocketController.Send("get_" + apiurl, "", response => GetDataCallback(response, targetDataList));
    }

    /// <summary>
    /// Newtonsoft parses the envelope. The data part is turned back into JSON text and parsed by
    /// JsonUtility into a new DataList, whose list replaces the target's. The list is redrawn only
    /// if it is still the one shown.
    /// </summary>
    private void GetDataCallback(string response, DataList targetDataList)
    {
        WebSocketResponse webSocketResponse = JsonConvert.DeserializeObject<WebSocketResponse>(response);

        targetDataList.DataListData = JsonUtility.FromJson<DataList>(webSocketResponse.data.ToString()).DataListData;

        if (targetDataList == currentDataList)
            ProcessData(currentDataList);
    }

    /// <summary>
    /// Sorts in place by Point, highest first. List.Sort is not stable, so entries with equal
    /// points may change order between draws.
    /// </summary>
    private void ProcessData(DataList dataList)
    {
        dataList.DataListData.Sort(delegate (Data x, Data y)
        {
            return y.Point.CompareTo(x.Point);
        });


        // The "Prefab" child is kept as the template, and every other row from the previous draw
        // is destroyed.
        foreach (Transform child in LeaderboardOBJParentGO.transform)
        {
            if (child.gameObject.name != "Prefab")
            {
                Destroy(child.gameObject);
            }
        }

        // Places are 1-based. When ind reaches 101 after the hundredth row, the loop stops, so at
        // most 100 rows are drawn.
        int ind = 1;

        foreach (Data data in dataList.DataListData)
        {
            GameObject LeaderboardOBJ = Instantiate(LeaderboardOBJPrefabGO, LeaderboardOBJParentGO.transform);

            LeaderboardOBJ.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = ind.ToString();
            LeaderboardOBJ.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = data.Name;
            // "#,0" groups thousands, and the comma is then replaced by a dot. With a comma group
            // separator, 1234567 becomes "1.234.567".
            LeaderboardOBJ.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = data.Point.ToString("#,0").Replace(',', '.');
            LeaderboardOBJ.gameObject.SetActive(true);

            ind++;

            if (ind == 101)
                break;
        }


        // Finds the first entry in the sorted list whose name matches the local player. It stays
        // -1 if the player is absent, and then the bottom strip is left unchanged.
        int indCurr = -1;

        for (int i = 0; i < dataList.DataListData.Count; i++)
        {
            if (dataList.DataListData[i].Name == (string)CanvasController.DatabaseController.Name)
            {
                indCurr = i;
                break;
            }
        }


        // Player in first place: slot 1 holds the player in green, and slots 2 and 3 show the next
        // entries if the list has them. With three entries, places 1, 2 and 3 are shown.
        if (indCurr == 0)
        {
            Bottom3_1GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 1).ToString();
            Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Name;
            Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = Color.green;
            Bottom3_1GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Point.ToString("#,0").Replace(',', '.');

            if (dataList.DataListData.Count > 1)
            {
                Bottom3_2GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 2).ToString();
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 1].Name;
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                Bottom3_2GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 1].Point.ToString("#,0").Replace(',', '.');
            }

            if (dataList.DataListData.Count > 2)
            {
                Bottom3_3GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 3).ToString();
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 2].Name;
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                Bottom3_3GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 2].Point.ToString("#,0").Replace(',', '.');
            }
        }
        else if (indCurr != -1)
        {
            // Player in last place: the player goes in slot 3, with the entries above in slots 2
            // and 1. Slot 1 needs indCurr >= 2. With 5 entries, indCurr is 4, giving places 3, 4
            // and 5.
            if (indCurr == dataList.DataListData.Count - 1)
            {
                Bottom3_3GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 1).ToString();
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Name;
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = Color.green;
                Bottom3_3GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Point.ToString("#,0").Replace(',', '.');

                Bottom3_2GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr).ToString();
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 1].Name;
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                Bottom3_2GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 1].Point.ToString("#,0").Replace(',', '.');

                if (indCurr >= 2)
                {
                    Bottom3_1GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr - 1).ToString();
                    Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 2].Name;
                    Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                    Bottom3_1GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 2].Point.ToString("#,0").Replace(',', '.');
                }
            }
            else
            {
                // Player in the middle: slot 1 is the entry above, slot 2 is the player and slot 3
                // is the entry below. Place numbers are indices plus one, so indCurr 4 shows
                // places 4, 5 and 6.
                Bottom3_1GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = indCurr.ToString();
                Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 1].Name;
                Bottom3_1GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                Bottom3_1GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr - 1].Point.ToString("#,0").Replace(',', '.');

                Bottom3_2GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 1).ToString();
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Name;
                Bottom3_2GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = Color.green;
                Bottom3_2GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr].Point.ToString("#,0").Replace(',', '.');

                Bottom3_3GO.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (indCurr + 2).ToString();
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 1].Name;
                Bottom3_3GO.transform.Find("Name").GetComponent<TextMeshProUGUI>().color = leaderboardDefaultColor;
                Bottom3_3GO.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = dataList.DataListData[indCurr + 1].Point.ToString("#,0").Replace(',', '.');
            }
        }
    }

    /// <summary>
    /// Redraws a single window from currentPage * 100 up to the end of the list or 100 rows on.
    /// With 250 entries, page 2 shows indices 200 to 249 as places 201 to 250.
    /// </summary>
    private void ProcessDataAsPage()
    {
        currentDataList.DataListData.Sort(delegate (Data x, Data y)
        {
            return y.Point.CompareTo(x.Point);
        });

        foreach (Transform child in LeaderboardOBJParentGO.transform)
        {
            if (child.gameObject.name != "Prefab")
            {
                Destroy(child.gameObject);
            }
        }

        int ind = currentPage * 100;

        int to = Mathf.Min(ind + 100, currentDataList.DataListData.Count);

        for(int i = ind; i < to; i++)
        {
            Data data = currentDataList.DataListData[i];

            GameObject LeaderboardOBJ = Instantiate(LeaderboardOBJPrefabGO, LeaderboardOBJParentGO.transform);

            LeaderboardOBJ.transform.Find("Place").GetComponent<TextMeshProUGUI>().text = (i+1).ToString();
            LeaderboardOBJ.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = data.Name;
            LeaderboardOBJ.transform.Find("Point").GetComponent<TextMeshProUGUI>().text = data.Point.ToString("#,0").Replace(',', '.');
            LeaderboardOBJ.gameObject.SetActive(true);
        }
    }

    public void NextPage()
    {
        // Moves forward only if at least one entry lies past the current page. On page 0, 100
        // entries stay put, while 101 move to page 1.
        if(currentDataList.DataListData.Count >= (currentPage+1) * 100+1)
        {
            currentPage++;
            ProcessDataAsPage();
        }
    }

    public void PreviousPage()
    {
        if(currentPage != 0)
        {
            currentPage--;
            ProcessDataAsPage();
        }
    }

    public void FirstPage()
    {
        currentPage = 0;
        ProcessDataAsPage();
    }

    public void LastPage()
    {
        // The last page index comes from integer division: 250 entries give (249)/100 = 2, and 100
        // give 0. An empty list gives -1/100 = 0 with C# truncation, which draws nothing.
        currentPage = (currentDataList.DataListData.Count - 1) / 100;
        ProcessDataAsPage();
    }
}
