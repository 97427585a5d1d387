/*
 * Loops an X-scale tween forever, picking a new random target and duration each time one finishes.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(RectTransform))]
public class AnimateBar : MonoBehaviour {

	private float m_initialSize;

	public void ScaleBars()
	{
		transform.DOScaleX(RandomNumber(), RandomNumber()).OnComplete(ScaleBars);
	}

	// Use this for initialization
	void Start ()
	{
		m_initialSize = GetComponent<RectTransform>().localScale.x;
		ScaleBars();
	}

	float RandomNumber()
	{
		// Supplies both the target scale and the duration in seconds.
		return Random.Range(0.1f, m_initialSize + 0.1f);
	}
}
