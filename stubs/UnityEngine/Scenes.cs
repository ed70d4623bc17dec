// Stand-in for the Unity engine: scene loading, the event system and the UI text, which prints.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene's objects go and its registered builder builds it again.</summary>
        public static void LoadScene(string sceneName) => PlayerLoop.RequestLoad(sceneName);

        public static Scene GetActiveScene() => new Scene { name = PlayerLoop.activeScene };
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;

        private void Awake() => current = this;

        /// <summary>Always false: the console has no pointer over a control.</summary>
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        private string shown = "";

        /// <summary>Setting the text prints one line, in place of a display.</summary>
        public string text
        {
            get => shown;
            set
            {
                shown = value;
                Console.WriteLine("[" + name + "] " + value);
            }
        }
    }
}
