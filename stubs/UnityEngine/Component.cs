// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool awoken;
        internal bool started;
        internal bool isOn;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    EngineHost.Refresh(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) => EngineHost.StopRoutine(routine);
        public void StopCoroutine(IEnumerator routine) => EngineHost.StopRoutine(this, routine);
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);
        public void CancelInvoke() => EngineHost.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineHost.CancelInvokes(this, methodName);
    }

    // No rotation: position = parent's position + localPosition.
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        /// <summary>
        /// Scale is stored and copied but never applied to positions, unlike Unity, where a
        /// parent's scale multiplies its children's local offsets.
        /// </summary>
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parentT is null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT is null ? value : value - parentT.position;
        }

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            Link(newParent);
            if (worldPositionStays)
            {
                position = world;
            }
            EngineHost.RefreshTree(go);
        }

        internal void Link(Transform newParent)
        {
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
        }

        private List<Transform> Siblings => parentT?.children ?? EngineHost.Roots();

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // On a root object this stub does nothing, whereas Unity moves it among the scene's
            // root objects.
            if (parentT is null)
            {
                return;
            }
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Value state copied by Instantiate.
        internal virtual void CopyValues(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
        }

        // Takes the place of another transform on the same object (Transform to RectTransform).
        internal void TakeOver(Transform old)
        {
            CopyValues(old);
            if (old.parentT is not null)
            {
                int i = old.parentT.children.IndexOf(old);
                old.parentT.children[i] = this;
                parentT = old.parentT;
            }
            foreach (var child in old.children)
            {
                child.parentT = this;
                children.Add(child);
            }
            old.children.Clear();
        }
    }

    // Pivot at the centre: rect = (-w/2, -h/2, w, h).
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            // The corners come from position and sizeDelta alone, so scale and anchors are
            // ignored, whereas Unity's world corners take scale, rotation and anchors into
            // account.
            var p = position;
            float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
            corners[0] = new Vector3(p.x - w, p.y - h, p.z);
            corners[1] = new Vector3(p.x - w, p.y + h, p.z);
            corners[2] = new Vector3(p.x + w, p.y + h, p.z);
            corners[3] = new Vector3(p.x + w, p.y - h, p.z);
        }

        internal override void CopyValues(Transform from)
        {
            base.CopyValues(from);
            if (from is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
