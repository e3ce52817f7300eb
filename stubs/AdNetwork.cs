// Stand-in for the ad network's SDK, which is not to be had here: an interstitial that loads at
// once and, when shown, raises its closed event as a player closing the ad would.
using System;

namespace AdNetwork
{
    public class InterstitialAd
    {
        private bool loaded;

        public event Action OnAdClosed;

        public void Load()
        {
            loaded = true;
        }

        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                OnAdClosed?.Invoke();
            }
        }
    }
}
