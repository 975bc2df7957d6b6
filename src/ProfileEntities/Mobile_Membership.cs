/*
 * A SQLite membership record keyed by Id, holding a member type name, a start date and an expiry
 * date.
 */
using System;

namespace MobileApp.ProfileEntities
{
    public class Mobile_Membership
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string MemberTypeName { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime ExpiryDate { get; set; }
    }
}
