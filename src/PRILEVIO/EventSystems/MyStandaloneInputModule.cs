using UnityEngine.EventSystems;

namespace PRILEVIO.EventSystems
{
    /// <summary>
    /// The game's input module, kept on each scene's EventSystem and handed on by SceneController.
    /// It processes input as the standard module does.
    /// </summary>
    public class MyStandaloneInputModule : StandaloneInputModule
    {
    }
}
