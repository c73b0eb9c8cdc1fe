/*
 * Configures a ParticleSystem from a ParticlesParams asset and plays it. It can also pull live
 * particles toward a destination object. StartBehavior copies the parameters into the main and
 * emission modules and resolves the destination by name when needed. It then runs
 * MoveParticlesCoroutine when a destination exists and moveDuration is positive. The coroutine
 * steers particles, waits out duration, kills the rest, stops the system and then reports
 * completion. The executing flag stops OnStart from starting the behavior a second time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;

public class ParticlesBehavior : Node, TaldaRio.GameObjectPool.IPooledGameObject
{
	public bool useParamsFromSettings = false;
	public ParticlesParams parameters;
	public System.Action<GameObject> OnBehaviorCompleted;
	private ParticleSystem particles;
	/// <summary>
	/// Set true in StartBehavior and cleared only at the end of the coroutine. It stays true after
	/// a run that had no movement phase.
	/// </summary>
	private bool executing = false;

	protected override void OnStart()
	{
		base.OnStart();

		if (!executing && parameters != null && parameters.executeOnStart)
		    StartBehavior();
	}

	public void StartBehavior()
	{
		DebugUtils.Assert(parameters != null, "ParticlesBehavior cannot start with NULL parameters");

		executing = true;
		particles = this.GetComponent<ParticleSystem>();

		// Unity does not allow main.duration to change while the system plays, so the system is
		// stopped before it is reconfigured.
		if (particles.isPlaying)
		    particles.Stop();

		if (parameters != null)
		{
			var main = particles.main;

			main.duration = parameters.duration;
			main.startLifetime = parameters.lifeTime;
			main.maxParticles = parameters.maxParticles;
			main.loop = parameters.loop;

#pragma warning disable CS0618
			var emission = particles.emission;

			emission.rateOverTime = parameters.rateOverTime;

			// The resolved destination is written back into parameters, so later runs that share
			// the same parameters skip this lookup.
			if (parameters.destinationObject == null && !string.IsNullOrEmpty(parameters.destinationObjectName))
			{
				var destination = this.FindFirstDestinationVisible();
				if (destination != null)
					parameters.destinationObject = destination.gameObject;
			}

			if (parameters.destinationObject != null && parameters.moveDuration > 0f)
			{
				// interpolatorIdx must be a valid index into the list of interpolator type names.
				parameters.interpolator = Interpolator.GetFromTypeName(Interpolator.GetInterpolatorTypeNames()[parameters.interpolatorIdx]);
				StartCoroutine(MoveParticlesCoroutine());
			}
		}

		particles.Play();
	}

	private IEnumerator MoveParticlesCoroutine()
	{
		yield return new WaitForSeconds(parameters.moveDelayTime);

		if (parameters.moveGameObject && parameters.destinationObject != null)
		{
			NodeActionMoveTo actionMove = NodeActionMoveTo.Create(parameters.moveDuration, parameters.destinationObject.transform.position, true, null);
			actionMove.SetInterpolator(parameters.interpolator);
			RunAction(actionMove);
		}

		// The buffer matches main.maxParticles set in StartBehavior, so GetParticles can return
		// every live particle.
		var particleList = new ParticleSystem.Particle[parameters.maxParticles];
		float accTime = 0f;

		while (accTime < parameters.moveDuration)
		{
			var particlesAlive = particles.GetParticles(particleList);

			for (int i = 0; i < particlesAlive; i++)
			{
				// MoveTowards never overshoots the target. For example, moveSpeed 10 with a
				// fixedDeltaTime of 0.02 moves each particle up to 0.2 units per step.
				particleList[i].position = Vector3.MoveTowards(particleList[i].position, parameters.destinationObject.transform.position, parameters.moveSpeed * Time.fixedDeltaTime);
			}

			particles.SetParticles(particleList, particlesAlive);
			// Time counts from after moveDelayTime. With a delay of 1, a moveDuration of 2 and a
			// duration of 5, the run ends after about 6 seconds.
			accTime += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		while (accTime < parameters.duration)
		{
			accTime += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		// Zeroing remainingLifetime makes the system drop these particles on its next update.
		int n = particles.GetParticles(particleList);
		for (int i = 0; i < n; i++)
		particleList[i].remainingLifetime = 0;
		particles.SetParticles(particleList, n);

		particles.Stop();

		// Both flags are read only here, after the yields, so values that callers set after
		// StartBehavior returns still take effect.
		if (OnBehaviorCompleted != null)
		OnBehaviorCompleted(this.gameObject);

		if (parameters.destroyOnFinish)
		GameObject.Destroy(this.gameObject);

		executing = false;
	}

	/// <summary>
	/// With destinationParent set, it searches under it for transforms named destinationObjectName
	/// and returns the first visible one, or null. Otherwise it looks the name up directly.
	/// </summary>
	private Transform FindFirstDestinationVisible()
	{
		if (parameters.destinationParent != null)
		{
			var children = this.GetAllChildrenWidgetRecursive<Transform>(parameters.destinationParent, true, parameters.destinationObjectName);
			return children.Find(TaldaRio.Extensions.ComponentExt.IsVisible);
		}
		else
		{
			return this.GetWidget<Transform>(parameters.destinationObjectName);
		}
	}

	public void OnRequested()
	{
	}

	public void OnReturned()
	{
	}
}
