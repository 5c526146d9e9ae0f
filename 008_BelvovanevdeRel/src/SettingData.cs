/*
 * Holds two plain data records: a setting whose text fields are trimmed on construction, and a
 * category whose equality, hash code and operators depend only on its trimmed name, so two
 * categories with different ids but the same name count as equal.
 */
using System;


namespace Belvovan.evdeRel
{
    public struct SettingData
    {
        public string paramValue;
        public string description;
        public string notes;
        public int categoryid;

        /// <summary>
        /// Null or empty arguments become string.Empty, so fields set here are never null; a
        /// default struct value still holds null strings.
        /// </summary>
        public SettingData(string aValue, string aDescr, string aNote, int aCategoryid)
        {
            paramValue = string.IsNullOrEmpty(aValue) ? string.Empty : aValue.Trim();
            description = string.IsNullOrEmpty(aDescr) ? string.Empty : aDescr.Trim();
            notes = string.IsNullOrEmpty(aNote) ? string.Empty : aNote.Trim();
            categoryid = aCategoryid;
        }
    }

    public class CategoryData  : System.IEquatable<CategoryData>
    {
        public int id;
        public string category;

        public CategoryData(int aId, string aCategory)
        {
            id= aId;
            category = string.IsNullOrEmpty(aCategory) ? string.Empty : aCategory.Trim(); 
        }

        public bool Equals(CategoryData other)
        {
            if (other == null) return false;
            // Ordinal, case-sensitive comparison of the names; id plays no part.
            if (this.category == other.category)
                return true;
            else
                return false;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return base.Equals(obj);

            CategoryData other = obj as CategoryData;
            if (other == null) return false;
            else return Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, so equal categories get equal hash
            // codes.
            return category.GetHashCode();
        }
        public static bool operator ==(CategoryData x1, CategoryData x2)
        {
            // The object casts keep this check from calling this operator again; Object.Equals
            // then returns true only when both are null.
            if ((object)x1 == null || (object)x2 == null)
                return System.Object.Equals(x1, x2);

            return x1.Equals(x2);
        }
        public static bool operator !=(CategoryData x1, CategoryData x2)
        {
            if (x1 == null || x2 == null)
                return !System.Object.Equals(x1, x2);

            return !(x1.Equals(x2));
        }
    }
 }
