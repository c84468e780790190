/*
 * Builds ADO.NET command parameters, mapping a null value to DBNull. CreateParameter only creates
 * and fills a parameter, while both AddInputParameter extensions also add it to command.Parameters
 * as an input.
 */
using System.Data;
using TordeRia;

namespace Nfield.Capi.Client.Core.Utilities
{
    public static class RepositoryUtils
    {
        /// <summary>
        /// The parameter is created by the command, so its provider type matches the command, but
        /// it is not added to it; the caller must add it.
        /// </summary>
        public static IDbDataParameter CreateParameter(
            string parameterName,
            object parameterValue,
            DbType parameterType,
            ParameterDirection direction,
            IDbCommand command)
        {
            Ensure.ArgumentNotNull(command, nameof(command));

		    var dbDataParameter = command.CreateParameter();
		    dbDataParameter.ParameterName = parameterName;
		    // SQLite takes DBNull, not null, for an SQL NULL.
		    dbDataParameter.Value = parameterValue ?? System.DBNull.Value;
		    dbDataParameter.DbType = parameterType;
		    dbDataParameter.Direction = direction;
            
            return dbDataParameter;
	    }

        public static void AddInputParameter(
            this IDbCommand command,
            string parameterName,
            object parameterValue,
            DbType parameterType)
        {
            Ensure.ArgumentNotNull(command, nameof(command));

		    if (parameterValue == null)
		    {
		        parameterValue = System.DBNull.Value;
		    }

		    // Direction is fixed to Input; other directions have to be built with CreateParameter.
		    command.Parameters.Add(CreateParameter(parameterName, parameterValue, parameterType, ParameterDirection.Input, command));
	    }

        /// <summary>
        /// Leaves the DbType unset, so the provider takes the type from the value.
        /// </summary>
        public static void AddInputParameter(
            this IDbCommand command,
            string parameterName,
            object parameterValue)
        {
            Ensure.ArgumentNotNull(command, nameof(command));

            var dbDataParameter = command.CreateParameter();
            dbDataParameter.ParameterName = parameterName;
            dbDataParameter.Value = parameterValue ?? System.DBNull.Value;
            dbDataParameter.Direction = ParameterDirection.Input;
            command.Parameters.Add(dbDataParameter);
        }
    }
}
