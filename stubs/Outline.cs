// Stand-in for the cakeslice Outline effect: a highlight that shows while the component is enabled.
// It draws nothing here; the start prints which objects have it on.
using UnityEngine;

namespace cakeslice
{
	public class Outline : MonoBehaviour { }
}
