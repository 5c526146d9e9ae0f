/*
 * Collects distinct user identifiers, group names and unresolved logins in three lists while a
 * counting pass walks the farm. Each Add method skips a value that is already present, using
 * ordinary case-sensitive string equality, so "a" and "A" are both kept. Callers lowercase names
 * first where they want such values merged. AddUserInfo folds another instance in through the same
 * Add methods, so every list stays free of duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Management.Automation;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using galsaRio.Logic;
using Brabefen.Licensing;


namespace cpLicensing.UtilityClasses
{
    public class CountUserLicenseInfo
    {
        #region Properties
        protected List<String> Users { get; set; }
        /// <summary>
        /// Public, unlike the other two lists, because the on-premises counter reads it after the
        /// walk to expand each domain group into its members.
        /// </summary>
        public List<String> Groups { get; set; }
        protected List<String> NotFountInfoUser { get; set; }
        #endregion Properties


        #region Constructors
        public CountUserLicenseInfo()
        {
            Users = new List<String>();
            Groups = new List<String>();
            NotFountInfoUser = new List<String>();
        }
        #endregion Constructors



        #region Public methods
        public void AddUser(string user)
        {
            if (!Users.Contains(user))
                Users.Add(user);
        }

        public void AddUserNotFount(string user)
        {
            if (!NotFountInfoUser.Contains(user))
                NotFountInfoUser.Add(user);
        }

        public void AddGroup(string group)
        {
            if (!Groups.Contains(group))
                Groups.Add(group);
        }

        /// <summary>
        /// Merging goes through the Add methods, so a user present in both instances is kept once.
        /// </summary>
        public void AddUserInfo(CountUserLicenseInfo info)
        {
            foreach (string item in info.Users)
                AddUser(item);

            foreach (string item in info.Groups)
                AddGroup(item);

            foreach(string notFoundUser in info.NotFountInfoUser)
                AddUserNotFount(notFoundUser);
        }

        public int CountUsers()
        {
            return Users.Count();
        }

        /// <summary>
        /// A login can sit in both Users and NotFountInfoUser, and then it appears in both counts.
        /// </summary>
        public int CountNotFountUsers()
        {
            return NotFountInfoUser.Count();
        }
        #endregion Public methods

    }
}
