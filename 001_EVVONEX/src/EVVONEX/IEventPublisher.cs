/*
 * Publishes an event to any number of scopes passed as params, returning a bool.
 */
using EVVONEX;

namespace EVVONEX{
namespace Core{
namespace Events{

  public interface IEventPublisher{
    bool Publish(Event event_, params IEventScope[] scopes_);
  }

}}}
