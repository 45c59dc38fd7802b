using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Elements;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines an event type and event entity mapper
    /// </summary>
    public interface IEventEntityMapper :
        IAccessEntityMapper<EventType, ACEventType, AccessApiContext>,
        IAccessEntityMapper<AcsEvent, ACEvent, AccessApiContext>
    {
    }
}
