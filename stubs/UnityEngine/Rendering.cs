// Stand-in for the Unity engine's rendering parts and devices: plain holders that keep what is
// set and draw nothing (Material, Shader, textures, Renderer, Camera, Collider, particles,
// Animation).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode { CompleteOthers, PlayNow }
	public enum PlayMode { StopSameLayer, StopAll }

	public class Shader : Object
	{
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name gives a shader here, made and cached on first use, whereas Unity's Shader.Find
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader shader))
				shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }

		public void SetFloat(string property, float value) { properties[property] = value; }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public void SetColor(string property, Color value) { properties[property] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		[SerializeField] Material[] instances;

		public Material[] materials
		{
			get
			{
				if (instances == null)
				{
					instances = new Material[sharedMaterials.Length == 0 ? 1 : sharedMaterials.Length];
					for (int i = 0; i < instances.Length; i++)
						instances[i] = i < sharedMaterials.Length ? new Material(sharedMaterials[i]) : new Material();
				}
				return instances;
			}
			set { instances = value; }
		}

		public Material material { get { return materials[0]; } set { materials[0] = value; } }
	}

	public class SkinnedMeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class ParticleSystem : Component
	{
		public int emitted;
		public bool isPlaying;
		public void Emit(int count) { emitted += count; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleEmitter : Component
	{
		public int emitted;
		public void Emit() { emitted++; }
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public class AnimationState
	{
		public string name;
		public float speed = 1f;
		public int layer;
		public AnimationClip clip = new AnimationClip();
		internal float startTime;
		internal bool playing;
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState state))
					states[name] = state = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				return state;
			}
		}

		/// <summary>
		/// Plays any name and always returns true, whereas Unity's Animation.Play returns false
		/// when no clip of that name exists.
		/// </summary>
		public bool Play(string name)
		{
			AnimationState state = this[name];
			state.playing = true;
			state.startTime = Time.time;
			return true;
		}

		public void Stop() { foreach (AnimationState state in states.Values) state.playing = false; }

		/// <summary>
		/// Starts the clip at once and ignores queue, where Unity waits for the other animations to
		/// finish first.
		/// </summary>
		public AnimationState PlayQueued(string name, QueueMode queue = QueueMode.CompleteOthers)
		{
			Play(name);
			return this[name];
		}

		public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			if (mode == PlayMode.StopAll) Stop();
			return PlayQueued(name, queue);
		}

		/// <summary>Playing from its start until its clip's length has run at its speed, or Stop.</summary>
		public bool IsPlaying(string name)
		{
			return states.TryGetValue(name, out AnimationState state) && state.playing
				&& (Time.time - state.startTime) * System.Math.Abs(state.speed) < state.clip.length;
		}
	}
}
