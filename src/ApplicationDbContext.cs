using System.Data.Entity;
using Models;

namespace Portals.Models
{
    /// <summary>
    /// The sign-in store: users, their permissions and roles, on the same database as Entity.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteDbConfiguration))]
    public class ApplicationDbContext : DbContext
    {
        static ApplicationDbContext()
        {
            Database.SetInitializer<ApplicationDbContext>(null);
        }

        public ApplicationDbContext() : base(ManageData.GetSqlConnectionString("Entity"))
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<UserPermission> UserPermissions { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Collections nothing reads (the stand-in's logins and claims, user roles, role permissions) are not stored.
            modelBuilder.Entity<User>().Ignore(c => c.Roles).Ignore(c => c.Logins).Ignore(c => c.Claims);
            modelBuilder.Entity<Role>().Ignore(c => c.Permissions);
            modelBuilder.Entity<UserPermission>().HasKey(c => new { c.UserId, c.PermissionId });
        }
    }

    public class UserRole
    {
    }
}
