// Stand-in for the engine's UI controls (UnityEngine.UI) with the members the game uses. Nothing is
// drawn and no control fires an event: the host sets a control and calls the handler it is wired to.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = string.Empty; }
    public class Image : Graphic { public Sprite sprite; }
    public class Selectable : Behaviour { public bool interactable = true; }
    public class Button : Selectable { }
    public class Toggle : Selectable { public bool isOn; }
    public class Slider : Selectable { public float value; }
    public class Dropdown : Selectable { public int value; }
    public class InputField : Selectable { public string text = string.Empty; }
}
