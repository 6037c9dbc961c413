/*
 * Drives the player from input: horizontal movement, jumping, facing, and a blinking invulnerable
 * period after damage. Each frame it looks in order at a dead boss, the papers, the items and then
 * the doors, and the first one it overlaps becomes the pick-up or door target and gets an outline.
 * Touching an undazed paper costs health and scatters everything held. Held objects are children
 * of possessions with a total weight capped at limit. Pickup adds to the stack and drops the
 * oldest ones to fit, Throw releases child 0, and stairs input teleports to the opposite door.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using cakeslice;
using UnityEngine.SceneManagement;

public class Player : WeightedObject
{
	[SerializeField]
	private GameObject possessions;
	[SerializeField]
	private AnimationCurve animationCurve;
	[SerializeField]
	private int health = 10;
	[SerializeField]
	private float moveSpeed = 5f;
	[SerializeField]
	private float throwPower = 15f;
	[SerializeField]
	private float invulnerableTime = 3f;
	
	private int facingRight = 1;
	/// <summary>
	/// Maximum total weight carried. load is kept in step with it by adding on pickup and
	/// subtracting on every drop or throw.
	/// </summary>
	private int limit = 3;
	
	private Animator animator;
	private SpriteRenderer sr;

	private GameObject touchedDoor;
	private GameObject touchedItem;
	private int load;
	private float timer;

	private bool hurt;
	private bool invulnerable;
	private bool skipFrame;

	public override void Start()
	{
		base.Start();

		ignoreFriction = true;

		animator = GetComponent<Animator>();
		sr = GetComponent<SpriteRenderer>();
	}

	public override void Update()
	{
		float h = Input.GetAxis("Horizontal");
		bool pickup = Input.GetButtonDown("Pickup");
		bool throwSomething = Input.GetButtonDown("Throw");
		bool jump = Input.GetButtonDown("Jump");
		bool stairs = (Input.GetButtonDown("Vertical") && Input.GetAxisRaw("Vertical") > 0) || Input.GetButtonDown("Stairs");

		// Cleared every frame, so only overlaps found in this frame's scans below can be picked up
		// or used.
		touchedItem = null;
		touchedDoor = null;

		base.Update();

		if (jump)
		{
			animator.SetBool("Jumping", true);
			Jump();
		}
		else if (grounded)
		{
			animator.SetBool("Jumping", false);
		}
		
		if (!hurt)
		{
			// While not hurt, the horizontal velocity is overwritten from input each frame.
			// Knockback sets hurt, so its push survives until the player lands.
			velocity = new Vector2(h * moveSpeed * Time.deltaTime, velocity.y);

			animator.SetFloat("Speed", Mathf.Abs(velocity.x));
		}
		else if (hurt && grounded)
		{
			hurt = false;
		}

		// Facing follows input rather than velocity, so the player still turns while hurt.
		if ((h > 0 && facingRight == -1) || (h < 0 && facingRight == 1))
		{
			FlipPlayer();
		}
			
		if (invulnerable)
		{
			if (timer == 0f)
			{
				timer = Time.time;
			}

			float t = Time.time - timer;

			Color c = sr.color;
			// The alpha toggles between 1 and 0.4 every other frame, and it is reset to 1 when
			// invulnerableTime runs out.
			if (!skipFrame)
			{
				if (c.a == 1f)
				{
					c.a = 0.4f;
				}
				else
				{
					c.a = 1f;
				}
				
				sr.color = c;
			}
			
			skipFrame = !skipFrame;
			
			if (t >= invulnerableTime)
			{
				invulnerable = false;
				timer = 0f;
				
				c.a = 1f;
				sr.color = c;
			}
		}
			
		if (GameManager.instance.bossMode)
		{
			GameObject boss = GameManager.instance.GetBoss();
			Boss bossClass = boss.GetComponent<Boss>();
			BoxCollider2D bossCollider = boss.GetComponent<BoxCollider2D>();
			
			// Only a dead boss can be picked up, and the !touchedItem test makes it take priority
			// because it is checked first.
			if (!touchedItem && !boss.transform.IsChildOf(possessions.transform) && bossClass.dead && CheckCollision(bossCollider))
			{
				touchedItem = boss;
				boss.GetComponent<Outline>().enabled = true;
			}
			else
			{
				boss.GetComponent<Outline>().enabled = false;
			}
		}

		foreach (GameObject paper in GameManager.instance.GetEnemies())
		{
			BoxCollider2D enemyCollider = paper.GetComponent<BoxCollider2D>();
			ToiletPaper tp = paper.GetComponent<ToiletPaper>();

			// A dazed paper can be picked up. Touching an awake one hurts the player unless they
			// are invulnerable, and starting at 10, the tenth such hit ends the game and skips the
			// rest of the frame.
			if (paper.activeSelf && !touchedItem && !paper.transform.IsChildOf(possessions.transform) && tp.dazed && CheckCollision(enemyCollider))
			{
				touchedItem = paper;
				paper.GetComponent<Outline>().enabled = true;
			}
			else if (paper.activeSelf && CheckCollision(enemyCollider) && !tp.dazed && !invulnerable)
			{
				health -= 1;
				
				GameManager.instance.PlayHurt();
				
				if (health <= 0)
				{
					GameManager.instance.GameOver();
					return;
				}
				
				invulnerable = true;
				int direction = 1;
				
				// Knockback points away from the paper: if the paper is to the right, the player
				// is pushed left at 0.2 and up at 15.
				if (paper.transform.position.x > transform.position.x)
				{
					direction = -1;
				}
				
				velocity = new Vector2((0.2f * direction), 15f);
				
				hurt = true;

				// Everything held is returned to its container. Enemies go back to sorting order 5
				// and items to 0, and each one is flung up 9 to 10 in a random direction, since
				// Random.Range(0, 2) yields 0 or 1 and maps to -1 or +1.
				while (possessions.transform.childCount > 0)
				{
					Transform child = possessions.transform.GetChild(0);
					Item item = child.GetComponent<Item>();

					Transform parent;

					if (child.CompareTag("Enemy"))
					{
						child.GetComponent<SpriteRenderer>().sortingOrder = 5;
						parent = GameManager.instance.enemyContainer;
					}
					else
					{
						child.GetComponent<SpriteRenderer>().sortingOrder = 0;
						parent = GameManager.instance.itemContainer;
					}

					child.parent = parent;

					item.Drop();
					load -= item.weight;
					item.velocity = new Vector2(Random.Range(0.1f, 0.2f) * (Random.Range(0, 2) * 2 - 1), Random.Range(9f, 10f));
				}
				
				animator.SetBool("Holding", false);
				animator.SetBool("Jumping", true);
			}
			else
			{
				paper.GetComponent<Outline>().enabled = false;
			}
		}

		foreach (GameObject t in GameManager.instance.GetItems())
		{
			BoxCollider2D itemCollider = t.GetComponent<BoxCollider2D>();

			if (t.activeSelf && !touchedItem && !t.transform.IsChildOf(possessions.transform) && CheckCollision(itemCollider))
			{
				touchedItem = t;
				t.GetComponent<Outline>().enabled = true;
			}
			else
			{
				t.GetComponent<Outline>().enabled = false;
			}
		}

		foreach (GameObject t in GameManager.instance.GetDoors())
		{
			TilemapCollider2D doorCollider = t.GetComponent<TilemapCollider2D>();
			
			if (!touchedDoor && CheckCollision(doorCollider))
			{
				touchedDoor = t;
				t.GetComponent<Outline>().enabled = true;
			}
			else
			{
				t.GetComponent<Outline>().enabled = false;
			}
		}

		if (pickup && touchedItem)
		{
			Item newItem = touchedItem.GetComponent<Item>();
			// The new weight is counted first, then the oldest held objects at child 0 are dropped
			// until the total fits. For example, holding weights 1 and 2 and picking up a 2 gives
			// load 5, so the 1 is dropped (4) and then the 2 is dropped (2).
			load += newItem.weight;

			if (load > limit)
			{
				while(load > limit)
				{
					Transform child = possessions.transform.GetChild(0);
					Item item = child.GetComponent<Item>();
					Transform parent;

					if (child.CompareTag("Enemy"))
					{
						child.GetComponent<SpriteRenderer>().sortingOrder = 5;
						parent = GameManager.instance.enemyContainer;
					}
					else
					{
						child.GetComponent<SpriteRenderer>().sortingOrder = 0;
						parent = GameManager.instance.itemContainer;
					}

					child.parent = parent;

					item.Drop();
					load -= item.weight;
				}
			}
			
			touchedItem.GetComponent<Outline>().enabled = false;
			touchedItem.transform.parent = possessions.transform;
			
			newItem.PickUp();
			// Sorting order 6 draws held objects above dropped enemies (5) and items (0).
			touchedItem.GetComponent<SpriteRenderer>().sortingOrder = 6;
			
			ArrangePossessions();

			GameManager.instance.PlayJump();
			
			animator.SetBool("Holding", true);
		}
		else if (throwSomething && possessions.transform.childCount > 0)
		{
			animator.SetTrigger("Throw");
			
			Transform child = possessions.transform.GetChild(0);
			Item item = child.GetComponent<Item>();
			
			load -= item.weight;

			Transform parent;
			if (child.CompareTag("Enemy"))
			{
				child.GetComponent<SpriteRenderer>().sortingOrder = 5;
				// A thrown paper gets reDaze set, which ToiletPaper reads after the throw.
				child.GetComponent<ToiletPaper>().reDaze = true;
				parent = GameManager.instance.enemyContainer;
			}
			else
			{
				child.GetComponent<SpriteRenderer>().sortingOrder = 0;
				parent = GameManager.instance.itemContainer;
			}

			child.parent = parent;

			// Running adds a little power: with throwPower 15, facing right, h 1 and moveSpeed 5,
			// the power is 15 + 0.05 = 15.05.
			item.Throw(throwPower * facingRight + h * moveSpeed / 100f);
			ArrangePossessions();

			GameManager.instance.PlayThrow();

			if (possessions.transform.childCount == 0)
			{
				animator.SetBool("Holding", false);
			}
		}
		else if (stairs && touchedDoor)
		{
			Bounds bound = touchedDoor.GetComponent<Door>().opposite.GetComponent<TilemapCollider2D>().bounds;
			// The player lands at the centre of the opposite door's bounds, lifted by half its own
			// height so its feet rest on that door's bottom edge.
			Teleport(new Vector2(bound.center.x, bound.min.y + GetComponent<BoxCollider2D>().bounds.size.y / 2));
		}
	}

	/// <summary>
	/// Stacks the held objects above the player. Each centre sits at the running height plus half
	/// its own height, so stacked objects 1 and 2 units tall centre at 0.5 and 2.
	/// </summary>
	private void ArrangePossessions()
	{
		float height = 0f;
		foreach (Transform child in possessions.transform)
		{
			height += child.GetComponent<BoxCollider2D>().bounds.size.y / 2; 
			StartCoroutine(Tween(child.gameObject, height, animationCurve, 0.35f));
			height += child.GetComponent<BoxCollider2D>().bounds.size.y / 2; 
		}
	}

	private void FlipPlayer()
	{
		facingRight = -facingRight;
		
		Vector2 theScale = transform.localScale;
		theScale.x *= -1f;
		transform.localScale = theScale;
	}
	
	private void Teleport(Vector2 pos)
	{
		transform.position = pos;
	}

	/// <summary>
	/// Each frame the destination is recomputed from the player's current x and the top of bc's
	/// bounds, so the object follows the player as it moves. The object moves from its current
	/// position toward that destination by the curve's value at the normalised time. Once time has
	/// elapsed or the object is no longer held, the time is forced to 1, which makes that frame the
	/// last.
	/// </summary>
	private IEnumerator Tween(GameObject obj, float yCoord, AnimationCurve curve, float time)
	{
		Item item = obj.GetComponent<Item>();

		float startTime = Time.time;
        float timeDelta = 0;

        while (timeDelta < 1)
        {
	        float top = bc.bounds.max.y;
	        Vector3 destination = new Vector3(transform.position.x, top + yCoord, obj.transform.position.z);
	        
	        timeDelta = Time.time - startTime;
	        
            if (item.beingHeld && timeDelta < time)
            {
	            timeDelta /= time;
            }
            else
            {
            	timeDelta = 1;
            }
            
            float evaluate = curve.Evaluate(timeDelta);
            
            float moveX = (destination.x - obj.transform.position.x) * evaluate + obj.transform.position.x;
            float moveY = (destination.y - obj.transform.position.y) * evaluate + obj.transform.position.y;

            Vector3 move = new Vector3(moveX, moveY, destination.z);

            obj.transform.position = move;

            yield return new WaitForEndOfFrame();
        }
	}
}
