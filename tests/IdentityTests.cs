/*
 * Checks, on a fresh test database, that a user's sign-in identity lists each of that user's
 * permission groups once, joined by commas, and carries the UserName and Email claims but no
 * profilePicture claim.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Xunit;

namespace Portals.Models.Tests
{
    // The sign-in identity with the user's profile claims and permission groups.
    public class IdentityTests
    {
        [Fact]
        public async Task GenerateUserIdentityAsync_gives_the_distinct_permission_groups()
        {
            TestDatabase.Fresh();
            var user = new User { Id = "u1", UserName = "ann", Email = "ann@example.com", FirstName = "Ann", LastName = "Lee", PasswordHash = "h", IsActive = true };
            using (var db = new ApplicationDbContext())
            {
                var role = db.Roles.Add(new Role("Staff"));
                db.Users.Add(user);
                db.Users.Add(new User { Id = "u2", UserName = "bob", Email = "bob@example.com", FirstName = "Bob", LastName = "Ray", PasswordHash = "h", IsActive = true });
                foreach (var (id, group) in new[] { ("p1", "Admin"), ("p2", "Admin"), ("p3", "Sales"), ("p4", "Finance") })
                {
                    db.Permissions.Add(new Permission(id + "-name", "", id, group) { Id = id });
                    // p1 and p2 share the Admin group, so the claim must drop the repeat; p4 goes
                    // to bob, so Finance must not appear for ann.
                    db.UserPermissions.Add(new UserPermission { UserId = group == "Finance" ? "u2" : "u1", PermissionId = id, Role = role });
                }
                db.SaveChanges();
            }

            var identity = await user.GenerateUserIdentityAsync(new UserManager<User>());

            Assert.Equal("Admin,Sales", identity.Claims.Single(c => c.Type == "GroupNames").Value);
            Assert.Equal("ann", identity.FindFirst("UserName").Value);
            Assert.Equal("ann@example.com", identity.FindFirst("Email").Value);
            // No picture is given on this user, and the test expects no such claim at all.
            Assert.Null(identity.FindFirst("profilePicture"));
        }
    }
}
