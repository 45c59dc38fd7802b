using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Elements;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines a command type entity mapper, whose context parameter is the order of the command type
    /// </summary>
    public interface ICommandEntityMapper :
        IAccessEntityMapper<CommandType, ACCommandType, AccessApiContext<int>>
    {
    }
}
