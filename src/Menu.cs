/*
 * Shows only the selected option among a list of objects and moves the selection with vertical
 * input, wrapping at both ends. Confirm loads the scene named by the option's MenuOption. Cancel
 * quits on the Title scene and returns to Title anywhere else.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu : MonoBehaviour
{
	[SerializeField]
	private List<Transform> options = new List<Transform>();
	private int active;
	
	private void Start()
	{
		active = 0;
		
		SetActiveOption(active);
	}

	private void Update()
	{
        bool cancel = Input.GetButtonDown("Cancel");
		bool pickup = Input.GetButtonDown("Pickup");
		bool jump = Input.GetButtonDown("Jump");
		bool submit = Input.GetButtonDown("Submit");
		bool up = Input.GetButtonDown("Vertical") && Input.GetAxisRaw("Vertical") > 0;
        bool down = Input.GetButtonDown("Vertical") && Input.GetAxisRaw("Vertical") < 0;
        
        // Only one action is taken per frame, in the order cancel, up, down, confirm.
        if (cancel)
        {
	        if (SceneManager.GetActiveScene().name == "Title")
	        {
		        Application.Quit();
	        }
	        else
	        {
		        SceneManager.LoadScene("Title");
	        }
        }
        else if (up)
        {
	        // Up from 0 wraps to the last option: with 3 options the selection goes 0 → 2.
	        active -= 1;
	        if (active < 0)
	        {
		        active = options.Count - 1;
	        }
	        
	        SetActiveOption(active);
        }
        else if (down)
        {
	        active += 1;
	        if (active >= options.Count)
	        {
		        active = 0;
	        }
	        
	        SetActiveOption(active);
        }
        else if (pickup || jump || submit)
        {
	        SceneManager.LoadScene(options[active].GetComponent<MenuOption>().scene);
        }
	}

	/// <summary>
	/// Each option is active only when it is the selected one, so the visible object itself marks
	/// the selection.
	/// </summary>
	private void SetActiveOption(int num)
	{
		for (int i = 0; i < options.Count; i++)
		{
			if (num == i)
			{
				options[i].gameObject.SetActive(true);
			}
			else
			{
				options[i].gameObject.SetActive(false);
			}
		}
	}
}
