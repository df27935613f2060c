// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events) and for TextMeshPro (TMPro),
// which ship with the engine: a text prints its new value, as this stand-in's screen; a click invokes onClick.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class MaskableGraphic : MonoBehaviour
    {
        private string shown;

        public string text
        {
            get => shown;
            set
            {
                if (shown != value)
                {
                    Debug.Log("[" + gameObject.name + "] " + value);
                }
                shown = value;
            }
        }
    }

    public class Text : MaskableGraphic { }

    public class Image : MonoBehaviour { }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic { }
}
