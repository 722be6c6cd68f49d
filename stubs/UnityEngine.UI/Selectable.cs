// Stand-in for the Unity UI package: Selectable, Button, Toggle, Slider.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        public Animator animator => GetComponent<Animator>();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private bool on;

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }
    }

    public class Slider : Selectable
    {
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        private float min = 0;
        private float max = 1;
        private float current;

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current, true);
            }
        }

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public float normalizedValue => max == min ? 0 : (current - min) / (max - min);

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float old = current;
            current = Mathf.Clamp(input, min, max);
            // The handle is moved by setting its local x across the slider's own rect, while
            // Unity's Slider places the handle by setting its anchors and ignores its local
            // position.
            if (handleRect != null && GetComponent<RectTransform>() is RectTransform own)
            {
                Rect r = own.rect;
                Vector3 p = handleRect.localPosition;
                handleRect.localPosition = new Vector3(Mathf.Lerp(r.xMin, r.xMax, normalizedValue), p.y, p.z);
            }
            if (notify && old != current)
            {
                onValueChanged.Invoke(current);
            }
        }
    }
}
