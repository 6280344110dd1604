using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// Holds a scene reference to a ScpRoom set from the Inspector.
/// </summary>
public class ScpTempRoomVisual : MonoBehaviour
{
	public ScpRoom room;
	
	private void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
	}
}
