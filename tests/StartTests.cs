/*
 * Starts the game against a local backend and checks its first screens. These are the login page
 * with the counts from the version check, and the dedicated server in batch mode with its islands
 * and ships spawned. Login and register are also checked to be disabled when the backend reports
 * another version.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Start the game.
    public class StartTests
    {
        [Fact]
        public void LoginPageShowsTheBackendsCounts()
        {
            using var backend = new Backend();
            Game.Start();
            var client = Game.Get<ClientManager>();

            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");

            Assert.True(client.LoginPage.activeInHierarchy);
            Assert.False(client.GamePage.activeSelf);
            // A backend with no accounts reports a total of 0.
            Assert.Equal("0", client.TotalTMP.text);
            Assert.True(client.LoginButton.interactable);
        }

        // The dedicated server.
        [Fact]
        public void TheDedicatedServerLoadsTheIslandsAndSpawnsTheShips()
        {
            using var backend = new Backend();
            Game.Start(batchMode: true);

            Game.Until(() => Object.FindObjectsByType<NpcController>(FindObjectsSortMode.None).Length > 0, what: "the spawned NPCs");
            // Once loaded, every island is held by ADM.
            Game.Until(() => Object.FindObjectsByType<IslandMap>(FindObjectsSortMode.None).All(i => i.Tag == "ADM"), what: "the islands");

            Assert.True(Mirror.NetworkServer.active);
            // A server started in batch mode shows no login page.
            Assert.False(Game.Get<ClientManager>().LoginPage.activeInHierarchy);
            Assert.NotEmpty(Object.FindObjectsByType<IslandMap>(FindObjectsSortMode.None));
            Assert.NotEmpty(Object.FindObjectsByType<MonsterController>(FindObjectsSortMode.None));
        }

        [Fact]
        public void AnotherVersionDisablesLoginAndRegister()
        {
            // The backend reports version 2.0, which does not match the game's version.
            using var backend = new Backend("--version", "2.0");
            Game.Start();
            var client = Game.Get<ClientManager>();

            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");

            Assert.False(client.LoginButton.interactable);
            Assert.False(client.RegisterButton.interactable);
        }
    }
}
