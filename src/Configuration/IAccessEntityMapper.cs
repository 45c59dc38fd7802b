namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines how to map a source instance of <typeparamref name="TSource"/> to an instance of <typeparamref name="TTarget"/>.
    /// </summary>
    /// <typeparam name="TSource">The type of the source instance</typeparam>
    /// <typeparam name="TTarget">The tyoe of the target instance</typeparam>
    /// <typeparam name="TContext">The type of the context instance</typeparam>
    public interface IAccessEntityMapper<in TSource, out TTarget, in TContext>
        where TSource : class
        where TTarget : class
    {
        /// <summary>
        /// Maps an instance of <typeparamref name="TSource"/> to an instance of <typeparamref name="TTarget"/>.
        /// </summary>
        /// <param name="source">The source instance to map</param>
        /// <param name="context">The context</param>
        /// <returns>The instance of type <typeparamref name="TTarget"/></returns>
        TTarget Map(TSource source, TContext context);
    }

    /// <summary>
    /// Defines a mapper of every access entity: events, states, commands, devices and credential holders.
    /// </summary>
    public interface IAccessEntityMapper :
        IEventEntityMapper, IStateEntityMapper, ICommandEntityMapper, IDeviceEntityMapper, ICredentialHolderMapper
    {
    }
}
