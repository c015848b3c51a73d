/*
 * Defines the application role entity and its join to permissions. A Role has a database-generated
 * key, a name, a description, a default page and a collection of RolePermission links. Each link
 * pairs a permission id with a role id and can navigate to both.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Portals.Models
{
    public class Role
    {
        public Role()
        {
        }

        public Role(string name) : this()
        {
            // Only this constructor creates the collection; the parameterless one leaves it null.
            this.Permissions = new List<RolePermission>();
            this.Name = name;
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual int Id { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultPage { get; set; }

        public virtual ICollection<RolePermission> Permissions { get; set; }
    }

    public class RolePermission
    {
        public virtual string PermissionId { get; set; }
        public virtual int RoleId { get; set; }
        public virtual Permission Permission { get; set; }
        public virtual Role Role { get; set; }
    }
}
