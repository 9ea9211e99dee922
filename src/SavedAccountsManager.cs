/*
 * Keeps a list of remembered login accounts as JSON in PlayerPrefs under one key. The list is
 * wrapped in an object because JsonUtility serialises objects, not bare lists. LoadAccounts reads
 * the list, sorts it newest first and writes it back. SaveAccount and RemoveAccount each load,
 * change and save the whole list. The separate "Username" and "Password" keys hold the last active
 * account and seed the list when the JSON key is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class SavedAccount
{
    public string username;
    public string password;
    /// <summary>
    /// This holds DateTime.UtcNow.Ticks, so a larger value means a later login, and the sort relies
    /// on that.
    /// </summary>
    public long lastLoginTime;
}
[Serializable]
public class SavedAccountsWrapper
{
    public List<SavedAccount> accounts = new List<SavedAccount>();
}
public static class SavedAccountsManager
{
    private const string PREFS_KEY = "LeagueOfSea_SavedAccounts";
    public static List<SavedAccount> LoadAccounts()
    {
        string json = PlayerPrefs.GetString(PREFS_KEY, "");
        if (string.IsNullOrEmpty(json))
        {
            // Eski tek-hesap formatı için fallback
            string oldUser = PlayerPrefs.GetString("Username", "");
            string oldPass = PlayerPrefs.GetString("Password", "");
            // This runs only when the JSON key is empty and an old username exists. Saving at once
            // means later loads take the JSON path.
            if (!string.IsNullOrEmpty(oldUser))
            {
                var list = new List<SavedAccount>();
                list.Add(new SavedAccount { username = oldUser, password = oldPass, lastLoginTime = DateTime.UtcNow.Ticks });
                SaveAccountsList(list);
                return list;
            }
            return new List<SavedAccount>();
        }
        try
        {
            SavedAccountsWrapper wrapper = JsonUtility.FromJson<SavedAccountsWrapper>(json);
            // A null wrapper, an empty list or a parse failure all return a new empty list without
            // writing anything back.
            if (wrapper != null && wrapper.accounts != null && wrapper.accounts.Count > 0)
            {
                // En son giriş yapılan en üstte gelsin
                wrapper.accounts.Sort((a, b) => b.lastLoginTime.CompareTo(a.lastLoginTime));
                // The sorted order is written back on every successful load.
                SaveAccountsList(wrapper.accounts);
                return wrapper.accounts;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Saved accounts parse error: " + e.Message);
        }
        return new List<SavedAccount>();
    }
    public static void SaveAccount(string username, string password)
    {
        if (string.IsNullOrEmpty(username)) return;

        var accounts = LoadAccounts();
        // The match ignores case, so "Bob" and "bob" are the same entry, and the stored spelling
        // is kept.
        var existing = accounts.Find(x => x.username.Equals(username, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            existing.password = password;
            existing.lastLoginTime = DateTime.UtcNow.Ticks;
        }
        else
        {
            // A new account goes to index 0, which already matches the newest-first order.
            accounts.Insert(0, new SavedAccount { username = username, password = password, lastLoginTime = DateTime.UtcNow.Ticks });
        }

        SaveAccountsList(accounts);

        // Son aktif hesap
        PlayerPrefs.SetString("Username", username);
        PlayerPrefs.SetString("Password", password);
        PlayerPrefs.Save();
    }
    public static void RemoveAccount(string username)
    {
        var accounts = LoadAccounts();
        // This removes every case-insensitive match but leaves the "Username" and "Password" keys
        // untouched.
        accounts.RemoveAll(x => x.username.Equals(username, StringComparison.OrdinalIgnoreCase));
        SaveAccountsList(accounts);
    }
    private static void SaveAccountsList(List<SavedAccount> list)
    {
        string json = JsonUtility.ToJson(new SavedAccountsWrapper { accounts = list });
        PlayerPrefs.SetString(PREFS_KEY, json);
        PlayerPrefs.Save();
    }
}
