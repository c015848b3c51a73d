// Stand-in for Microsoft.AspNet.Identity and Microsoft.AspNet.Identity.EntityFramework (ASP.NET Identity 2),
// which are not served here. Written for this project: only the members its files use.
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class UserManager<TUser> where TUser : IdentityUser
    {
        /// <summary>
        /// The identity a user signs in with: the user's id and name.
        /// </summary>
        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return Task.FromResult(identity);
        }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string Email { get; set; }
    }

    public class IdentityRole
    {
        public IdentityRole()
        {
        }

        public IdentityRole(string roleName)
        {
            Name = roleName;
        }

        public virtual string Id { get; set; }
        public virtual string Name { get; set; }
    }

    public class IdentityUserRole
    {
        public virtual string UserId { get; set; }
    }

    public class IdentityUserLogin
    {
    }

    public class IdentityUserClaim
    {
    }
}
