// Stand-in for the Unity engine, which no registry serves: rendering and UI are not rebuilt; these
// hold what src/ sets and reads.
using System;

namespace UnityEngine
{
    public class MeshRenderer : Component
    {
    }

    public class TrailRenderer : Component
    {
    }

    public class Camera : Component
    {
        // A perspective camera with a 60 degree vertical field of view, filling the screen.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float height = MathF.Tan(Mathf.PI / 6), width = height * Screen.width / Screen.height;
            var direction = new Vector3((position.x / Screen.width * 2 - 1) * width, (position.y / Screen.height * 2 - 1) * height, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public class RectTransform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Rect rect => new() { width = sizeDelta.x };
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public RectTransform rectTransform { get; } = new();
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Component
    {
        public void Play()
        {
        }
    }
}
