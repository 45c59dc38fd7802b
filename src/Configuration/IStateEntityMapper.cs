using Ixdalin.Access.XProtect.Plugin.Configuration.Mappers;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Elements;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines a state type and device state entity mapper
    /// </summary>
    public interface IStateEntityMapper :
        IAccessEntityMapper<StateValueType, ACStateType, AccessApiContext>,
        IAccessEntityMapper<DeviceState, ACState, AccessApiContext>
    {
    }
}
