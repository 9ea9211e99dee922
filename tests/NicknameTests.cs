/*
 * Logs alice in with bob already registered, then tries three names in the change-nickname field.
 * A too-short name is refused at once, while the taken and the free name each wait for the
 * backend's answer. A second start on the same data path then logs in from the login button alone,
 * showing that the new name was stored.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Change the nickname.
    public class NicknameTests
    {
        [Fact]
        public void ANewNicknameIsStoredAndShownAndATakenOneIsRefused()
        {
            using var backend = new Backend();
            Game.Start();
            string data = Application.persistentDataPath;
            // Registering bob first is what makes "bob" a taken name below.
            AccountTests.Registered("bob", "secret1");
            AccountTests.LogIn("alice", "secret1");
            var canvas = Game.Get<CanvasController>();

            canvas.UIChangeNicknameIF.text = "ab";
            canvas.ChangeNicknameVoid();
            Assert.Equal(canvas.Localize("NicknameTooShort"), canvas.UIChangeNicknameResult.text);

            canvas.UIChangeNicknameIF.text = "bob";
            canvas.ChangeNicknameVoid();
            Game.Until(() => canvas.UIChangeNicknameResult.text == canvas.Localize("NicknameAlreadyExist"), what: "the refusal");

            canvas.UIChangeNicknameIF.text = "captain";
            canvas.ChangeNicknameVoid();
            Game.Until(() => canvas.UIChangeNicknameResult.text == canvas.Localize("NicknameChanged"), what: "the change");

            // Reusing the first run's data path keeps what the login page saved, so the login
            // button alone brings the account back.
            Game.Start(dataPath: data);
            var client = Game.Get<ClientManager>();
            Game.Until(() => client.OnlineTMP.text != "", what: "the version check");
            client.LoginButton.onClick.Invoke();
            Game.Until(() => NetworkClient.localPlayer != null && NetworkClient.localPlayer.GetComponent<Player>().Name == "captain", 15f, "the new name");
        }
    }
}
