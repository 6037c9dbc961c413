/*
 * Runs a boss that, while on the ground and free, alternates timed jumps toward the player with a
 * shaking pause that summons a toilet paper enemy, reusing an inactive one from the enemy list
 * when it can. Thrown items reach it through Hit. While it is awake they cost health equal to
 * their weight, and at zero health it becomes dazed for dazeTime. While it is dazed, items are
 * absorbed into load instead, and reaching capacity kills it and sends every active paper away.
 * The timer field drives both the jump wait and the daze, with 0 meaning not yet started, and it
 * is cleared whenever the boss is held or thrown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Boss : Item
{
	[SerializeField]
	private float dazeTime = 3.5f;
	[SerializeField]
	private int jumpsToSpawn = 10;
	[SerializeField]
	private int totalHealth = 8;
	public float capacity;
	
	public bool dazed, dead, reDaze;

	[SerializeField]
	private Transform toiletpaper;
	[SerializeField]
	private Vector2 jump;
	[SerializeField]
	private float thinkTime;
	[SerializeField]
	private float spawnTime;

	[SerializeField]
	private int health;

	/// <summary>
	/// Always +1 or -1. Flip negates it together with the x scale, so the sign keeps matching the
	/// sprite's direction.
	/// </summary>
	private int facingRight = 1;

	private Animator animator;
	private Transform lastHit;
	private Vector3 ogPos;
	private int jumpCount;
	/// <summary>
	/// Total weight of items absorbed while dazed, compared against capacity in Hit.
	/// </summary>
	private float load;
	/// <summary>
	/// Start time of the current wait. A value of 0 makes the next free frame stamp Time.time, so
	/// zeroing it restarts whichever wait is active.
	/// </summary>
	private float timer;
	/// <summary>
	/// Grounded wait before the next action: thinkTime normally, and spawnTime once the jump count
	/// has reached jumpsToSpawn.
	/// </summary>
	private float setTime;
	
	private bool thinking = true;
	private bool skipFrame;
	private bool groundCheck;

	public override void Start()
	{
		base.Start();

		ignoreFriction = false;
		setTime = thinkTime;
		health = totalHealth;
		animator = GetComponent<Animator>();
	}

	public override void Update()
	{
		base.Update();
		
		// A hit lasts for the rest of that throw, so the same object can hit again when thrown again.
		if (lastHit != null && !lastHit.GetComponent<Item>().beingThrown)
		{
			lastHit = null;
		}

		if (!dead)
		{
			if (!beingHeld && !beingThrown)
			{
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

					// ogPos is taken on the first grounded frame after dazing, so the shake and
					// the final reset centre on the landing spot rather than the spot where the
					// hit happened.
					if (grounded && !groundCheck)
					{
						groundCheck = true;
						ogPos = transform.position;
					}
					
					float t = Time.time - timer;
					// Shaking covers the last second of the daze. With dazeTime 3.5 it runs from
					// 2.5 s to 3.5 s, moving the boss every other frame to 0.05 either side of
					// ogPos.
					if (t + 1f >= dazeTime)
					{
						if (!skipFrame)
						{
							if (transform.position.x >= ogPos.x)
							{
								transform.position = new Vector2(ogPos.x - 0.05f, transform.position.y);
							}
							else
							{
								transform.position = new Vector2(ogPos.x + 0.05f, transform.position.y);
							}
						}
						
						skipFrame = !skipFrame;
					}
				
					if (t >= dazeTime)
					{
						// Snapping back to ogPos undoes any offset left by the shake.
						transform.position = ogPos;
						thinking = true;
						animator.SetBool("Dazed", false);
						
						dazed = false;
						timer = 0f;
					}
				}
				else
				{
					if (grounded)
					{
						if (timer == 0f)
						{
							timer = Time.time;
							ogPos = transform.position;
						}

						float t = Time.time - timer;

						// With jumpsToSpawn 10, the tenth jump sets setTime to spawnTime, so after
						// that landing the boss shakes for spawnTime and then spawns. setTime is
						// still spawnTime for the wait after the spawn, and it only returns to
						// thinkTime when the next jump makes the count 1.
						if (jumpCount >= jumpsToSpawn)
						{
							if (!skipFrame)
							{
								if (transform.position.x >= ogPos.x)
								{
									transform.position = new Vector2(ogPos.x - 0.05f, transform.position.y);
								}
								else
								{
									transform.position = new Vector2(ogPos.x + 0.05f, transform.position.y);
								}
							}
						
							skipFrame = !skipFrame;
						}
						
						if (t >= setTime)
						{
							if (jumpCount >= jumpsToSpawn)
							{
								SpawnToiletPaper();
								jumpCount = 0;
							}
							else
							{
								int mult = 1;
								// mult is -1 when the boss is right of the player, so every jump
								// heads toward the player.
								if (transform.position.x > GameManager.instance.GetPlayer().transform.position.x)
								{
									mult = -1;
								}
								
								jumpCount += 1;
								if (jumpCount >= jumpsToSpawn)
								{
									setTime = spawnTime;
								}
								else if (jumpCount == 1)
								{
									setTime = thinkTime;
								}
								
								animator.SetTrigger("Jump");
								
								GameManager.instance.PlayJump();
								velocity = new Vector2(jump.x * mult, jump.y);
							}

							timer = 0f;
						}
					}
				}

				// Facing follows the sign of velocity, so the boss turns as soon as a jump or a
				// push changes its direction.
				if ((velocity.x > 0 && facingRight == -1) || (velocity.x < 0 && facingRight == 1))
				{
					Flip();
				}
			}
			else
			{
				// Clearing the timer while held or thrown makes the wait start over after landing.
				timer = 0f;
			}
		}
	}

	private void SpawnToiletPaper()
	{
		animator.SetTrigger("Summon");
		
		GameObject newTP = null;
		ToiletPaper tp = null;
		
		// The first inactive paper is reused, and its daze and throw flags are cleared before it
		// is enabled. A new one is instantiated under enemyContainer only when none is free.
		foreach (GameObject paper in GameManager.instance.GetEnemies())
		{
			if (!paper.activeSelf)
			{
				newTP = paper;
				newTP.transform.position = transform.position;
				tp = newTP.GetComponent<ToiletPaper>();
				tp.dazed = false;
				tp.beingThrown = false;
				newTP.SetActive(true);
				break;
			}
		}
		
		if (newTP == null)
		{
			newTP = Instantiate(toiletpaper.gameObject, transform.position, Quaternion.identity, GameManager.instance.enemyContainer);
			GameManager.instance.SetEnemies();
			tp = newTP.GetComponent<ToiletPaper>();
		}
		
		// Reused or new, the paper pops upward at 16 to 17 units.
		tp.velocity = new Vector2(0f, Random.Range(16f, 17f));

		GameManager.instance.PlayEmerge();
		StartCoroutine(Camera.main.GetComponent<CameraSystem>().ShakeCamera());
	}

	private void Flip()
	{
		facingRight = -facingRight;
		
		Vector2 theScale = transform.localScale;
		theScale.x *= -1f;
		transform.localScale = theScale;
	}

	public void Daze()
	{
		animator.SetBool("Dazed", true);
		dazed = true;
		
		timer = 0f;
		groundCheck = false;
	}

	private void WakeUp()
	{
		
	}

	public void Hit(Transform item)
	{
		// The same object is counted once a throw, because it stays overlapping for several
		// frames.
		if (lastHit != item)
		{
			Item newItem = item.GetComponent<Item>();
			
			if (!dazed)
			{
				GameManager.instance.PlayBoss();
				
				animator.SetTrigger("Hit");
				
				health -= newItem.weight;
				if (health <= 0)
				{
					animator.SetBool("Dazed", true);
					dazed = true;
				
					health = totalHealth;
					timer = 0f;
					groundCheck = false;
				}
				
				// The item bounces off with the opposite of the boss's own horizontal velocity and
				// a small upward kick.
				newItem.velocity = new Vector2(-velocity.x, 4f);
				lastHit = item;
			}
			else
			{
				GameManager.instance.PlaySplash();
				
				// While dazed, items are absorbed rather than bounced, and each one adds its
				// weight toward capacity.
				load += newItem.weight;
				
				if (load >= capacity && !dead)
				{
					GameManager.instance.PlayKill();
					Kill();
				}

				StartCoroutine(Camera.main.GetComponent<CameraSystem>().ShakeCamera());
			
				item.gameObject.SetActive(false);
			}
		}
	}

	private void Kill()
	{
		dead = true;
		animator.SetBool("Dead", true);
		
		// Every paper still active is sent away through ByeBye when the boss dies.
		foreach (GameObject paper in GameManager.instance.GetEnemies())
		{
			if (paper.activeSelf) {
				paper.GetComponent<ToiletPaper>().ByeBye();
			}
		}
	}
}
