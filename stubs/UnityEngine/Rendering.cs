// A plain stand-in for the Unity engine: the camera and sprites, which render nothing; only the
// members that the game's scripts and the example call.
namespace UnityEngine
{
    public class Camera : Component
    {
        /// <summary>The camera that was added last.</summary>
        public static Camera main { get; private set; }

        public Camera() { main = this; }

        public float orthographicSize { get; set; }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public bool flipX { get; set; }
    }
}
