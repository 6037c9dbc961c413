using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The level's hub: knows the player, the boss, the enemies, items, toilets and doors, plays the
/// sounds and ends the run.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager instance;

	public bool bossMode;
	public Transform enemyContainer;
	public Transform itemContainer;

	[SerializeField]
	private AudioClip jumpClip, throwClip, hurtClip, splashClip, bossClip, killClip, emergeClip;

	private AudioSource audioSource;
	private GameObject player;
	private GameObject boss;
	private List<GameObject> enemies = new List<GameObject>();
	private List<GameObject> items = new List<GameObject>();
	private List<GameObject> toilets = new List<GameObject>();
	private List<GameObject> doors = new List<GameObject>();

	private void Awake()
	{
		instance = this;
		audioSource = GetComponent<AudioSource>();
		player = GameObject.FindWithTag("Player");
		boss = GameObject.FindWithTag("Boss");

		// Held objects leave their container, so the lists are taken before anything is picked up.
		SetEnemies();
		foreach (Transform item in itemContainer)
		{
			items.Add(item.gameObject);
		}

		foreach (Toilet toilet in FindObjectsOfType<Toilet>())
		{
			toilets.Add(toilet.gameObject);
		}

		foreach (Door door in FindObjectsOfType<Door>())
		{
			doors.Add(door.gameObject);
		}
	}

	public GameObject GetPlayer()
	{
		return player;
	}

	public GameObject GetBoss()
	{
		return boss;
	}

	public List<GameObject> GetEnemies()
	{
		return enemies;
	}

	// Adds the enemies that have joined enemyContainer since the list was taken.
	public void SetEnemies()
	{
		foreach (Transform enemy in enemyContainer)
		{
			if (!enemies.Contains(enemy.gameObject))
			{
				enemies.Add(enemy.gameObject);
			}
		}
	}

	public List<GameObject> GetItems()
	{
		return items;
	}

	public List<GameObject> GetToilets()
	{
		return toilets;
	}

	public List<GameObject> GetDoors()
	{
		return doors;
	}

	public void GameOver()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	public void PlayJump()
	{
		audioSource.PlayOneShot(jumpClip);
	}

	public void PlayThrow()
	{
		audioSource.PlayOneShot(throwClip);
	}

	public void PlayHurt()
	{
		audioSource.PlayOneShot(hurtClip);
	}

	public void PlaySplash()
	{
		audioSource.PlayOneShot(splashClip);
	}

	public void PlayBoss()
	{
		audioSource.PlayOneShot(bossClip);
	}

	public void PlayKill()
	{
		audioSource.PlayOneShot(killClip);
	}

	public void PlayEmerge()
	{
		audioSource.PlayOneShot(emergeClip);
	}
}
