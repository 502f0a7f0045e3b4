/*
 * Each time it is enabled, gives the Canvas on this object Camera.main as its world camera, unless
 * the canvas already has one.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttachCamera : MonoBehaviour
{
	private Canvas canvas;

	protected void OnEnable()
	{
		CheckAttachedCamera();
	}

	public void CheckAttachedCamera()
	{
		LoadCanvas();
		if (canvas.worldCamera == null)
			canvas.worldCamera = Camera.main;
	}

	private void LoadCanvas()
	{
		if (canvas == null)
			canvas = GetComponent<Canvas>();
	}
}
