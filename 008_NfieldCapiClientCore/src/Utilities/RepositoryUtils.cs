namespace Nfield.Capi.Client.Core.Utilities
{
    using System.Diagnostics.CodeAnalysis;
    using System.Data;

    /// <summary>
    /// Repository utilities.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Utils")]
    public static class RepositoryUtils
    {
        /// <summary>
        /// Creates a parameter to a <see cref="IDbCommand"/>.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterValue">Value of the parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        /// <param name="direction">Direction of input or output</param>
        /// <param name="command">Database command that the parameter will be added to.</param>
        /// <returns>IDbDataParameter that was added to the command</returns>
        public static IDbDataParameter CreateParameter(string parameterName, object parameterValue, DbType parameterType, ParameterDirection direction, IDbCommand command)
        {
            // The parameter is created by the command but not added to it. Callers that want it on
            // the command must add it themselves.
            TordeRia.Ensure.ArgumentNotNull(command, "command");
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = parameterValue;
            parameter.DbType = parameterType;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>
        /// Creates a new input parameter on this command object.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterValue">Value of the parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        public static void AddInputParameter(this IDbCommand command, string parameterName, object parameterValue, DbType parameterType)
        {
            // Adds an input parameter to the command. A null value is stored as DBNull, because
            // the provider needs DBNull to send SQL NULL.
            TordeRia.Ensure.ArgumentNotNull(command, "command");
            if (parameterValue == null)
            {
                parameterValue = System.DBNull.Value;
            }

            command.Parameters.Add(CreateParameter(parameterName, parameterValue, parameterType, ParameterDirection.Input, command));
        }
    }
}
