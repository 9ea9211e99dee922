using UnityEngine;
using Xunit;

namespace Tests
{
    // J1: start the game.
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
            Assert.Equal("0", client.TotalTMP.text);
            Assert.True(client.LoginButton.interactable);
        }

        [Fact]
        public void AnotherVersionDisablesLoginAndRegister()
        {
            using var backend = new Backend("--version", "2.0");
            Game.Start();
            var client = Game.Get<ClientManager>();

            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");

            Assert.False(client.LoginButton.interactable);
            Assert.False(client.RegisterButton.interactable);
        }
    }
}
