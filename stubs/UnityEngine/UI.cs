// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.UI, TMPro): not Unity's code. Components hold the
// values the scripts set and read; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ToArray().ForEach(l => l(arg0));
    }

    static class ArrayExtensions
    {
        internal static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
    public class Canvas : Behaviour { }
    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public virtual string text { get; set; } = "";
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        string value = "";

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public bool isFocused { get; private set; }
        /// <summary>
        /// Setting text here notifies nobody, unlike TextMeshPro, where the text setter raises
        /// onValueChanged.
        /// </summary>
        public string text { get => value; set => SetTextWithoutNotify(value); }
        public void SetTextWithoutNotify(string input) => value = input ?? "";
        public void ActivateInputField() => isFocused = true;
    }
}
