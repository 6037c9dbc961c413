/*
 * Adds held and thrown states on top of WeightedObject. Physics runs only while the item isn't
 * held, and landing ends a throw. Each thrown frame it tests toilets first, then enemies, then the
 * boss. An intact toilet swallows Item- or Enemy-tagged objects, and a broken one swallows only
 * the Boss. PickUp zeroes motion and also unsticks any item stuck to this one, and Throw launches
 * it.
 */
using UnityEngine;

public class Item : WeightedObject
{
	public bool beingHeld;
	public bool beingThrown;

	public override void Update()
	{
		if (!beingHeld)
		{
			base.Update();

			if (grounded)
			{
				beingThrown = false;
			}
		}

		if (beingThrown)
		{
			foreach (GameObject t in GameManager.instance.GetToilets())
			{
				BoxCollider2D toiletCollider = t.GetComponent<BoxCollider2D>();
				Toilet toilet = t.GetComponent<Toilet>();
				
				if ((toilet.broken == false && (CompareTag("Item") || CompareTag("Enemy"))) || (toilet.broken == true && CompareTag("Boss")))
				{
					if (CheckCollision(toiletCollider))
					{
						toilet.Swallow(transform);
						if (weight >= 3) {
							StartCoroutine(Camera.main.GetComponent<CameraSystem>().ShakeCamera());
						}
						
						GameManager.instance.PlaySplash();
						
						gameObject.SetActive(false);
						break;
					}
				}
			}

			// A toilet swallow has just deactivated the object, and this check stops it from also
			// dazing an enemy or hitting the boss that frame.
			if (gameObject.activeSelf)
			{
				foreach (GameObject paper in GameManager.instance.GetEnemies())
				{
					BoxCollider2D enemyCollider = paper.GetComponent<BoxCollider2D>();
			
					// Held papers and the thrower itself are skipped. Only the first overlapping
					// paper is dazed, and the item bounces up at 4.
					if (paper.activeSelf && !paper.GetComponent<Item>().beingHeld && paper != gameObject && CheckCollision(enemyCollider))
					{
						ToiletPaper tp = paper.GetComponent<ToiletPaper>();
						tp.Daze();
						StartCoroutine(Camera.main.GetComponent<CameraSystem>().ShakeCamera());
				
						velocity = new Vector2(velocity.x, 4f);
						break;
					}
				}

				if (GameManager.instance.bossMode)
				{
					GameObject boss = GameManager.instance.GetBoss();
					BoxCollider2D bossCollider = boss.GetComponent<BoxCollider2D>();
					
					// The boss != gameObject test keeps the boss from hitting itself when it is
					// the thing being thrown.
					if (boss.activeSelf && !boss.GetComponent<Item>().beingHeld && boss != gameObject && CheckCollision(bossCollider))
					{
						boss.GetComponent<Boss>().Hit(transform);
					}
				}
			}
		}
	}

	public void PickUp()
	{
		velocity = new Vector2(0f, 0f);
		beingHeld = true;
		Unstuck();
		
		foreach (GameObject t in GameManager.instance.GetItems())
		{
			Item newItem = t.GetComponent<Item>();
			if (newItem.stuckTo == transform)
			{
				newItem.Unstuck();
			}
		}
	}

	public void Drop()
	{
		beingHeld = false;
	}

	public void Throw(float power)
	{
		beingHeld = false;
		beingThrown = true;
		
		// The vertical speed is always positive and 35 times the power, so throwing left or right
		// gives the same lift: power 15 launches at (15, 525).
		Launch(new Vector2(power, Mathf.Abs(power * 35)));
	}
}
