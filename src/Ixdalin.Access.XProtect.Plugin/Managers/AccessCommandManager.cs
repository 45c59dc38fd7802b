/*
 * Turns command requests from the access-control plugin framework into calls on the access client
 * and wraps each outcome in an ACCommandResult. ExecuteCommand asks the entity type cache whether
 * the command type carries a grant-access or deny-access category. If so, ExecuteAccessResponse
 * pairs the command with the latest cached access request at that reader and sends the requester's
 * credential id; otherwise the command goes to the generic device Execute call. On both paths
 * exceptions are caught and returned as a failed result with the exception message.
 */
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Access.XProtect.Plugin.Resources;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using System;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Describes a manager responsible for executing commands on the Access Client.
    /// </summary>
    public class AccessCommandManager : ACCommandManager, ICommandManager
    {
        private readonly IClientProvider _clientProvider;
        private readonly IAccessEntityTypeCache _entityTypeCache;
        private readonly IAccessRequestCache _accessRequestCache;

        /// <summary>
        /// Creates an instance of <see cref="AccessCommandManager"/> with the specified provider instances.
        /// </summary>
        /// <param name="clientProvider">A provider of an instance of <see cref="IAmsClient"/>.</param>
        /// <param name="entityTypeCache">A cache of access entity types.</param>
        /// <param name="accessRequestCache">A cache of requests made for access at a reader.</param>
        public AccessCommandManager(IClientProvider clientProvider, IAccessEntityTypeCache entityTypeCache, IAccessRequestCache accessRequestCache)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _entityTypeCache = entityTypeCache ?? throw new ArgumentNullException(nameof(entityTypeCache));
            _accessRequestCache = accessRequestCache ?? throw new ArgumentNullException(nameof(accessRequestCache));
        }

        /// <inheritdoc/>
        public ACCommandManager ACCommandManager => this;

        /// <summary>
        /// Executes a command for an operationable instance.
        /// </summary>
        /// <param name="operationableInstanceId">An instance id of an operationable.</param>
        /// <param name="commandTypeId">Command type id.</param>
        /// <param name="vmsUsername">Username of the VMS user executing this command.</param>
        public override ACCommandResult ExecuteCommand(string operationableInstanceId, string commandTypeId, string vmsUsername)
        {
            // Grant and deny replies need the credential of whoever asked for access, so they take
            // a separate path; a command type the cache does not know falls through to the generic
            // path.
            if(IsAccessRequestReplyCommand(commandTypeId))
            {
                return ExecuteAccessResponse(operationableInstanceId, commandTypeId);
            }

            try
            {
                var commandContext = new CommandContext(operationableInstanceId, commandTypeId);
                // Client is read on every call, so a client replaced by
                // ClientProvider.InitializeAsync is picked up; if it is null, the resulting
                // exception is caught below and reported as a failed result.
                var commandResult = _clientProvider.Client.Devices.Execute(commandContext);
                return new ACCommandResult(commandResult.Success, commandResult.Error?.Message);
            }
            catch (Exception error)
            {
                return new ACCommandResult(false, error.Message);
            }
        }

        /// <summary>
        /// Here the operationable instance id is used as the reader id under which access requests
        /// are cached.
        /// </summary>
        private ACCommandResult ExecuteAccessResponse(string deviceId, string commandTypeId)
        {
            var request = _accessRequestCache.GetLastAccessRequest(deviceId);

            // No cached request means there is nobody to grant or deny, so the command fails with
            // the expired-request message without contacting the client.
            if (request == null)
            {
                ACUtil.Log(true, LogLocation.CommandManager, $"No known access requester at reader '{deviceId}'");
                return new ACCommandResult(false, StringResources.CommandManagerRequestExpired);
            }

            try
            {
                var commandContext = new AccessResponseCommandContext(deviceId, commandTypeId, request.CredentialId);
                var commandResult = _clientProvider.Client.Devices.ExecuteAccessResponse(commandContext);
                return new ACCommandResult(commandResult.Success, commandResult.Error?.Message);
            }
            catch (Exception error)
            {
                return new ACCommandResult(false, error.Message);
            }
            finally
            {
                // Runs whether the call succeeded, failed or threw, so the request is consumed by
                // the first reply sent for it, even a failed one.
                _accessRequestCache.RemoveAccessRequest(request);
            }
        }

        private bool IsAccessRequestReplyCommand(string commandTypeId)
        {
            var commandType = _entityTypeCache.GetCommandType(commandTypeId);

            if(commandType == null)
            {
                ACUtil.Log(true, LogLocation.CommandManager, $"Failed to get command type '{commandTypeId}'");
                return false;
            }

            var commandTypeCategories = commandType.Categories;

            // Matching is by exact category string, and a type with no category list counts as a
            // normal command. For example, categories [CommandCategories.GrantAccess] give true,
            // while a list with only other categories gives false.
            return commandTypeCategories != null &&
                    (commandTypeCategories.Contains("CommandCategories.GrantAccess") ||
                    commandTypeCategories.Contains("CommandCategories.DenyAccess"));
        }
    }
}
