/*
 * Shows Unity Ads rewarded videos and reports the outcome. Awake builds a single ShowOptions whose
 * result handler routes each outcome to one of three Action properties that the caller assigns.
 * Callers should check AdsAvailable before calling ShowRewardedAd. The static texts and colors are
 * there for UI that reports the result.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using LORVIVIOLib.utility;

public class RewardedAds : MonoBehaviour
{
	public static readonly string FAILED_TEXT = "Sorry, the ad could not be shown correctly!";
	public static readonly string SKIPPED_TEXT = "Sorry, you have to watch the ad completley to get the reward!";
	public static readonly string SUCCESS_TEXT = "Thank you so much for supporting an indiegames developer!";

	public static readonly Color SUCCESS_COLOR = Utils.HexToColor(0x3CA2C8FF);
	public static readonly Color FAILED_COLOR = Utils.HexToColor(0xF72F54FF);

	public string ZoneId;

	public Action SuccessCallback { get; set; }
	public Action SkippedCallback { get; set; }
	public Action FailedCallback { get; set; }

	public ShowOptions Options { get; private set; }

	public void Awake()
	{
		Options = new ShowOptions();
		// Options is created here, so ShowRewardedAd must not run before Awake, and every show
		// reuses this one options object.
		Options.resultCallback = HandleShowResult;
	}

	public void ShowRewardedAd()
	{
		Advertisement.Show(ZoneId, Options);
	}

	/// <summary>
	/// The checks run in order and stop at the first failure: the SDK must be initialized, the
	/// platform supported, and the ZoneId placement ready.
	/// </summary>
	public bool AdsAvailable()
	{
		if (!Advertisement.isInitialized)
			return false;

		if (!Advertisement.isSupported)
			return false;

		if (!Advertisement.IsReady(ZoneId))
			return false;

		return true;
	}

	private void HandleShowResult(ShowResult _result)
	{
		// Finished, Skipped and Failed each invoke exactly one of the three callbacks.
		switch (_result)
		{
			case ShowResult.Finished:
				{
					SuccessCallback();
					break;
				}
			case ShowResult.Skipped:
				{
					SkippedCallback();
					break;
				}
			case ShowResult.Failed:
				{
					FailedCallback();
					break;
				}
		}
	}
}
