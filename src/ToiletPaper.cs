using UnityEngine;

/// <summary>
/// Toilet-paper enemy: walks at the player, hurts on touch, and is dazed by thrown objects, so it
/// can be carried and thrown until it wakes.
/// </summary>
public class ToiletPaper : Item
{
	[SerializeField]
	private float dazeTime = 5f;
	[SerializeField]
	private float moveSpeed = 1f;

	public bool dazed, reDaze;

	private int facingRight = 1;

	private Animator animator;
	private Vector3 ogPos;
	private float timer;

	private bool skipFrame;
	private bool groundCheck;

	public override void Start()
	{
		base.Start();

		animator = GetComponent<Animator>();
	}

	public override void Update()
	{
		base.Update();

		if (beingHeld || beingThrown)
		{
			// While held or thrown the daze starts over once it lands.
			timer = 0f;
			return;
		}

		if (reDaze)
		{
			ogPos = transform.position;
			reDaze = false;
		}

		if (dazed)
		{
			if (timer == 0f)
			{
				timer = Time.time;
			}

			if (grounded && !groundCheck)
			{
				groundCheck = true;
				ogPos = transform.position;
			}

			float t = Time.time - timer;
			// The last second of the daze shakes it as a warning before it wakes.
			if (t + 1f >= dazeTime)
			{
				if (!skipFrame)
				{
					float side = transform.position.x >= ogPos.x ? -0.05f : 0.05f;
					transform.position = new Vector2(ogPos.x + side, transform.position.y);
				}

				skipFrame = !skipFrame;
			}

			if (t >= dazeTime)
			{
				transform.position = ogPos;
				animator.SetBool("Dazed", false);

				dazed = false;
				timer = 0f;
			}
		}
		else if (grounded)
		{
			int mult = transform.position.x > GameManager.instance.GetPlayer().transform.position.x ? -1 : 1;
			velocity = new Vector2(mult * moveSpeed * Time.deltaTime, velocity.y);

			if (mult != facingRight)
			{
				facingRight = mult;

				Vector2 theScale = transform.localScale;
				theScale.x *= -1f;
				transform.localScale = theScale;
			}
		}
	}

	public void Daze()
	{
		animator.SetBool("Dazed", true);
		dazed = true;

		timer = 0f;
		groundCheck = false;
	}

	public void ByeBye()
	{
		gameObject.SetActive(false);
	}
}
