using UnityEngine;

public class DisableAfterRender : MonoBehaviour
{
	private bool m_state = true;
	
	// Update is called once per frame
	void Update ()
	{
		// The first Update keeps the object active; the second deactivates it.
		gameObject.SetActive(m_state);
		m_state = false;
	}
}
