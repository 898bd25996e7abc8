// Stand-in for Unity's UI Toolkit panel settings asset, and for namespaces the packages import
// without using anything from them.
namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject { }
}

// Imported by 001's Message.cs; nothing from it is used.
namespace UnityEngine.SceneManagement { }
