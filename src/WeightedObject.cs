using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's own physics: gravity, landing on the ground or on an item, friction, jumping and
/// launching, and box overlap tests.
/// </summary>
public class WeightedObject : MonoBehaviour
{
	// velocity.x is a step per frame; velocity.y is a speed per second under gravity.
	public Vector2 velocity;
	public int weight = 1;
	public bool grounded;
	public bool ignoreFriction;
	public Transform stuckTo;

	[SerializeField]
	private float gravity = 50f;
	[SerializeField]
	private float jumpSpeed = 15f;
	[SerializeField]
	private float friction = 0.8f;

	protected BoxCollider2D bc;
	private Vector3 stuckOffset;

	public virtual void Start()
	{
		bc = GetComponent<BoxCollider2D>();
	}

	public virtual void Update()
	{
		if (stuckTo)
		{
			// An object resting on another rides along with it.
			transform.position = stuckTo.position + stuckOffset;
			velocity = new Vector2(0f, 0f);
			grounded = true;
			return;
		}

		if (grounded && !ignoreFriction)
		{
			velocity.x *= friction;
		}

		float bottom = bc.bounds.min.y;
		velocity.y -= gravity * Time.deltaTime;
		transform.position = transform.position + new Vector3(velocity.x, velocity.y * Time.deltaTime, 0f);
		grounded = false;

		if (velocity.y > 0f)
		{
			return;
		}

		// Only items rest on other items; everything rests on the ground.
		List<GameObject> surfaces = new List<GameObject>(GameObject.FindGameObjectsWithTag("Ground"));
		if (CompareTag("Item"))
		{
			surfaces.AddRange(GameManager.instance.GetItems());
		}

		foreach (GameObject surface in surfaces)
		{
			Item item = surface.GetComponent<Item>();
			BoxCollider2D surfaceCollider = surface.GetComponent<BoxCollider2D>();
			Bounds top = surfaceCollider.bounds;

			if (surface != gameObject && surface.activeInHierarchy && !(item && item.beingHeld) && CheckCollision(surfaceCollider) && bottom >= top.max.y - 0.01f)
			{
				transform.position = new Vector3(transform.position.x, top.max.y + bc.bounds.size.y / 2, transform.position.z);
				velocity.y = 0f;
				grounded = true;

				if (item)
				{
					stuckTo = surface.transform;
					stuckOffset = transform.position - stuckTo.position;
				}
				return;
			}
		}
	}

	public void Unstuck()
	{
		stuckTo = null;
	}

	public void Jump()
	{
		if (grounded)
		{
			velocity.y = jumpSpeed;
			grounded = false;
		}
	}

	// Launch pushes as a force would over one frame: heavier objects fly shorter.
	public void Launch(Vector2 force)
	{
		velocity = force * (Time.deltaTime / weight);
	}

	public bool CheckCollision(Collider2D other)
	{
		return bc.bounds.Intersects(other.bounds);
	}
}
