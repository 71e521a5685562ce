namespace EVVONEX.Ads
{
    /// <summary>
    /// How a shown ad ended: watched to the end (the reward is earned) or closed early.
    /// </summary>
    public enum AdViewStatus
    {
        DidNotWatch,
        WatchedComplete
    }
}
