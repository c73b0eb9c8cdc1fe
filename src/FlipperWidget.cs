/*
 * Plays spark particles when a fast-spinning body hits the flipper, and keeps the last object that
 * entered its trigger in prize.
 */
using TaldaRio;
using TaldaRio.Profiling;
using TaldaRio.Extensions;
using TaldaRio.Model;

using UnityEngine;
using UnityEngine.UI;

public class FlipperWidget : Node 
{
	public ParticleSystem sparks;

	[HideInInspector]
	public GameObject prize;

	protected override void OnAwake()
	{
		base.OnAwake();
        // Places the sparks on the popup sorting layer so they draw there.
        sparks.GetComponent<Renderer>().sortingLayerName = "Game popups";
    }

    void OnCollisionEnter2D(Collision2D other)
	{
		// Rigidbody2D.angularVelocity is in degrees per second, so sparks need a spin faster than
		// 140.
		if(other.gameObject.GetComponent<Rigidbody2D>().angularVelocity > 140)
		{
			sparks.Play();
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		prize = other.gameObject;
	}
}
