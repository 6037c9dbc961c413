using UnityEngine;

/// <summary>
/// A toilet that flushes away what is thrown into it; Item decides what a working or a broken one
/// takes.
/// </summary>
public class Toilet : MonoBehaviour
{
	public bool broken;

	private Animator animator;

	private void Start()
	{
		animator = GetComponent<Animator>();
	}

	public void Swallow(Transform thing)
	{
		// What is swallowed is pulled into the bowl as the flush plays.
		thing.position = transform.position;
		animator.SetTrigger("Flush");
	}
}
