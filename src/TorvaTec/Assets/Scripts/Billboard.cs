/*
 * Turns the object every frame to face the main camera, which is cached at start.
 */
using UnityEngine;

public class Billboard : MonoBehaviour 
{
    private Transform m_CamTransform; 

    private void Start()
    {
        m_CamTransform = Camera.main.transform;
    }

    private void Update()
    {
        transform.LookAt(m_CamTransform);
    }
}
