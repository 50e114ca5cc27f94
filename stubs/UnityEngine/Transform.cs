// Stand-in for the Unity engine (Transform, RectTransform): not Unity's code. Parent and children, local and world
// position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentRef;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 position = this.position, scale = lossyScale;
            Quaternion rotation = this.rotation;
            SetParentInternal(p);
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                var parentScale = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            SceneObjects.UpdateActivation(gameObject);
        }
        internal void SetParentInternal(Transform p)
        {
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
        }
        internal void CopyLocal(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            if (this is RectTransform rect && other is RectTransform otherRect) rect.sizeDelta = otherRect.sizeDelta;
        }

        public Vector3 lossyScale
        {
            get
            {
                var s = parentRef == null ? Vector3.one : parentRef.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }
        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRef == null ? localRotation : parentRef.rotation * localRotation;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 local)
        {
            var s = lossyScale;
            return position + rotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
        }
        public Vector3 InverseTransformPoint(Vector3 world)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    /// <summary>Every GameObject of the stand-in holds one, so UI and scene objects alike answer GetComponent&lt;RectTransform&gt;.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// This reads and writes localPosition directly, with no anchors; in Unity anchoredPosition
        /// is measured from the anchors.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The rect is always centred, as if the pivot were fixed at the middle; in Unity the pivot
        /// places it.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
