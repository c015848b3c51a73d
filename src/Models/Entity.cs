/*
 * The EF6 context for the portal's data, on SQLite through SQLiteDbConfiguration. It never creates
 * or migrates the database. DatabaseScripts.Create builds the file, and this context expects that
 * schema to match these classes and table names.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Models
{
    [DbConfigurationType(typeof(SQLiteDbConfiguration))]
    public class Entity : DbContext
    {
        static Entity()
        {
            // The schema ships as a SQL script (Sql/schema.sql); EF never creates or checks it.
            Database.SetInitializer<Entity>(null);
        }

        /// <summary>
        /// Takes either a configuration name or a full connection string. The parameterless
        /// UnitOfWork passes ManageData.GetSqlConnectionString("Entity").
        /// </summary>
        public Entity(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public DbSet<Meeting> Meetings { get; set; }
        public DbSet<MeetingUser> MeetingUsers { get; set; }
        public DbSet<Participate> Participates { get; set; }
        public DbSet<MeetingType> MeetingTypes { get; set; }
        public DbSet<Streak> Streaks { get; set; }
        public DbSet<EMOJIAnswer> EMOJIAnswers { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<CanceledMeetingOccurance> CanceledMeetingOccurances { get; set; }
        public DbSet<RecurringMeeting> RecurringMeetings { get; set; }
        public DbSet<Setting> Settings { get; set; }

        /// <summary>
        /// EF builds the model once per context type and caches it, so this runs on first use, not
        /// for each instance.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables are named after their entity, as in Sql/schema.sql.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}
