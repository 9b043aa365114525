// A stand-in for Unity's UI, TextMeshPro and the namespaces the scripts name: only what the scripts and the example use.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}

// Named in the scripts' using directives; a namespace needs a type to exist.
namespace UnityEngine.Animations { internal class Placeholder { } }
namespace UnityEngine.Jobs { internal class Placeholder { } }
