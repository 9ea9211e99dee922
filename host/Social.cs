// The scene's objects and prefabs for the social jobs: chat, chat line clicks and the fleet page's rows.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Social
    {
        public static void Setup()
        {
            var chat = Scene.Get<ChatController>();
            // The global chat's text, where a click on a line's link lands, and the click page with its Report button.
            var text = Child(chat.GlobalChatINP.gameObject, "Text");
            var tmp = text.AddComponent<TextMeshProUGUI>();
            tmp.rectTransform.sizeDelta = new Vector2(4000f, 2000f);
            chat.GlobalChatINP.textComponent = tmp;
            var click = text.AddComponent<ChatClickController>();
            click.TmpText = tmp;
            click.WriteInputField = chat.MessageInput;
            Scene.Wire(click);
            Child(Child(chat.ChatClickPageGO, "Panel"), "Report").AddComponent<Button>();

            // The fleet page's rows, each a "Draft" under its list; members are marked online by ServerManager.
            var fleet = Scene.Get<FleetController>();
            fleet.MEM_MemberDraftGO = Draft(fleet.MEM_MemberParentGO, "Id", "!RoleLeader", "!RoleCoLeader", "!RoleUser", "Name", "!Role", "!Exit", "!Online");
            fleet.APP_MemberDraftGO = Draft(fleet.APP_MemberParentGO, "Id", "Name", "Accept", "Reject");
            fleet.DON_MemberDraftGO = Draft(fleet.DON_MemberParentGO, "Name", "Amount", "!Gold", "!Pearl");
            fleet.FF_DraftGO = Draft(fleet.FF_ParentGO, "Name");
            Scene.Get<ServerManager>().FleetMemberParent = fleet.MEM_MemberParentGO;
            // The role page: a role button is picked, then confirmed.
            foreach (var role in new[] { "Leader", "CoLeader", "Member" })
            {
                var button = Child(fleet.MEM_EditGO, role).AddComponent<Button>();
                button.gameObject.AddComponent<Image>();
                button.onClick.AddListener(() => fleet.MEM_ChangeRoleButtonVoid(button));
            }
            Child(fleet.MEM_EditGO, "Confirm").AddComponent<Button>().onClick.AddListener(fleet.MEM_ChangeRoleVoid);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A row's draft: texts, buttons and marks by name; a leading '!' keeps a part hidden until the script shows it.
        static GameObject Draft(GameObject list, params string[] parts)
        {
            var draft = Child(list, "Draft");
            draft.SetActive(false);
            foreach (var part in parts)
            {
                var go = Child(draft, part.TrimStart('!'));
                go.SetActive(!part.StartsWith("!"));
                if (go.name is "Id" or "Name" or "Amount") go.AddComponent<TextMeshProUGUI>();
                else if (go.name is "Role" or "Exit" or "Accept" or "Reject") go.AddComponent<Button>();
                else go.AddComponent<Image>();
            }
            return draft;
        }
    }
}
