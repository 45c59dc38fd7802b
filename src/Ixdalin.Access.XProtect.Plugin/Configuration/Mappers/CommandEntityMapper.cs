/*
 * Converts a client command type into an ACCommandType with a one-based display order, the
 * built-in command icon, no properties and a category list, then logs the creation to the
 * configuration manager log. Categories are copied from the source, and recognised grant and deny
 * strings add built-in access-request categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Access.XProtect.Plugin.Constants;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using VideoOS.Platform.AccessControl.TypeCategories;
using Models = Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    public class CommandEntityMapper : ICommandEntityMapper
    {
        public ACCommandType Map(Models.CommandType source, AccessApiContext<int> context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));

            // The context parameter is a zero-based position, and both the mapped order and the
            // log message use one more, so parameter 0 gives order 1.
            int order = context.Parameter;

            var mapped = new ACCommandType(source.Id,
                source.Name,
                ACBuiltInIconKeys.Command,
                Enumerable.Empty<ACProperty>(),
                GetCommandCategories(source),
                order + 1);

            var message = $"Creating command type: {mapped.Id} '{mapped.Name}' with order {order + 1}";
            ACUtil.Log(false, LogLocation.ConfigurationManager, message);
            return mapped;
        }

        private static IEnumerable<string> GetCommandCategories(Models.CommandType commandType)
        {
            // A null Categories collection gives an empty list rather than an exception, so the
            // command is still mapped, just with no categories.
            List<string> ret = new List<string>();

            if (commandType.Categories == null)
            {
                return ret;
            }

            foreach (var commandCat in commandType.Categories)
            {
                // The source string is always kept, and matches only append after it:
                // "CommandCategories.GrantAccess" yields three entries (itself, AccessRequest,
                // GrantAccess), while unmatched strings pass through alone; repeats are not
                // removed.
                ret.Add(commandCat);

                switch (commandCat)
                {
                    case "CommandCategories.GrantAccess":
                        {
                            ret.Add(ACBuiltInCommandTypeCategories.AccessRequest);
                            ret.Add(ACBuiltInCommandTypeCategories.GrantAccess);
                            break;
                        }
                    case "CommandCategories.DenyAccess":
                        {
                            ret.Add(ACBuiltInCommandTypeCategories.AccessRequest);
                            break;
                        }
                }
            }

            return ret;
        }
    }
}
