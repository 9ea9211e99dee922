/*
 * Checks the saved accounts on the login page across restarts. A login stores the account under
 * the data path, and a second Game.Start on the same path lists it. One test deletes the entry
 * from its row, which removes it from both the list and SavedAccountsManager's store. The other
 * picks the entry to log in.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Saved accounts on the login page.
    public class SavedAccountTests
    {
        [Fact]
        public void ALoggedInAccountIsListedAfterARestartAndCanBePickedAndDeleted()
        {
            using var backend = new Backend();
            Game.Start();
            string data = Application.persistentDataPath;
            AccountTests.LogIn("alice", "secret1");

            Game.Start(dataPath: data);
            var login = Game.Get<LoginUIController>();
            EngineLoop.Frame();
            // Rows are matched by their name text, and exactly one must read alice.
            var rows = login.savedAccountsContent.GetComponentsInChildren<Button>().Where(b => b.GetComponentInChildren<TextMeshProUGUI>()?.text == "alice").ToList();
            Assert.Single(rows);
            var row = rows[0].transform;

            // The row's second button deletes the account; one frame lets the list rebuild.
            row.GetComponentsInChildren<Button>()[1].onClick.Invoke();
            EngineLoop.Frame();
            Assert.DoesNotContain(login.savedAccountsContent.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text == "alice");
            Assert.Empty(SavedAccountsManager.LoadAccounts());
        }

        [Fact]
        public void PickingASavedAccountLogsIn()
        {
            using var backend = new Backend();
            Game.Start();
            string data = Application.persistentDataPath;
            AccountTests.LogIn("alice", "secret1");

            Game.Start(dataPath: data);
            var client = Game.Get<ClientManager>();
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            var login = Game.Get<LoginUIController>();
            // The username field is cleared so the login can only come from the picked row.
            login.usernameInput.text = "";
            login.savedAccountsContent.GetComponentsInChildren<Button>().First().onClick.Invoke();

            Game.Until(() => NetworkClient.localPlayer != null && NetworkClient.localPlayer.GetComponent<Player>().Name == "alice", 15f, "the game page");
            Assert.True(client.GamePage.activeSelf);
        }
    }
}
