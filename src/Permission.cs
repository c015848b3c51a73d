/*
 * Extends the Identity role entity with a description, a display name and a group name, so each
 * permission is stored as a role. The four-argument constructor passes the name to the base role
 * and also assigns it directly.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Portals.Models
{
    public class Permission : IdentityRole
    {
        public Permission()
        {
        }

        public Permission(string name, string description, string publicName, string groupName) : base(name)
        {
            this.Name = name;
            Description = description;
            PublicName = publicName;
            GroupName = groupName;
        }

        public string Description { get; set; }
        public string PublicName { get; set; }
        public string GroupName { get; set; }
    }
}
