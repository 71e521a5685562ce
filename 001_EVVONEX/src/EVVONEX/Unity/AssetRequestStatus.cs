namespace EVVONEX.Unity
{
	/// <summary>
	/// Ordered: a request is finished once its status is past Processing.
	/// </summary>
	public enum AssetRequestStatus
	{
		Pending,
		Processing,
		Succeeded,
		Cancelled,
		Failed
	}
}
