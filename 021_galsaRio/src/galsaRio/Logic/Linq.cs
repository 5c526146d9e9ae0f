/*
 * Opens LINQ to SQL contexts on the admin database and runs reads, inserts and deletes through
 * them, mostly on the farm table. Each helper takes an existing context or, given null, creates
 * its own and disposes it before returning. Results from a self-created context must therefore be
 * fully read before it is gone. Farm lookups run inside xcSecurity.RunWithElevatedPrivileges.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    /// <summary>
    /// Context for the admin database. GetFarm reassigns the xcFarm table field from GetTable
    /// before querying it.
    /// </summary>
    public class xcAdminDB : System.Data.Linq.DataContext
    {
        public System.Data.Linq.Table<xcFarm> xcFarm;

         public xcAdminDB(string sConn)
            : base(sConn)
        {        
        }
    }

    public class Linq
    {
        public static xcAdminDB createXcAdminDB()
        {
            return createXcAdminDB(CommonC.GetConnectionString(CommonC.xcAdminConn));
        }

        public static xcAdminDB createXcAdminDB(string connectionString)
        {
            
            return new xcAdminDB(connectionString);
        }

        #region Farm
        /// <summary>
        /// Compares id with each farm's GUID after upper-casing both strings, so case is ignored: a
        /// lower-case id still finds its farm. Returns null when nothing matches.
        /// </summary>
        public static xcFarm GetFarm(string id, xcAdminDB ctx = null)
        {
            xcFarm myFarm = null;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                bool selfCreateCtx = false;
                if (ctx == null)
                {
                    ctx = galsaRio.Logic.Linq.createXcAdminDB();
                    selfCreateCtx = true;
                }
                ctx.xcFarm = ctx.GetTable<xcFarm>();

                var farmResults = from farm in ctx.xcFarm where (farm.FARMGUID.ToString().ToUpper() == id.ToUpper()) select farm;
                // Count and First each run their own query, so the row is read again after the
                // count check.
                if (farmResults.Count() > 0)
                {
                    myFarm = farmResults.First();
                }

                // Only a context created here is disposed. A caller's context stays open for its
                // later use.
                if (selfCreateCtx)
                {
                    ctx.Dispose();
                }
            }, false);
            return myFarm;
        }

        /// <summary>
        /// The returned table is a live query bound to the context created inside the elevated
        /// block. That context is not disposed, so the caller can still enumerate the table.
        /// </summary>
        public static System.Data.Linq.Table<xcFarm> GetFarmDisconnectedList()
        {
            System.Data.Linq.Table<xcFarm> myFarms = null;
            xcAdminDB ctx = new xcAdminDB(CommonC.GetConnectionString(CommonC.xcAdminConn));

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                ctx = galsaRio.Logic.Linq.createXcAdminDB();
                myFarms = ctx.GetTable<xcFarm>();
            }, false);
            return myFarms;
        }
        #endregion

        /// <summary>
        /// Unless the FARMNAVIGATION app setting is "1", returns every non-historical farm as a
        /// query that runs when enumerated, so ctx must still be open then. With the setting at
        /// "1", returns a list holding only the current farm, or an empty list if it is not found.
        /// </summary>
        public static IEnumerable<xcFarm> GetFarmList(xcAdminDB ctx)
        {
            if (CoreCommon.getAppSettings("FARMNAVIGATION") != "1")
            {
                var activeFarms = from farm in (galsaRio.Logic.Linq.SelectAll<xcFarm>(ctx)) where (farm.IsHistorical == false) select farm;
                return (activeFarms != null ? activeFarms.AsEnumerable() : null);
            }

            var currentFarm = GetFarm(SPAccessC.GetFarmId().ToString(), ctx);

            List<xcFarm> farmList = new List<xcFarm>();
            if (currentFarm != null)
            {
                farmList.Add(currentFarm);
            }

            return farmList;
        }

        /// <summary>
        /// Returns a deferred query over the whole table. With a context passed in, no rows are
        /// read until the caller enumerates it; with a null context the rows are read at once.
        /// </summary>
        public static IQueryable<T> SelectAll<T>(xcAdminDB ctx) where T : class
        {
            bool selfCreateCtx = false;
            if (ctx == null)
            {
                ctx = galsaRio.Logic.Linq.createXcAdminDB();
                selfCreateCtx = true;
            }
            var query = (from o in ctx.GetTable<T>() select o);
            if (selfCreateCtx)
            {
                // Rows are copied into memory before the context is disposed, so the returned
                // query still works afterwards.
                query = query.ToList().AsQueryable();
                ctx.Dispose();
            }
            return query;
        }

        /// <summary>
        /// Queues the insert, which is written here only when submit is true. With submit false it
        /// waits on ctx for the caller's SubmitChanges. A self-created context is disposed with the
        /// insert still pending.
        /// </summary>
        public static void InsertEntity<T>(T myT, xcAdminDB ctx, bool submit) where T : class
        {
            bool selfCreateCtx = false;
            if (ctx == null)
            {
                ctx = createXcAdminDB();
                selfCreateCtx = true;
            }
            ctx.GetTable<T>().InsertOnSubmit(myT);

            if (submit)
            {
                ctx.SubmitChanges();
            }
            if (selfCreateCtx)
            {
                ctx.Dispose();
            }
        }

        /// <summary>
        /// Same flow as InsertEntity, but queues a delete of myT instead.
        /// </summary>
        public static void DeleteEntity<T>(T myT, xcAdminDB ctx, bool submit) where T : class
        {
            bool selfCreateCtx = false;
            if (ctx == null)
            {
                ctx = createXcAdminDB();
                selfCreateCtx = true;
            }
            ctx.GetTable<T>().DeleteOnSubmit(myT);

            if (submit)
            {
                ctx.SubmitChanges();
            }
            if (selfCreateCtx)
            {
                ctx.Dispose();
            }
        }
    }
}
