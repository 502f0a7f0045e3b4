/*
 * Moves the listed layers sideways by a position that ParallaxMng passes to Refresh, with each
 * later layer moving further, and stays registered with that manager only while enabled.
 */
using UnityEngine;

public class ParallaxObject : MonoBehaviour
{
	public float magnitude = 0.1f;
	public float layerMagnitude = 0.1f;
	public float desktopDamping = 1f;
	public Transform[] layers;

	void OnEnable()
	{
		ParallaxMng.Instance.AddParallaxObject(this);
	}

	void OnDisable()
	{
		ParallaxMng.Instance.RemoveParallaxObject(this);
	}

	public void Refresh(float posX)
	{
		int layerNum = 1;
		posX *= desktopDamping;

		foreach (Transform layer in layers)
		{
			// The offset is negative and grows with the layer index: with posX 2, damping 1,
			// magnitude 0.1 and layerMagnitude 0.1, layer 1 goes to x = -0.02 and layer 2 to
			// -0.04, and y and z keep their values.
			layer.localPosition = new Vector3(posX * ((magnitude * (layerMagnitude * layerNum)) * -1f), layer.transform.localPosition.y, layer.transform.localPosition.z);
			layerNum++;
		}
	}
}
