/*
 * Identity user with names, an active flag and an optional picture, plus a join entity that grants
 * permissions. GenerateUserIdentityAsync first gets the base identity from the manager. It then
 * adds claims for user name, email and first and last name. Next it adds a comma-joined list of
 * distinct permission group names, read through a short-lived database context. The picture claim
 * comes last, and only when a picture is set.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
namespace Portals.Models
{
    public class User : IdentityUser
    {
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<User> manager)
        {
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);

            // Claim throws on a null value, so UserName, Email, FirstName and LastName must all be
            // non-null when this runs.
            userIdentity.AddClaim(new Claim("UserName", this.UserName));
            userIdentity.AddClaim(new Claim("Email", this.Email));
            userIdentity.AddClaim(new Claim("FirstName", this.FirstName));
            userIdentity.AddClaim(new Claim("LastName", this.LastName));
            ApplicationDbContext applicationDb = new ApplicationDbContext();

            // ToArray runs the query before the context is disposed on the next line. Distinct
            // collapses groups that several permissions share, so permissions in groups A, A and B
            // give A,B.
            string[] permissions = applicationDb.UserPermissions.Where(c => c.UserId == this.Id).Select(x => x.Permission.GroupName).Distinct().ToArray();
            applicationDb.Dispose();
            // With no permissions this is an empty string, and the GroupNames claim is still
            // added.
            var permissionList = string.Join(",", permissions);
            userIdentity.AddClaim(new Claim("GroupNames", permissionList));

            // Unlike the four name claims, the picture claim is optional and is skipped when the
            // value is null or empty.
            if (!string.IsNullOrEmpty(this.ProfilePicture))
            {
                userIdentity.AddClaim(new Claim("profilePicture", this.ProfilePicture));
            }
            return userIdentity;
        }
        /// <summary>
        /// Collections start empty so callers can add to them without null checks.
        /// </summary>
        public User()
        {
            Roles = new HashSet<UserRole>();
            Permissions = new List<UserPermission>();
            Logins = new List<IdentityUserLogin>();
            Claims = new List<IdentityUserClaim>();
        }
        [Required]
        [Display(Description = "Enter user's First Name")]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required]
        public override string UserName { get; set; }
        [Required]
        public override string PasswordHash { get; set; }
        [Required]
        [EmailAddress]
        public override string Email { get; set; }
        [Display(Name = "Is Active User ?", Description = "This is enables or disables user to use the system .")]
        [Required]
        public bool IsActive { get; set; }
        public string ProfilePicture { get; set; }




        public virtual ICollection<UserRole> Roles { get; set; }
        public virtual ICollection<UserPermission> Permissions { get; set; }
        /// <summary>
        /// Private setter: outside the class, callers can change this collection's contents but
        /// cannot replace it.
        /// </summary>
        public virtual ICollection<IdentityUserLogin> Logins { get; private set; }
        public virtual ICollection<IdentityUserClaim> Claims { get; set; }
    }
    /// <summary>
    /// Join entity linking a user to a permission, also tied to a role through ParentRoleId.
    /// </summary>
    public class UserPermission : IdentityUserRole
    {
        /// <summary>
        /// userId
        /// </summary>
        [Required]
        public override string UserId { get; set; }
        /// <summary>
        /// PermissionId
        /// </summary>
        [Required]
        public string PermissionId { get; set; }
        /// <summary>
        /// Non-nullable int, so every row must reference a role.
        /// </summary>
        public int ParentRoleId { get; set; }
        public virtual User User { get; set; }
        public virtual Permission Permission { get; set; }
        /// <summary>
        /// Binds Role to ParentRoleId as its foreign key.
        /// </summary>
        [ForeignKey("ParentRoleId")]
        public virtual Role Role { get; set; }
    }
}
