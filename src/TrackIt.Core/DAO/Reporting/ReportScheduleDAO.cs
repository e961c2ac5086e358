/*
 * Reads and writes report schedules through one shared instance, using the Npgsql connection of a
 * DBSession that the caller owns. No method opens or closes the connection or starts a
 * transaction. Retrieve and GetAllEnabledSchedules both go through Query, which binds one @id
 * parameter and maps each row's Id, ReportKey and Enabled columns into a ReportSchedule.
 */
using System;
using Npgsql;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Reporting
{
    /// <summary>
    /// Stores report schedules in the ReportSchedule table.
    /// </summary>
    public sealed class ReportScheduleDAO
    {
        private static readonly ReportScheduleDAO SharedInstance = new ReportScheduleDAO();

        private ReportScheduleDAO()
        {
        }

        public static ReportScheduleDAO Instance()
        {
            return SharedInstance;
        }

        /// <summary>
        /// The schedule with the given id, or null when there is none.
        /// </summary>
        public ReportSchedule Retrieve(DBSession session, object id)
        {
            // Convert.ToInt32 accepts an int, a numeric string or another convertible value; a
            // value that cannot convert throws before any query runs.
            ReportScheduleCollection schedules = Query(session, "SELECT Id, ReportKey, Enabled FROM ReportSchedule WHERE Id = @id", Convert.ToInt32(id));
            return schedules.Count > 0 ? schedules[0] : null;
        }

        public ReportScheduleCollection GetAllEnabledSchedules(DBSession session)
        {
            // The 0 is bound as @id, but this SQL never refers to it.
            return Query(session, "SELECT Id, ReportKey, Enabled FROM ReportSchedule WHERE Enabled ORDER BY Id", 0);
        }

        /// <summary>
        /// Inserts a new schedule (and sets its Id) or updates a stored one.
        /// </summary>
        public void Persist(DBSession session, ReportSchedule schedule)
        {
            // An Id of 0 means the schedule is not stored yet. For example, a new schedule with Id
            // 0 is inserted and gets the generated id back through RETURNING.
            string sql = schedule.Id == 0
                ? "INSERT INTO ReportSchedule (ReportKey, Enabled) VALUES (@key, @enabled) RETURNING Id"
                : "UPDATE ReportSchedule SET ReportKey = @key, Enabled = @enabled WHERE Id = @id RETURNING Id";
            using (NpgsqlCommand command = new NpgsqlCommand(sql, session.Connection))
            {
                command.Parameters.AddWithValue("key", schedule.ReportKey);
                command.Parameters.AddWithValue("enabled", schedule.Enabled);
                // The id is bound in both cases; the INSERT text does not use it.
                command.Parameters.AddWithValue("id", schedule.Id);
                // If an UPDATE matches no row, RETURNING yields nothing, ExecuteScalar returns
                // null and the int cast throws.
                schedule.Id = (int)command.ExecuteScalar();
            }
        }

        public void Delete(DBSession session, ReportSchedule schedule)
        {
            using (NpgsqlCommand command = new NpgsqlCommand("DELETE FROM ReportSchedule WHERE Id = @id", session.Connection))
            {
                command.Parameters.AddWithValue("id", schedule.Id);
                // An Id with no matching row deletes nothing and raises no error, and the object
                // keeps its Id.
                command.ExecuteNonQuery();
            }
        }

        private static ReportScheduleCollection Query(DBSession session, string sql, int id)
        {
            ReportScheduleCollection schedules = new ReportScheduleCollection();
            using (NpgsqlCommand command = new NpgsqlCommand(sql, session.Connection))
            {
                command.Parameters.AddWithValue("id", id);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so every SELECT passed in must list Id,
                        // ReportKey and Enabled in that order.
                        schedules.Add(new ReportSchedule { Id = reader.GetInt32(0), ReportKey = reader.GetString(1), Enabled = reader.GetBoolean(2) });
                    }
                }
            }
            return schedules;
        }
    }
}
