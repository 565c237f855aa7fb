// Stand-in for the Unity engine: Application, Input, Screen, Debug, cameras, lights, renderers,
// particles, colliders, canvases (value holders only: nothing is drawn here).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static readonly string defaultDir = Path.Combine(AppContext.BaseDirectory, "Data");
        static string dataDir = defaultDir, persistentDir = defaultDir;

        // Writable folders (created on demand); tests point them at a temp folder. Default: "Data" beside the binaries.
        public static string dataPath { get { Directory.CreateDirectory(dataDir); return dataDir; } set { dataDir = value; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(persistentDir); return persistentDir; } set { persistentDir = value; } }
        public static bool isMobilePlatform { get { return false; } }
        public static int targetFrameRate = -1;

        // Set by Quit(); the start program polls it (PlayerLoop.Reset clears it).
        public static bool QuitRequested { get; set; }
        /// <summary>
        /// Unity closes the player on Quit; here it only raises the flag, so a caller must poll it
        /// and stop itself.
        /// </summary>
        public static void Quit() { QuitRequested = true; }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public enum KeyCode { None = 0, Escape = 27, PageUp = 280, PageDown = 281 }

    // No input device here: nothing is ever pressed or touched.
    public static class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException(nameof(index), "No touches in the stand-in."); }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetKey(KeyCode key) { return false; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the real window size; the camera's
        /// aspect and pixel sizes follow these numbers.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    // An orthographic camera at its transform's position; the conversions are plain computations.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = Screen.width / (float)Screen.height;
        public RenderTexture targetTexture;

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public void ResetAspect() { aspect = Screen.width / (float)Screen.height; }

        /// <summary>
        /// The conversions treat the camera as orthographic and ignore its rotation, whereas
        /// Unity's camera defaults to perspective and uses its full view matrix.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (p.y - 0.5f) * 2f * orthographicSize, c.z + p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (w.y - c.y) / (2f * orthographicSize) + 0.5f, w.z - c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        /// <summary>
        /// The ray always points along world forward, unlike Unity, which uses the camera's own
        /// facing.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 p) { return new Ray(ViewportToWorldPoint(p), Vector3.forward); }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool receiveShadows;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystemRenderer : Renderer { }

    // Holds values; nothing is emitted, so it is never playing.
    public class ParticleSystem : Component
    {
        [SerializeField] bool emitting = true;

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emitting; } set { ps.emitting = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return false; } }
        public void Stop() { }
        public void Clear() { }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class PolygonCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    // Nothing is hit: there is no physics here.
    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3[] c = new Vector3[4];
            rect.GetWorldCorners(c);
            Vector3 a = cam == null ? c[0] : cam.WorldToScreenPoint(c[0]);
            Vector3 b = cam == null ? c[2] : cam.WorldToScreenPoint(c[2]);
            return screenPoint.x >= a.x && screenPoint.x <= b.x && screenPoint.y >= a.y && screenPoint.y <= b.y;
        }
    }
}
