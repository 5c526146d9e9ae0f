using System;
using Microsoft.SharePoint.Administration;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Base class for all wrap over SharePoint objects ( in the Central Policy
    /// solution those are farms, wep apps, site collections, webs and lists).
    /// Object wrapping is new in SP2007. It is done to support same API on
    /// non-Windows platforms (including SharePoint Online).
    /// </summary>
    /// <typeparam name="T">Type of the object </typeparam>
    public abstract class CPBaseObject<T> where T : class
    {
        /// <summary>
        /// Returns Native SharePoint object
        /// </summary>
        /// <returns>Native SharePoint object</returns>
        public abstract T GetSharePointObject();

        /// <summary>
        /// Equality delegates to the == operator, so two wrappers are equal when they wrap the same
        /// native object.
        /// </summary>
        public override bool Equals(Object obj)
        {
            CPBaseObject<T> cpObj = obj as CPBaseObject<T>;
            return this == cpObj;
        }

        public override int GetHashCode()
        {
            // Hashes the native object so it stays consistent with Equals; throws if
            // GetSharePointObject returns null.
            return GetSharePointObject().GetHashCode();
        }

        public static bool operator ==(CPBaseObject<T> x, CPBaseObject<T> y)
        {
            // The cast to object forces reference comparison and avoids calling this operator
            // recursively.
            if (x == (object)y) {
                return true;
            }

            if ((object)x == null || (object)y == null)
            {
                return false;
            }

            // Reference comparison of the native objects: two wrappers over separately opened
            // copies of the same item are not equal.
            return x.GetSharePointObject() == y.GetSharePointObject();
        }

        public static bool operator !=(CPBaseObject<T> x, CPBaseObject<T> y)
        {
            return !(x == y);
        }
    }
    
}
