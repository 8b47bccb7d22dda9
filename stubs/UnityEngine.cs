// A stand-in for Unity's engine (UnityEngine), so that the game's script builds and runs without Unity:
// only the members the script calls, plus the frame loop and the mouse hook that the host (example/) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object {
    internal bool destroyed;

    public virtual string name { get; set; }

    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    public static void Destroy(Object obj) {
        if (obj != null) {
            PlayerLoop.destroyQueue.Add(obj);
        }
    }

    /// <summary>
    /// This stub's Instantiate ignores position and rotation and keeps the original's
    /// localPosition, whereas Unity places the clone at the given position. It also handles only
    /// GameObject originals, while Unity also clones components.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
        GameObject copy = (original as GameObject).Copy(original.name + "(Clone)");
        copy.transform.SetParent(parent);
        return copy as T;
    }

    internal virtual void DestroyNow() {
        destroyed = true;
    }
}

public class GameObject : Object {
    internal static readonly List<GameObject> scene = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name) {
        this.name = name;
        transform = AddComponent<Transform>();
        scene.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public static GameObject Find(string name) => scene.Find(obj => obj.name == name && obj.activeInHierarchy);

    /// <summary>
    /// This stub only sets the flag; Unity also calls OnEnable or OnDisable on the object's
    /// scripts.
    /// </summary>
    public void SetActive(bool value) {
        activeSelf = value;
    }

    public T AddComponent<T>() where T : Component, new() {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => (T)(object)components.Find(component => component is T);

    internal GameObject Copy(string copyName) {
        GameObject copy = new GameObject(copyName) { activeSelf = activeSelf };
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localScale = transform.localScale;
        foreach (Component component in components.FindAll(component => !(component is Transform))) {
            Component clone = component.Clone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        foreach (Transform child in transform.children) {
            child.gameObject.Copy(child.name).transform.SetParent(copy.transform);
        }
        return copy;
    }

    internal override void DestroyNow() {
        base.DestroyNow();
        scene.Remove(this);
        transform.SetParent(null);
        components.ForEach(component => component.destroyed = true);
        new List<Transform>(transform.children).ForEach(child => child.gameObject.DestroyNow());
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component Clone() => (Component)MemberwiseClone();

    internal override void DestroyNow() {
        base.DestroyNow();
        gameObject.components.Remove(this);
    }
}

public class Transform : Component {
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    /// <summary>
    /// This stub keeps localPosition unchanged, whereas Unity's one-argument SetParent keeps the
    /// world position and adjusts the local one.
    /// </summary>
    public void SetParent(Transform newParent) {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform Find(string path) {
        Transform found = this;
        foreach (string part in path.Split('/')) {
            found = found?.children.Find(child => child.name == part);
        }
        return found;
    }
}

public class MonoBehaviour : Component {
    internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine) {
        Coroutine coroutine = new Coroutine(this, routine);
        if (coroutine.Step()) {
            PlayerLoop.coroutines.Add(coroutine);
        }
        return coroutine;
    }

    public void StopAllCoroutines() {
        PlayerLoop.coroutines.RemoveAll(coroutine => coroutine.owner == this);
    }
}

public sealed class Coroutine {
    internal readonly MonoBehaviour owner;
    private readonly IEnumerator routine;
    private double resumeTime;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
        this.owner = owner;
        this.routine = routine;
    }

    internal bool atEndOfFrame => routine.Current is WaitForEndOfFrame;
    internal bool ready => routine.Current switch {
        WaitForSeconds => Time.timeAsDouble >= resumeTime,
        WaitUntil wait => wait.predicate(),
        _ => true
    };

    // Runs the routine up to its next yield; false once it has ended.
    internal bool Step() {
        if (!routine.MoveNext()) {
            return false;
        }
        if (routine.Current is WaitForSeconds wait) {
            resumeTime = Time.timeAsDouble + wait.seconds;
        }
        return true;
    }
}

public sealed class WaitForSeconds {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) {
        this.seconds = seconds;
    }
}

public sealed class WaitUntil {
    internal readonly Func<bool> predicate;

    public WaitUntil(Func<bool> predicate) {
        this.predicate = predicate;
    }
}

public sealed class WaitForEndOfFrame { }

// Not Unity's: the stand-in's own frame loop, which the host runs a frame at a time.
public static class PlayerLoop {
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Object> destroyQueue = new List<Object>();

    // Empties the scene, as loading a new one does.
    public static void Reset() {
        GameObject.scene.Clear();
        coroutines.Clear();
        destroyQueue.Clear();
    }

    /// <summary>
    /// A frame here runs Start, coroutines and the queued destroys, but never calls Update as Unity
    /// does each frame.
    /// </summary>
    public static void RunFrame() {
        Time.timeAsDouble += Time.deltaTime;
        foreach (GameObject obj in GameObject.scene.FindAll(obj => obj.activeInHierarchy)) {
            foreach (Component component in obj.components.FindAll(component => component is MonoBehaviour { started: false })) {
                ((MonoBehaviour)component).started = true;
                component.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }
        }
        Resume(coroutine => !coroutine.atEndOfFrame && coroutine.ready);
        Resume(coroutine => coroutine.atEndOfFrame);
        destroyQueue.ForEach(obj => obj.DestroyNow());
        destroyQueue.Clear();
        Input.buttonDown = -1;
    }

    private static void Resume(Predicate<Coroutine> due) {
        foreach (Coroutine coroutine in coroutines.ToArray()) {
            if (coroutines.Contains(coroutine) && due(coroutine) && !coroutine.Step()) {
                coroutines.Remove(coroutine);
            }
        }
    }
}

public static class Input {
    internal static int buttonDown = -1;

    public static bool GetMouseButtonDown(int button) => button == buttonDown;

    // Not Unity's: the host's hook, the button is down until the end of the next frame.
    public static void PressMouseButton(int button) {
        buttonDown = button;
    }
}

public static class Time {
    /// <summary>
    /// This stub gives a fixed step from targetFrameRate, with 60 fps when none is set, while Unity
    /// measures the real time of the last frame.
    /// </summary>
    public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    public static double timeAsDouble { get; internal set; }
}

public static class Application {
    public static int targetFrameRate { get; set; } = -1;

    public static event Action quitting;

    /// <summary>
    /// This stub only raises quitting; Unity also shuts the player down.
    /// </summary>
    public static void Quit() {
        quitting?.Invoke();
    }
}

public static class Random {
    private static readonly System.Random random = new System.Random();

    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public static class Mathf {
    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public record struct Vector2Int(int x, int y) {
    public static Vector2Int one => new Vector2Int(1, 1);

    public int this[int index] {
        get => index == 0 ? x : y;
        set {
            if (index == 0) {
                x = value;
            }
            else {
                y = value;
            }
        }
    }

    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
    public static Vector2Int operator *(Vector2Int a, int b) => new Vector2Int(a.x * b, a.y * b);
    public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);
}

public record struct Vector2(float x, float y) {
    public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public record struct Vector3(float x, float y, float z) {
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);

    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion {
    /// <summary>
    /// This stub's identity is all zeros, unlike Unity's, which has w = 1.
    /// </summary>
    public static Quaternion identity => new Quaternion();
}

public record struct Color(float r, float g, float b, float a);

public class CanvasGroup : Component {
    private float alphaValue = 1;

    public float alpha { get => alphaValue; set => alphaValue = Math.Clamp(value, 0, 1); }
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
}
