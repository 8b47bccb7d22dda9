// A stand-in for Unity's UI, its event system and TextMesh Pro: the components the game's script reads and sets.
namespace UnityEngine.UI {
    public struct ColorBlock {
        public Color disabledColor { get; set; }
    }

    public class Button : Component {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; }
    }
}

namespace UnityEngine.EventSystems {
    /// <summary>
    /// Holds no triggers and fires no events, unlike Unity's EventTrigger.
    /// </summary>
    public class EventTrigger : MonoBehaviour { }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Component {
        public string text { get; set; }
        public UnityEngine.Color color { get; set; }
    }
}
