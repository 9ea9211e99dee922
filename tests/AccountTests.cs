/*
 * Drives the client's register and login pages as a user would, against a backend process that
 * each test starts, and checks the pages and the backend's log. Register only fills in the
 * register page and clicks. Registered waits for the version check before registering and for the
 * login page afterwards. LogIn builds on Registered and waits for the spawned local player. Each
 * test creates the Backend, which sets SERVER_URL, before Game.Start.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Register, log in.
    public class AccountTests
    {
        /// <summary>
        /// Returns right after the click without waiting for any reply, so callers do their own
        /// waiting.
        /// </summary>
        internal static void Register(ClientManager client, string name, string password)
        {
            client.PageRegister();
            client.RegisterEmailINP.text = name + "@example.com";
            client.RegisterUsernameINP.text = name;
            client.RegisterPasswordINP.text = password;
            client.RegisterButton.onClick.Invoke();
        }

        // Registers through the register page once the version check is done; returns at the filled-in login page.
        internal static ClientManager Registered(string name, string password)
        {
            var client = Game.Get<ClientManager>();
            // The register page is used only once OnlineTMP shows text, meaning the version check
            // has answered.
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            Register(client, name, password);
            Game.Until(() => client.LoginPage.activeSelf && client.LoginUsernameINP.text == name, what: "the login page");
            return client;
        }

        // Registers and logs in through the login page; returns when the local player has spawned.
        internal static Player LogIn(string name = "alice", string password = "secret1")
        {
            var client = Registered(name, password);
            client.LoginButton.onClick.Invoke();
            // The 15-second limit, longer than the 10-second default, covers login plus spawn.
            // Checking Name as well means the Player's values have arrived, not only its object.
            Game.Until(() => NetworkClient.localPlayer != null && client.GamePage.activeSelf && NetworkClient.localPlayer.GetComponent<Player>().Name == name, 15f, "the game page");
            return NetworkClient.localPlayer.GetComponent<Player>();
        }

        [Fact]
        public void RegisterStoresTheAccountAndFillsTheLoginPage()
        {
            using var backend = new Backend();
            Game.Start();

            var client = Registered("alice", "secret1");

            Assert.Equal("alice", client.LoginUsernameINP.text);
            Assert.Equal("secret1", client.LoginPasswordINP.text);
            // A register line with 200 shows that the backend accepted the request.
            Assert.Contains(backend.Log.ToList(), l => l.Contains("register") && l.Contains("200"));
        }

        [Fact]
        public void RegisterRefusesAShortPasswordAndATakenName()
        {
            using var backend = new Backend();
            Game.Start();
            var client = Game.Get<ClientManager>();
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");

            // A five-character password is refused on the client, so an error shows and no
            // register request reaches the backend's log.
            Register(client, "alice", "12345");
            // Half a second lets any request that was sent appear in the log before the check.
            EngineLoop.Run(0.5f);
            Assert.NotEqual("", client.RegisterErrorTMP.text);
            Assert.DoesNotContain(backend.Log.ToList(), l => l.Contains("register"));

            Register(client, "alice", "secret1");
            Game.Until(() => client.LoginPage.activeSelf, what: "the login page");
            // The same name a second time reaches the backend, and the error it returns,
            // containing "exists", is shown.
            Register(client, "alice", "secret2");
            Game.Until(() => client.RegisterErrorTMP.text.Contains("exists"), what: "the backend's error");
        }

        [Fact]
        public void LogInShowsTheGamePageWithThePlayersValues()
        {
            using var backend = new Backend();
            Game.Start();

            Player player = LogIn();

            Assert.Equal("1/1", player.Map);
            Assert.Equal("alice", player.Name);
            Assert.Equal("0", Game.Get<CanvasController>().GoldValueTMP.text);
        }

        [Fact]
        public void LogInWithAWrongPasswordShowsTheBackendsError()
        {
            using var backend = new Backend();
            Game.Start();
            var client = Registered("alice", "secret1");

            // The login page still holds the registered name, so only the password changes.
            client.LoginPasswordINP.text = "wrong12";
            client.LoginButton.onClick.Invoke();

            Game.Until(() => client.LoginErrorTMP.text.Contains("Wrong"), what: "the backend's error");
            Assert.False(client.GamePage.activeSelf);
        }
    }
}
