// Stand-in for Amplify Color's AmplifyColorEffect: the camera's colour grading component, holding its lookup texture.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public Texture LutTexture;
}
