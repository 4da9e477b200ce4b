/*
 * Maps integer identifiers to clips of the attached tk2dSpriteAnimator's library and plays clips
 * by identifier. PrecacheAnimations builds the mapping list by passing each library clip name
 * through a caller-supplied delegate. Subclasses then call PlayAnimation with those identifiers.
 * RelinkAnimationClips later re-points existing mappings at library clips by position. Awake (or
 * Initialize, or PrecacheAnimations) must have cached the animator before the other members use
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(tk2dSpriteAnimator))]
public class AnimationController : MonoBehaviour
{
	public string CurrentAnimationName
	{
		get
		{
			if (this.m_animator.CurrentClip != null)
			{
				return this.m_animator.CurrentClip.name;
			}
			// An animator with no current clip reports an empty name rather than null.
			return string.Empty;
		}
	}

	protected virtual void Awake()
	{
		this.Initialize();
	}

	public void Initialize()
	{
		if (this.m_animator == null)
		{
			this.m_animator = base.GetComponent<tk2dSpriteAnimator>();
		}
	}

	public int GetNumAnimations()
	{
		if (this.m_animations == null)
		{
			return 0;
		}
		return this.m_animations.Count;
	}

	public tk2dBaseSprite GetSprite()
	{
		return this.m_animator.Sprite;
	}

	/// <summary>
	/// Linear search that returns the first mapping with a matching identifier, or null when none
	/// matches.
	/// </summary>
	private tk2dSpriteAnimationClip FindClip(int identifier)
	{
		for (int i = 0; i < this.m_animations.Count; i++)
		{
			AnimationController.AnimationMapping animationMapping = this.m_animations[i];
			if (animationMapping.identifier == identifier)
			{
				return animationMapping.clip;
			}
		}
		return null;
	}

	public void SetAnimationLibrary(tk2dSpriteAnimation library)
	{
		this.m_animator.Library = library;
	}

	/// <summary>
	/// A delegate returning false logs an error and skips the clip. An identifier of -1 skips it
	/// silently. A repeated identifier keeps the first clip mapped to it.
	/// </summary>
	public void PrecacheAnimations(AnimationController.AnimationNameToIntDelegate nameToInt)
	{
		if (this.m_animator == null)
		{
			this.m_animator = base.GetComponent<tk2dSpriteAnimator>();
		}
		// Clearing first means a second precache replaces the mapping list instead of appending to
		// it.
		this.m_animations.Clear();
		for (int i = 0; i < this.m_animator.Library.clips.Length; i++)
		{
			tk2dSpriteAnimationClip clip = this.m_animator.Library.clips[i];
			int id = 0;
			if (!nameToInt(clip.name, this, out id))
			{
				Debug.LogError("Failed to precache animation: " + clip.name);
			}
			else if (id != -1)
			{
				if (this.FindClip(id) == null)
				{
					this.m_animations.Add(new AnimationController.AnimationMapping(id, clip));
				}
				else
				{
					Debug.LogError(string.Format("Clip: {0} matched to ID: {1}, ID already taken!", clip.name, id));
				}
			}
		}
	}

	/// <summary>
	/// Assignment is by index, so mapping i receives library clip i. The count check only ensures
	/// the list and the library have the same length.
	/// </summary>
	public bool RelinkAnimationClips()
	{
		if (this.m_animations.Count != this.m_animator.Library.clips.Length)
		{
			Debug.LogError("Can not relink animations that does not match the library animations! Use precache first!");
			return false;
		}
		for (int i = 0; i < this.m_animations.Count; i++)
		{
			AnimationController.AnimationMapping animationMapping = this.m_animations[i];
			animationMapping.clip = this.m_animator.Library.clips[i];
		}
		return true;
	}

	protected bool PlayAnimation(int animationId)
	{
		tk2dSpriteAnimationClip clip = this.FindClip(animationId);
		if (clip == null)
		{
			Debug.LogError("No animation clip found for: " + animationId);
			return false;
		}
		// Names are compared so that requesting the clip already playing does not restart it.
		if (this.m_animator.CurrentClip == null || this.m_animator.CurrentClip.name != clip.name)
		{
			this.m_animator.Play(clip);
		}
		return true;
	}

	protected tk2dSpriteAnimator m_animator;

	[HideInInspector]
	public List<AnimationController.AnimationMapping> m_animations = new List<AnimationController.AnimationMapping>();

	[Serializable]
	public class AnimationMapping
	{
		public AnimationMapping(int id, tk2dSpriteAnimationClip c)
		{
			this.identifier = id;
			this.clip = c;
		}

		public int identifier;

		public tk2dSpriteAnimationClip clip;
	}

	/// <summary>
	/// Returns whether the name could be translated; the identifier comes back through the out
	/// parameter.
	/// </summary>
	public delegate bool AnimationNameToIntDelegate(string name, AnimationController controller, out int identifier);
}
