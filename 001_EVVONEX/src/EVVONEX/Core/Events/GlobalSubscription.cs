/*
 * Subscription that matches every event in every scope, ignoring both arguments.
 */
namespace EVVONEX.Core.Events
{
	public struct GlobalSubscription: IEventSubscription
	{
		public bool Match( IEventScope[] scopes_, Event event_ )
		{
			return true;	
		}
		
		public override string ToString()
		{
			return "Global";
		}
	}
}
