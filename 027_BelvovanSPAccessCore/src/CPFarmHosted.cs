/*
 * Stands in for a farm when sites are hosted: one instance, created on first use of the type,
 * takes its id and display name from app settings and falls back to built-in defaults. The Id and
 * DisplayName getters re-read the settings while they still hold those defaults, so a value
 * configured later is picked up without recreating the instance. Listing web applications and
 * looking up objects by id are not supported and throw.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// A dummy farm object for Hosted environment.
    /// </summary>
    public class CPFarmHosted : IxcCPFarm
    {
        private static readonly IxcCPFarm instance = new CPFarmHosted();
        private Guid id;
        const string name = "Online Site Collections";
        const string constGuid = "0105e2b8-637f-42a3-a7b4-2f8db7f58a6b";
        string displayName = string.Empty;
        private CPFarmHosted()
        {
            // An unset or empty HOSTEDFARMGUID falls back to the constant. A malformed value makes
            // the Guid constructor throw during static initialization, so the first use of the
            // type fails with a TypeInitializationException.
            string guidString = CoreCommon.getAppSettings("HOSTEDFARMGUID");
            if (string.IsNullOrEmpty(guidString)) 
            { 
                guidString = constGuid; 
            }

            id = new Guid(guidString);
            
            string fDispName= CoreCommon.getAppSettings("HOSTEDFARMNAME");
            if (!string.IsNullOrEmpty(fDispName))
            {
                this.displayName = fDispName;
            }
            else {
                this.displayName = name;
            }

        }

        /// <summary>
        /// Returns the singleton instance of this farm
        /// </summary>
        public static Belvovan.SPObjects.IxcCPFarm Instance
        {
            get { return instance; }
        }

        public Guid Id
        {
            get 
            {
                // Guid.ToString() gives lowercase hyphenated digits, the same form as the
                // constant, so this matches only while the fallback is in effect; once a
                // configured id is loaded the re-read stops.
                if (id.ToString() == constGuid)//if we got the default constant guid, trying to refresh it from the config file.
                {
                    string guidString = CoreCommon.getAppSettings("HOSTEDFARMGUID");
                    if (!string.IsNullOrEmpty(guidString))
                    {
                        id = new Guid(guidString);
                    }
                }
                return id; 
            }
        }

        public string Name
        {
            get { return DisplayName; }
        }

        public string DisplayName
        {
            get
            {

                if (displayName == name)//if we got the default constant name, trying to refresh it from the config file.
                {
                    string farmDispName = CoreCommon.getAppSettings("HOSTEDFARMNAME");
                    if (!string.IsNullOrEmpty(farmDispName))
                    {
                        displayName = farmDispName;
                    }
                }
                return displayName; 
            }
        }

        public Dictionary<CPURLZone, string> CAUrls
        {
            // Each read builds a new dictionary that maps only the default zone to
            // HOSTEDCENTRALURL.
            get { return new Dictionary<CPURLZone, string> { { CPURLZone.Default, CoreCommon.getAppSettings("HOSTEDCENTRALURL") } }; }
        }

        public System.Collections.Generic.List<IxcCPWap> Waps
        {
            get { throw new System.NotSupportedException(); }
        }

        public object GetObject(Guid guid)
        {
            throw new NotSupportedException();
        }
    }
}
