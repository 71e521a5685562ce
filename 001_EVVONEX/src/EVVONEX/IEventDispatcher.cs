/*
 * An event publisher that can also add subscriptions for a handler and remove a handler.
 */
using EVVONEX;

namespace EVVONEX{
namespace Core{
namespace Events{

  public interface IEventDispatcher : IEventPublisher{
    void AddSubscription(IEventHandler handler_, IEventSubscription subscription_);
    void RemoveHandler(IEventHandler handler_);
  }

}}}
