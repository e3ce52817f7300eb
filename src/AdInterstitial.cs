using UnityEngine;
using AdNetwork;

/// <summary>
/// Shows an interstitial before the step back. The closed event only sets GameManager.watchedAd,
/// and GameManager.Update starts the restore from there.
/// </summary>
public class AdInterstitial : MonoBehaviour
{
    public static AdInterstitial ins;

    private InterstitialAd interstitial;

    void Awake()
    {
        ins = this;
        RequestInterstitial();
    }

    private void RequestInterstitial()
    {
        interstitial = new InterstitialAd();
        interstitial.OnAdClosed += HandleAdClosed;
        interstitial.Load();
    }

    public void ShowInterstitial()
    {
        interstitial.Show();
    }

    private void HandleAdClosed()
    {
        GameManager.ins.watchedAd = true;
        RequestInterstitial();
    }
}
