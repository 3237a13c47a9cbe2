/*
 * Records each health monitoring event as one table row, building an INSERT with typed parameters
 * from the event and the application's information. Initialize stores the connection string first;
 * ProcessEvent then gets a connection from the subclass's CreateConnection, lets InitializeParams
 * adjust the parameters and runs the insert. Nothing is buffered, so Flush and Shutdown have
 * nothing to do.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Management;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Health monitoring provider that writes each event to the table aspnet_WebEvent_Events.
    /// </summary>
    public abstract class DbWebEventProvider : WebEventProvider
    {
        private string connectionString;

        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Called once the command's parameters exist, to adjust them for the database.
        /// </summary>
        protected virtual void InitializeParams(DbCommand command) { }

        /// <summary>
        /// Event details longer than this are cut.
        /// </summary>
        protected virtual int MaxDetailsLength
        {
            // Default cap on the Details text; a subclass can override it to change the cap.
            get { return 4000; }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            base.Initialize(name, config);
            connectionString = DbAspNetCompatibilityHelper.GetConnectionString(config);
        }

        /// <summary>
        /// Sets one parameter's type and value; it is handed to the command helper together with
        /// the name, type and value triples.
        /// </summary>
        private static void Apply(DbParameter parameter, DbType dbType, object value)
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        public override void ProcessEvent(WebBaseEvent eventRaised)
        {
            WebApplicationInformation application = WebBaseEvent.ApplicationInformation;
            // Null unless the event is an error event, in which case ExceptionType is filled;
            // likewise for request events and RequestUrl.
            WebBaseErrorEvent error = eventRaised as WebBaseErrorEvent;
            WebRequestEvent request = eventRaised as WebRequestEvent;
            // The event's full text, cut to MaxDetailsLength, e.g. 5000 characters become the
            // first 4000 by default.
            string details = eventRaised.ToString();
            if (details.Length > MaxDetailsLength)
                details = details.Substring(0, MaxDetailsLength);
            // EventId is stored as 32 hex digits without hyphens, the form the "N" format gives.
            using (DbConnection connection = DbAspNetCompatibilityHelper.OpenConnection(CreateConnection(), connectionString))
            using (DbCommand command = DbAspNetCompatibilityHelper.CreateCommand(connection,
                "INSERT INTO aspnet_WebEvent_Events (EventId, EventTimeUtc, EventTime, EventType, EventSequence, EventOccurrence, EventCode, EventDetailCode, Message, ApplicationPath, ApplicationVirtualPath, MachineName, RequestUrl, ExceptionType, Details) " +
                "VALUES (:EventId, :EventTimeUtc, :EventTime, :EventType, :EventSequence, :EventOccurrence, :EventCode, :EventDetailCode, :Message, :ApplicationPath, :ApplicationVirtualPath, :MachineName, :RequestUrl, :ExceptionType, :Details)",
                Apply, "EventId", DbType.AnsiStringFixedLength, eventRaised.EventID.ToString("N"), "EventTimeUtc", DbType.DateTime, eventRaised.EventTimeUtc,
                "EventTime", DbType.DateTime, eventRaised.EventTime, "EventType", DbType.String, eventRaised.GetType().ToString(),
                "EventSequence", DbType.Decimal, eventRaised.EventSequence, "EventOccurrence", DbType.Decimal, eventRaised.EventOccurrence,
                "EventCode", DbType.Int32, eventRaised.EventCode, "EventDetailCode", DbType.Int32, eventRaised.EventDetailCode,
                "Message", DbType.String, eventRaised.Message, "ApplicationPath", DbType.String, application.ApplicationPath,
                "ApplicationVirtualPath", DbType.String, application.ApplicationVirtualPath, "MachineName", DbType.String, application.MachineName,
                "RequestUrl", DbType.String, request == null ? null : request.RequestInformation.RequestUrl,
                "ExceptionType", DbType.String, error == null ? null : error.ErrorException.GetType().ToString(), "Details", DbType.String, details))
            {
                // Runs once all parameters exist so a subclass can change their types or sizes
                // before the insert.
                InitializeParams(command);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each event is written as it arrives, so there is nothing left to flush or release.
        /// </summary>
        public override void Flush() { }

        public override void Shutdown() { }
    }
}
