// Заглушка UnityEngine.UI: только поля, которые читают и пишут скрипты из src/.
namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = string.Empty; }

    public class Slider : Behaviour { public float value; }

    public class InputField : Behaviour { public string text = string.Empty; }
}
