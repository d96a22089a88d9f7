// Stand-in for Unity's API, not Unity: audio, particles, renderers, meshes, materials, animators
// and canvases. Nothing is drawn; a played sound is one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// A placeholder clip: a name and a length.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [SerializeField] float volumeValue = 1f;
        [SerializeField] float pitchValue = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = value; }

        /// <summary>
        /// Until Stop, or until the clip has run its length when it does not loop.
        /// </summary>
        public bool isPlaying => playing && (loop || Time.realtimeSinceStartup - startedAt < clip.length);

        public void Play()
        {
            if (!clip)
                return;
            playing = true;
            startedAt = Time.realtimeSinceStartup;
            Console.WriteLine("[sound] " + clip.name);
        }

        public void Stop() { playing = false; }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
        internal GameObject other;
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] float rate;
        [NonSerialized] bool playing;
        [NonSerialized] readonly List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();

        public bool isPlaying => playing;
        public EmissionModule emission => new EmissionModule(this);

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            collisionEvents.AddRange(collisions.Where(e => e.other == go));
            return collisionEvents.Count;
        }

        /// <summary>
        /// Stand-in only: this system's particles hit the object at those points, which sends
        /// OnParticleCollision to the scripts on this system's object. It simulates no particles.
        /// </summary>
        public void Collide(GameObject other, params Vector3[] intersections)
        {
            collisions.AddRange(intersections.Select(p => new ParticleCollisionEvent { intersection = p, other = other }));
            Engine.SendToObject(gameObject, "OnParticleCollision", other);
            collisions.Clear();
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get => system.rate; set => system.rate = value.constant; }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Stand-in only: a plain named material.
        /// </summary>
        public Material(string name) { this.name = name; }

        public void SetFloat(string name, float value) { }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] materialsValue = new Material[1];

        public Material material { get => materialsValue[0]; set => materialsValue[0] = value; }
        public Material[] materials => materialsValue;
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public bool emitting;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;

        public Mesh sharedMesh => mesh;
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }

    public class Canvas : Behaviour { }
}
