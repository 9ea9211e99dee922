// Stand-in for Unity Localization's LocalizeStringEvent: a component whose refresh sends its string (Unity's missing-entry text, as no string table ships) to OnUpdateString.
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();
        public UnityEvent<string> OnUpdateString { get; set; } = new UnityEvent<string>();

        public void RefreshString()
        {
            if (StringReference == null || StringReference.IsEmpty) return;
            OnUpdateString?.Invoke(StringReference.GetLocalizedString());
        }
    }
}
