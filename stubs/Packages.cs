// Stand-in for the Unity packages the scripts use, not those packages: UI, events, the Input
// System, URP's volumes, Cinemachine and TextMeshPro, each holding its state plainly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        [SerializeField] float fillAmountValue = 1f;

        public float fillAmount { get => fillAmountValue; set => fillAmountValue = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// Keeps persistent calls (a target object and a method name), as the inspector sets them.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        internal List<(Object target, string method)> calls = new List<(Object, string)>();

        public void Invoke()
        {
            foreach (var (target, method) in calls.ToArray())
                if (target)
                    target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(target, null);
        }

        internal UnityEvent CopyFor(Func<Object, Object> map) =>
            new UnityEvent { calls = calls.Select(c => (map(c.target), c.method)).ToList() };
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.calls.Add(((UnityEngine.Object)call.Target, call.Method.Name));
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;

            /// <summary>
            /// Stand-in only: what the input device reports for one action.
            /// </summary>
            public CallbackContext(InputActionPhase phase, object value = null)
            {
                this.phase = phase;
                this.value = value;
            }

            public InputActionPhase phase { get; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }
    }
}

namespace UnityEngine.UIElements
{
    // Imported by PlayerInput; nothing is used from it.
    static class Namespace { }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components;

        /// <summary>
        /// Ignores overrides and allows a second component of one type; URP's Add throws on a
        /// duplicate type and, given true, turns every override on.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }

    public class ClampedFloatParameter
    {
        public float value;

        public ClampedFloatParameter(float value) { this.value = value; }

        /// <summary>
        /// Only sets the value, with no clamping to a range and no override state, both of which
        /// URP's parameter keeps.
        /// </summary>
        public void Override(float x) { value = x; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }
}

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>
        /// Only prints a line naming the source; Cinemachine's sends an impulse signal to listening
        /// cameras.
        /// </summary>
        public void GenerateImpulse() => Console.WriteLine("[camera] impulse from " + name);
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }
}
