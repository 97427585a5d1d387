// Stand-in for Swift Shadows' LostPolygon.SwiftShadows: the camera component that draws the shadows while enabled.
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
	/// <summary>
	/// This stub has no members and draws nothing, unlike the Swift Shadows component.
	/// </summary>
	public class ShadowsCameraEvents : MonoBehaviour
	{
	}
}
