/*
 * Empty MonoBehaviour marked to run in edit mode, with no behavior of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class xARMProxy : MonoBehaviour
{
	public xARMProxy()
	{
	}
}
