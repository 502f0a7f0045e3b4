/*
 * Publishes the Camera on this object through a static field once Start runs.
 */
using UnityEngine;

public class CameraUI : MonoBehaviour
{
	public static Camera Instance;

	void Start()
	{
		Instance = GetComponent<Camera>();
	}
}
