// Stands in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip, tk2dSpriteAnimationFrame): clips step through their frames over time.
using System;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] tk2dSpriteAnimation library;
	[SerializeField] int defaultClipId;
	tk2dSpriteAnimationClip currentClip;
	float clipTime;
	int currentFrame = -1;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }
	public int DefaultClipId { get { return defaultClipId; } set { defaultClipId = value; } }
	public tk2dSpriteAnimationClip DefaultClip => library == null ? null : library.GetClipById(defaultClipId);
	public bool Playing { get; private set; }
	public tk2dSpriteAnimationClip CurrentClip => currentClip;
	public int CurrentFrame => currentFrame;

	public void Play() { PlayFromFrame(0); }

	// A missing clip completes at once, as in tk2d, so that nothing waits on it.
	public void PlayFromFrame(int frame)
	{
		currentClip = DefaultClip;
		if (currentClip == null || currentClip.frames == null || currentClip.frames.Length == 0)
		{
			Playing = false;
			AnimationCompleted?.Invoke(this, currentClip);
			return;
		}
		Playing = true;
		clipTime = 0;
		currentFrame = -1;
		SetFrame(frame, true);
		clipTime = currentFrame;
	}

	public void Stop() { Playing = false; }

	public void SetFrame(int frame, bool triggerEvent)
	{
		if (currentClip == null) currentClip = DefaultClip;
		if (currentClip == null || currentClip.frames == null || currentClip.frames.Length == 0) return;
		frame = Mathf.Clamp(frame, 0, currentClip.frames.Length - 1);
		if (frame == currentFrame) return;
		currentFrame = frame;
		clipTime = frame;
		var f = currentClip.frames[frame];
		var sprite = GetComponent<tk2dBaseSprite>();
		if (sprite && f.spriteCollection != null) sprite.SetSprite(f.spriteCollection, f.spriteId);
		if (triggerEvent && f.triggerEvent) AnimationEventTriggered?.Invoke(this, currentClip, frame);
	}

	void Update()
	{
		if (!Playing) return;
		int n = currentClip.frames.Length;
		clipTime += Time.deltaTime * currentClip.fps;
		if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) { SetFrame((int)clipTime % n, true); return; }
		if (clipTime < n) { SetFrame((int)clipTime, true); return; }
		SetFrame(n - 1, true);
		Playing = false;
		AnimationCompleted?.Invoke(this, currentClip);
	}
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips;

	public int GetClipIdByName(string name) => clips == null ? -1 : Array.FindIndex(clips, c => c != null && c.name == name);

	public tk2dSpriteAnimationClip GetClipById(int id) => clips != null && id >= 0 && id < clips.Length ? clips[id] : null;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	/// <summary>
	/// Only Loop and Once exist here; tk2d's clips also have LoopSection, PingPong, RandomFrame,
	/// RandomLoop and Single.
	/// </summary>
	public enum WrapMode { Loop, Once }
	public string name;
	public tk2dSpriteAnimationFrame[] frames;
	public float fps = 30;
	public WrapMode wrapMode = WrapMode.Loop;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public bool triggerEvent;
	public string eventInfo = "";
}
