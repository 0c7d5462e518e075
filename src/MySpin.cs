using UnityEngine;

/// <summary>Spins its object each frame, such as a coin waiting to be picked up.</summary>
public class MySpin : MonoBehaviour
{
	public Vector3 speed = new Vector3(0, 90, 0);//Degrees per second around each axis.

	private void Update()
	{
		transform.Rotate(speed * Time.deltaTime);
	}
}
