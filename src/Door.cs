/*
 * Pairs a door with its opposite, where Player teleports on stairs input.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	public Transform opposite;
}
