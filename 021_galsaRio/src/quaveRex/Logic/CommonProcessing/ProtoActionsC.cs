/*
 * Reads and writes per-farm limits packed into each farm row's STAMP bytes, which xcActionStd
 * serializes from a string. That string holds six prefix characters, the WFE count, '+', the
 * people count, '+' and a tail of the farm id. setLimit builds it for the current farm through
 * getLimitBytes, and getLimit and GetFarmProps parse it back. Reads run in nested elevated blocks
 * and copy rows with ToList before the using context is disposed, so later loops touch only
 * in-memory rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using xcStandardLib;

namespace quaveRex.Logic.CommonProcessing
{
    public class ProtoActionsC
    {
        /// <summary>
        /// Sums over non-historical farms: slot 0 gets the total WFE count and slot 1 the total
        /// people count. Slots 2 and 3 stay 0.
        /// </summary>
        public static int[] getLimit()
        {
            int[] iOut = new int[4];

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<xcFarm> farms = null;

                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (var xcAdminDB = galsaRio.Logic.Linq.createXcAdminDB())
                    {
                        farms = galsaRio.Logic.Linq.SelectAll<xcFarm>(xcAdminDB).ToList();
                    }
                }, false);
                
                foreach (var farm in farms)
                {
                    if (!farm.IsHistorical)
                    {
                        GetFarmProps(iOut, farm);
                    }
                }
            });

            return iOut;
        }

        /// <summary>
        /// Parses one farm's stamp and adds into iOut unless it is null. Example: after the
        /// six-character prefix is dropped, "2+150+..." gives pos 1 and wfe 2, then pos2 5 and
        /// people 150 from Substring(2, 3), so farmDet is {2, 150}. A value TryParse rejects, or a
        /// missing '+', leaves that slot 0. A string under six characters makes Substring throw.
        /// </summary>
        public static int[] GetFarmProps(int[] iOut, xcFarm farm)
        {
            int[] farmDet = new int[2];
            string plField = xcActionStd.DeSerialize(farm.STAMP).ToString();
            plField = plField.Substring(6);
            int pos = plField.IndexOf("+");
            if (pos > 0)
            {
                int wfe = 0;
                int.TryParse(plField.Substring(0, pos), out wfe);
                if (iOut != null)
                {
                    iOut[0] += wfe;
                }
                farmDet[0] = wfe;

                int pos2 = plField.IndexOf("+", pos + 1);
                if (pos2 > 0)
                {
                    int people = 0;
                    int.TryParse(plField.Substring(pos + 1, pos2 - pos - 1), out people);
                    if (iOut != null)
                    {
                        iOut[1] += people;
                    }
                    farmDet[1] = people;
                }
            }

            return farmDet; // wfe,people
        }

        /// <summary>
        /// GetFarm uses the same context, so the row is tracked and SubmitChanges writes the new
        /// STAMP. The WFE count is read from SPAccessC.WFEs at write time. finally disposes the
        /// context even when the lookup or save throws.
        /// </summary>
        public static void setLimit(int People)
        {
            xcSecurity.RunWithElevatedPrivileges(
                delegate()
                {
                    xcAdminDB ctx = galsaRio.Logic.Linq.createXcAdminDB();
                    try
                    {
                        string farmId = SPAccessC.GetFarmId().ToString();
                        var farm = galsaRio.Logic.Linq.GetFarm(farmId, ctx);
                        farm.STAMP = getLimitBytes(farmId, People);

                        ctx.SubmitChanges();
                    }
                    finally
                    {
                        ctx.Dispose();
                    }
                }, false);
        }

        public static byte[] getLimitBytes(string farmid, int People)
        {
            // farmid needs at least seven characters. Its characters 1 to 6 form the prefix that
            // GetFarmProps later skips, and those from index 7 on form the tail.
            var field = farmid.Substring(1, 6) + SPAccessC.WFEs().ToString() + "+" + People.ToString() + "+" + farmid.Substring(7);
            return xcActionStd.Serialize(field);
        }

        /// <summary>
        /// Returns the deserialized stamp of the non-historical farm whose GUID equals the current
        /// farm id, or null if none matches. If several match, the last one read wins.
        /// </summary>
        public static Object GetCurrentFarmUserInfo()
        {
            object userinfo = null;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {

                List<xcFarm> farms = null;

                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (var ctx = galsaRio.Logic.Linq.createXcAdminDB())
                    {
                        farms = galsaRio.Logic.Linq.SelectAll<xcFarm>(ctx).ToList();
                    }
                }, false);

                foreach (var farm in farms)
                {
                    if (!farm.IsHistorical && farm.FARMGUID == SPAccessC.GetFarmId())
                    {
                        userinfo = xcActionStd.DeSerialize(farm.STAMP);
                    }
                }
            });
            return userinfo;
        }
        /// <summary>
        /// Deserializes the STAMP of the last Build row in the order returned, with no ordering
        /// applied. Returns null when the table is empty or that row's STAMP is null.
        /// </summary>
        public static Object GetCurrentLicenseInfo()

        {
            object licenseinfo = null;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<Build> buildInfo = null;

                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (var ctx = galsaRio.Logic.Linq.createXcAdminDB())
                    {
                        buildInfo = galsaRio.Logic.Linq.SelectAll<Build>(ctx).ToList();
                    }

                }, false);

                if (buildInfo.LastOrDefault() != null && buildInfo.LastOrDefault().STAMP != null)
                {
                    licenseinfo = xcActionStd.DeSerialize(buildInfo.LastOrDefault().STAMP);
                }
            });
            return licenseinfo;
        }
    }
}
