// A plain stand-in for the Unity engine's UI text, which renders nothing; only the members that
// the game's scripts and the example call.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; }
        public Color color { get; set; }
    }
}
