/*
 * Receives an event together with an array of event scopes.
 */
using EVVONEX;

namespace EVVONEX{
namespace Core{
namespace Events{

  public interface IEventHandler{
    void OnEvent(IEventScope[] scopes_, Event event_);
  }

}}}
