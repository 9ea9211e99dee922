// The scene's objects and prefabs for the social jobs: chat, chat line clicks and the fleet page's rows.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scene.Build calls Setup after every scene controller has been wired, so the chat and fleet
    /// fields read here already hold the objects that Wire made.
    /// </summary>
    public static class Social
    {
        public static void Setup()
        {
            var chat = Scene.Get<ChatController>();
            // The global chat's text, where a click on a line's link lands, and the click page with its Report button.
            var text = Child(chat.GlobalChatINP.gameObject, "Text");
            // Both the input field, as its text component, and the click controller read this one
            // TextMeshProUGUI, so a click on a line's link is resolved against the text shown.
            var tmp = text.AddComponent<TextMeshProUGUI>();
            tmp.rectTransform.sizeDelta = new Vector2(4000f, 2000f);
            chat.GlobalChatINP.textComponent = tmp;
            var click = text.AddComponent<ChatClickController>();
            click.TmpText = tmp;
            click.WriteInputField = chat.MessageInput;
            // Wire fills only fields that are still null, so TmpText and WriteInputField, set just
            // above, are kept and only the controller's other fields are filled.
            Scene.Wire(click);
            var panel = Child(chat.ChatClickPageGO, "Panel");
            Child(panel, "Report").AddComponent<Button>();
            Scene.Buttons(panel, chat.CloseChatClickPage);
            Scene.Buttons(chat.AnnouncementServerGO, chat.CloseAnnouncementServerGO);
            var canvas = Scene.Get<CanvasController>();
            Scene.Buttons(Scene.Shared("GamePage"), canvas.OpenChat, canvas.OpenFleet);
            Scene.Buttons(canvas.ChatGO, chat.SwitchToGlobalChat, chat.SwitchToFleetChat);

            // The fleet page's rows, each a "Draft" under its list; members are marked online by ServerManager.
            var fleet = Scene.Get<FleetController>();
            // Each assignment replaces whatever Wire put in the draft field with a hidden Draft
            // made under its list, which is the list the rows are shown in.
            fleet.MEM_MemberDraftGO = Draft(fleet.MEM_MemberParentGO, "Id", "!RoleLeader", "!RoleCoLeader", "!RoleUser", "Name", "!Role", "!Exit", "!Online");
            fleet.APP_MemberDraftGO = Draft(fleet.APP_MemberParentGO, "Id", "Name", "Accept", "Reject");
            fleet.DON_MemberDraftGO = Draft(fleet.DON_MemberParentGO, "Name", "Amount", "!Gold", "!Pearl");
            fleet.FF_DraftGO = Draft(fleet.FF_ParentGO, "Name");
            // ServerManager is handed the same members list object that the members page shows.
            Scene.Get<ServerManager>().FleetMemberParent = fleet.MEM_MemberParentGO;
            // Draft made a Name child with a TextMeshProUGUI, so Find("Name") finds it; that text
            // is the argument of the persistent listener calling RemoveFriendlyFleet.
            Scene.Button(fleet.FF_DraftGO, fleet.RemoveFriendlyFleet, fleet.FF_DraftGO.transform.Find("Name").GetComponent<TextMeshProUGUI>());

            // The fleet page: without a fleet, the create and search pages; in a fleet, its five tabs, the announcement
            // and the leave pages; each with its fields, lists and buttons.
            Scene.Nest(canvas.FleetGO, fleet.NoFleetGO, fleet.InFleetGO, fleet.RestartGO, fleet.ResultGO, fleet.LeaveControlGO, fleet.AnnouncementGO, fleet.AnnouncementMadeGO);
            // Nest only moves these pages under their parent, leaving them in whatever active
            // state they had, whereas Page also activates its parts.
            Scene.Nest(fleet.NoFleetGO, fleet.CreateFleetGO, fleet.SearchFleetGO, fleet.FleetFoundGO);
            Scene.Buttons(fleet.NoFleetGO, fleet.CreateFleet, fleet.SearchFleet);
            Scene.Page(fleet.CreateFleetGO, fleet.CreateFleetFleetNameInputField.gameObject, fleet.CreateFleetFleetTagInputField.gameObject);
            Scene.Buttons(fleet.CreateFleetGO, fleet.CreateFleetVoid);
            Scene.Page(fleet.SearchFleetGO, fleet.SearchFleetInputField.gameObject);
            Scene.Buttons(fleet.SearchFleetGO, fleet.SearchFleetVoid);
            Scene.Page(fleet.FleetFoundGO, fleet.FleetFoundFleetNameTMP.gameObject);
            Scene.Buttons(fleet.FleetFoundGO, fleet.MEM_ApplyFleet);
            Scene.Buttons(fleet.ResultGO, fleet.CloseResultGO);

            Scene.Nest(fleet.InFleetGO, fleet.InformationPageGO, fleet.MembersPageGO, fleet.DonationPageGO, fleet.ApplicationPageGO, fleet.FriendlyFleetsPageGO);
            Scene.Buttons(fleet.InFleetGO, fleet.OpenInformationPage, fleet.OpenMembersPage, fleet.OpenDonationPage, fleet.OpenApplicationPage,
                fleet.OpenFriendlyFleetsPage, fleet.OpenAnnouncementPage, fleet.OpenLeaveControlVoid);
            Scene.Nest(fleet.InformationPageGO, fleet.INF_EditGO);
            // Three buttons named INF_OpenEditPage1 to INF_OpenEditPage3 each pass their own
            // number, 1, 2 or 3, to INF_OpenEditPage.
            for (int id = 1; id <= 3; id++) Scene.Button(fleet.InformationPageGO, fleet.INF_OpenEditPage, id, "INF_OpenEditPage" + id);
            Scene.Buttons(fleet.INF_EditGO, fleet.INF_CloseEditPage);
            Scene.Page(fleet.MembersPageGO, fleet.MEM_MemberParentGO);
            Scene.Nest(fleet.MembersPageGO, fleet.MEM_EditGO);
            // The string overload with an empty argument; with no name given, the button is named
            // MEM_CloseEditPage after its handler.
            Scene.Button(fleet.MEM_EditGO, fleet.MEM_CloseEditPage, "");
            Scene.Nest(fleet.ApplicationPageGO, fleet.VisiblityApplicationGO, fleet.NoPermissionApplicationGO);
            Scene.Page(fleet.VisiblityApplicationGO, fleet.APP_MemberParentGO);
            Scene.Page(fleet.DonationPageGO, fleet.DON_MemberParentGO);
            // The new amount field is itself the listener's argument, so each send handler
            // receives the field it reads its amount from.
            Scene.Button(fleet.DonationPageGO, fleet.DON_SendGoldDonation, Child(fleet.DonationPageGO, "GoldAmount").AddComponent<TMP_InputField>());
            Scene.Button(fleet.DonationPageGO, fleet.DON_SendPearlDonation, Child(fleet.DonationPageGO, "PearlAmount").AddComponent<TMP_InputField>());
            Scene.Nest(fleet.FriendlyFleetsPageGO, fleet.VisiblityFriendlyFleetGO, fleet.NoPermissionFriendlyFleetGO);
            Scene.Page(fleet.VisiblityFriendlyFleetGO, fleet.FF_ParentGO, fleet.AddFriendlyFleetInputField.gameObject);
            Scene.Buttons(fleet.VisiblityFriendlyFleetGO, fleet.AddFriendlyFleetUI);
            Scene.Page(fleet.AnnouncementGO, fleet.AnnouncementINP.gameObject);
            Scene.Buttons(fleet.AnnouncementGO, fleet.MakeAnnouncementVoid, fleet.CloseAnnouncementPage);
            Scene.Buttons(fleet.AnnouncementMadeGO, fleet.CloseAnnouncementMadeGO);
            Scene.Buttons(fleet.LeaveControlGO, fleet.MEM_LeaveFleet, fleet.CloseLeaveControlVoid);
            // The role page: a role button is picked, then confirmed.
            foreach (var role in new[] { "Leader", "CoLeader", "Member" })
            {
                // The role buttons take runtime listeners rather than persistent ones because each
                // passes its own Button object to MEM_ChangeRoleButtonVoid.
                var button = Child(fleet.MEM_EditGO, role).AddComponent<Button>();
                button.gameObject.AddComponent<Image>();
                // button is declared inside the loop, so each closure captures a different button;
                // Leader's listener passes the Leader button.
                button.onClick.AddListener(() => fleet.MEM_ChangeRoleButtonVoid(button));
            }
            // The confirm button comes after the three role buttons in the same edit page.
            Scene.Buttons(fleet.MEM_EditGO, fleet.MEM_ChangeRoleVoid);
        }

        static GameObject Child(GameObject parent, string name)
        {
            // Unlike Progress's Child, this one adds a RectTransform, as these objects sit inside
            // UI pages.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A row's draft: texts, buttons and marks by name; a leading '!' keeps a part hidden until the script shows it.
        static GameObject Draft(GameObject list, params string[] parts)
        {
            var draft = Child(list, "Draft");
            // The draft stays inactive as a template; rows made from it take their parts' active
            // states from here.
            draft.SetActive(false);
            foreach (var part in parts)
            {
                var go = Child(draft, part.TrimStart('!'));
                // A leading '!' is stripped from the name and makes the part inactive: "!Online"
                // becomes a hidden child named "Online", while "Name" stays active.
                go.SetActive(!part.StartsWith("!"));
                // Each part's component follows from its name: "Amount" gets a text, "Accept" a
                // button, and any other name, such as "Gold", an Image.
                if (go.name is "Id" or "Name" or "Amount") go.AddComponent<TextMeshProUGUI>();
                else if (go.name is "Role" or "Exit" or "Accept" or "Reject") go.AddComponent<Button>();
                else go.AddComponent<Image>();
            }
            // The draft is already parented under the list, so callers only store it.
            return draft;
        }
    }
}
