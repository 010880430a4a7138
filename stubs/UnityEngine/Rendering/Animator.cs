// Stand-in for Unity's Animator: parameters (triggers, bools, ints, floats) are kept, Play and SetTrigger record the
// current state name that GetCurrentAnimatorStateInfo(...).IsName answers; the controller has no clips, states or
// transitions unless a prefab gives them (its default state, and transitions on a bool or at the end of a state, run
// when the state is asked for or a bool is set; a state's clip may set objects active when the state is entered).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[SerializeField] RuntimeAnimatorController m_Controller;
		[SerializeField] Avatar m_Avatar;

		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		string m_State = "";
		float m_StateTime;

		/// <summary>The controller set on the animator; else an empty one (no clips).</summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller ?? (m_Controller = new RuntimeAnimatorController { name = name }); }
			set { m_Controller = value; }
		}

		public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
		public float speed { get; set; } = 1f;

		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

		public void SetTrigger(string name) { m_Parameters[name] = true; Enter(name); }
		public void ResetTrigger(string name) { m_Parameters.Remove(name); }
		public void SetBool(string name, bool value) { m_Parameters[name] = value; Advance(); }
		public bool GetBool(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		public int GetInteger(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
		public void SetFloat(string name, float value) { m_Parameters[name] = value; }
		public float GetFloat(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }

		public void Play(string stateName) { Enter(stateName); }
		public void Play(string stateName, int layer) { Enter(stateName); }
		public void Play(string stateName, int layer, float normalizedTime) { Enter(stateName); }

		void Enter(string state)
		{
			m_State = state ?? "";
			m_StateTime = Time.time;
			AnimationClip clip = System.Array.Find(runtimeAnimatorController.m_Clips, c => c != null && c.name == m_State);
			if (clip == null) return;
			foreach (string path in clip.m_Activates)
			{
				Transform target = transform.Find(path);
				if (target != null) target.gameObject.SetActive(true);
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			return new AnimatorStateInfo(m_State, Time.time - m_StateTime);
		}

		/// <summary>Enters the default state if none was entered, then takes the transitions whose condition holds.</summary>
		void Advance()
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			if (m_State.Length == 0 && !string.IsNullOrEmpty(controller.m_DefaultState)) Enter(controller.m_DefaultState);
			for (int hops = 0; hops < 8; hops++)
			{
				AnimatorTransition next = System.Array.Find(controller.m_Transitions, t => (t.from == m_State || t.from == "Any") && t.to != m_State
					&& (string.IsNullOrEmpty(t.parameter) ? Time.time - m_StateTime >= controller.Length(m_State) : GetBool(t.parameter) == t.value));
				if (next == null) break;
				Enter(next.to);
			}
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string m_Name;
		readonly float m_Time;

		internal AnimatorStateInfo(string name, float time)
		{
			m_Name = name;
			m_Time = time;
		}

		/// <summary>Whether the last played or triggered state has this name (or path ending in it).</summary>
		public bool IsName(string name)
		{
			if (m_Name == null || name == null) return false;
			return m_Name == name || name.EndsWith("." + m_Name) || m_Name.EndsWith("." + name);
		}

		public int shortNameHash { get { return Animator.StringToHash(m_Name); } }
		/// <summary>Headless a state lasts one second: normalizedTime is the seconds since it was entered.</summary>
		public float length { get { return 1f; } }
		public float normalizedTime { get { return m_Time; } }
	}

	public class RuntimeAnimatorController : Object
	{
		[SerializeField] internal AnimationClip[] m_Clips = new AnimationClip[0];
		[SerializeField] internal string m_DefaultState;
		[SerializeField] internal AnimatorTransition[] m_Transitions = new AnimatorTransition[0];

		public AnimationClip[] animationClips { get { return m_Clips; } }

		/// <summary>The length of the clip named as the state; one second if there is none.</summary>
		internal float Length(string state)
		{
			AnimationClip clip = System.Array.Find(m_Clips, c => c != null && c.name == state);
			return clip != null ? clip.length : 1f;
		}
	}

	/// <summary>A transition of the stand-in's controller: from a state ("Any" for every state) to another when the bool
	/// parameter has the value, or, with no parameter, when the state's clip has played.</summary>
	[System.Serializable]
	internal sealed class AnimatorTransition
	{
		public string from;
		public string to;
		public string parameter;
		public bool value;
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }

		/// <summary>The objects (paths from the animator's object) that the clip turns on, as a clip keying their active flag.</summary>
		[SerializeField] internal string[] m_Activates = new string[0];
	}

	public sealed class Avatar : Object
	{
		public bool isValid { get { return false; } }
		public bool isHuman { get { return false; } }
	}
}
