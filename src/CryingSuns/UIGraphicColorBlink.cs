using UnityEngine.UI;

namespace CryingSuns
{
    /// <summary>
    /// Makes the UI graphics of its GameObject and children blink between two colours (AutoBlink of Graphic).
    /// </summary>
    public class UIGraphicColorBlink : AutoBlink<Graphic>
    {
    }
}
