using System.Collections.Generic;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Elements;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines a device type and device hierarchy entity mapper
    /// </summary>
    public interface IDeviceEntityMapper :
        IAccessEntityMapper<DeviceType, ACOperationableType, AccessApiContext>,
        IAccessEntityMapper<IReadOnlyList<Device>, IReadOnlyList<ACOperationableInstance>, AccessApiContext>
    {
    }
}
