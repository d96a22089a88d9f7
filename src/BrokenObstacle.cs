/*
 * Scatters a set of piece rigidbodies as soon as the object starts, with a wood-breaking sound.
 * After a random delay it destroys every listed piece and then this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BrokenObstacle : MonoBehaviour
{

	public List<Rigidbody> pieces;
	public float DirectionOffset = 0.25f;
	public float ExplosivePower = 1000;
	public float DecayTimeMax = 3;
	public float DecayTimeMin = 6;
	

    private void Start()
    {
        Explode();
    }

	public void Explode()
	{
		AudioManager.Instance.RandomiseWoodDestroy();
	    Explode(Vector3.up);
	}

	public void Explode(Vector3 _direction)
	{

		foreach(Rigidbody rb in pieces)
		{	 
			float x = Random.Range(- DirectionOffset, DirectionOffset);
			float y = Random.Range(- DirectionOffset, DirectionOffset);
			float z = Random.Range(- DirectionOffset, DirectionOffset);
			Vector3 dir = _direction + new Vector3(x, y, z);
			// Each piece is pushed away from this object's position, with the force fading out
			// over a 10-unit radius.
			rb.AddExplosionForce(ExplosivePower, this.transform.position, 10);			
		}
		StartCoroutine(Decay());
	}

	public IEnumerator Decay()
	{
		float time = Random.Range(DecayTimeMin, DecayTimeMax);
		yield return new WaitForSeconds(time);
		foreach (Rigidbody rb in pieces)
		{
			Destroy(rb.gameObject);
		}
		pieces.Clear();
		Destroy(this.gameObject);
	}
}
