// Stand-in for Unity's UI Toolkit panel settings asset, and for a namespace the packages import
// without using anything from it.
namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject { }
}

// Imported by Pritaza.Auth.Selderio's Message.cs, which uses nothing from it. A namespace reaches
// other assemblies only through a type in it, so it holds one empty internal class.
namespace UnityEngine.SceneManagement
{
    internal static class Imported { }
}
