// Stand-in for the Unity engine, not Unity's code: transforms and the vectors that place them, in 2D (turns about z only).
namespace UnityEngine
{
    public class Transform : Component
    {
        public Transform parent { get; private set; }
        internal List<Transform> children = new();
        public Vector3 localPosition;
        float angle;

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        float turn => ((parent?.turn ?? 0) + angle % 360 + 360) % 360;
        public Quaternion rotation => new() { eulerAngles = new Vector3(0, 0, turn) };

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Turn(value - parent.position, -parent.turn);
        }

        public Vector3 TransformPoint(Vector3 point) => position + Turn(point, turn);

        static Vector3 Turn(Vector3 p, float degrees)
        {
            double r = degrees * Math.PI / 180;
            float cos = (float)Math.Round(Math.Cos(r), 6), sin = (float)Math.Round(Math.Sin(r), 6);
            return new Vector3(p.x * cos - p.y * sin, p.x * sin + p.y * cos, p.z);
        }

        /// <summary>
        /// Only zAngle counts here: xAngle and yAngle are ignored, unlike Unity, which turns the
        /// transform about all three axes.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => angle += zAngle;
        /// <summary>
        /// Only axis.z is used, so any axis without a z part leaves the transform unturned, unlike
        /// Unity, which turns about the whole axis.
        /// </summary>
        public void Rotate(Vector3 axis, float degrees) => angle += axis.z * degrees;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var at = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = at;
        }

        public void SetAsLastSibling()
        {
            // A transform with no parent throws here, unlike Unity, which moves a root object to
            // the end of the scene's order.
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        internal bool IsChildOf(Transform other) => this == other || parent != null && parent.IsChildOf(other);
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new(.5f, .5f), anchorMin, anchorMax;
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
    }

    public struct Quaternion { public Vector3 eulerAngles; }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class RectTransformUtility
    {
        // An overlay canvas: the screen point on the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}
