// Stand-in for Unity's UI module (UnityEngine.UI) and scene loading (UnityEngine.SceneManagement).
// Nothing is drawn: the widgets hold their values, and no scene file is loaded.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : Behaviour { }

    public class Dropdown : Behaviour
    {
        public int value { get; set; }
        public List<OptionData> options { get; } = new List<OptionData>();

        public void ClearOptions() => options.Clear();

        // Redraws the caption in Unity; there is nothing to draw here.
        public void RefreshShownValue() { }

        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene activeScene;

        // Records the scene asked for; scenes are not written here.
        public static void LoadScene(string sceneName)
        {
            Debug.Log("Loading scene " + sceneName);
            activeScene = new Scene { name = sceneName };
        }

        public static Scene GetActiveScene() => activeScene;
    }
}
