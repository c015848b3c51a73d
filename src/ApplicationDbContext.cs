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
    }

    public class UserRole
    {
        public string UserId { get; set; }
        public int RoleId { get; set; }
    }
}
