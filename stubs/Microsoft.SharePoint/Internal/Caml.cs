// Part of the SharePoint stand-in (no counterpart in the object model): evaluates the CAML of an
// SPQuery on a list's items. Where: And, Or, Eq, Neq, Gt, Geq, Lt, Leq, Contains, BeginsWith, IsNull,
// IsNotNull, In; Value types Text, Number, Integer, Counter, DateTime (with <Today/>), Boolean, Lookup
// and User (name part, or id with LookupId="TRUE"). OrderBy on FieldRef Ascending; RowLimit. A FieldRef's
// Name is the column's internal name, display name or id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Internal
{
    internal static class Caml
    {
        internal static List<SPListItem> Select(SPList list, IEnumerable<SPListItem> items, SPQuery query)
        {
            IEnumerable<SPListItem> result = items;
            XElement root = string.IsNullOrWhiteSpace(query.Query) ? new XElement("Query") : XElement.Parse("<Query>" + query.Query + "</Query>");
            if (root.Elements().Count() == 1 && root.Elements().First().Name.LocalName == "Query")
                root = root.Elements().First();
            XElement where = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Where");
            if (where != null && where.Elements().Any())
            {
                XElement condition = where.Elements().First();
                result = result.Where(i => Eval(list, i, condition)).ToList();
            }
            XElement orderBy = root.Elements().FirstOrDefault(e => e.Name.LocalName == "OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<SPListItem> ordered = null;
                foreach (XElement fieldRef in orderBy.Elements())
                {
                    SPField field = Field(list, fieldRef);
                    bool ascending = !string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<SPListItem, object> key = i => i.GetValue(field.InternalName);
                    ordered = ordered == null
                        ? (ascending ? result.OrderBy(key, Comparer.Instance) : result.OrderByDescending(key, Comparer.Instance))
                        : (ascending ? ordered.ThenBy(key, Comparer.Instance) : ordered.ThenByDescending(key, Comparer.Instance));
                }
                if (ordered != null) result = ordered;
            }
            if (query.RowLimit > 0)
                result = result.Take((int)query.RowLimit);
            return result.ToList();
        }

        private static SPField Field(SPList list, XElement fieldRef)
        {
            string name = (string)fieldRef.Attribute("Name");
            SPField field = null;
            if (name != null && !Guid.TryParse(name, out _))
                field = list.Fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase)) ?? list.Fields.GetFieldOrNull(name);
            else if (name != null || fieldRef.Attribute("ID") != null)
                field = list.Fields.FirstOrDefault(f => f.Id == new Guid(name ?? (string)fieldRef.Attribute("ID")));
            if (field == null)
                throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields.");
            return field;
        }

        private static bool Eval(SPList list, SPListItem item, XElement e)
        {
            string op = e.Name.LocalName;
            if (op == "And") return e.Elements().All(c => Eval(list, item, c));
            if (op == "Or") return e.Elements().Any(c => Eval(list, item, c));
            XElement fieldRef = e.Elements().First(c => c.Name.LocalName == "FieldRef");
            SPField field = Field(list, fieldRef);
            object actual = item.GetValue(field.InternalName);
            bool lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            if (actual is string && (field.Type == SPFieldType.Lookup || field.Type == SPFieldType.User))
            {
                string s = (string)actual;
                int sep = s.IndexOf(";#", StringComparison.Ordinal);
                if (sep >= 0) actual = lookupId ? s.Substring(0, sep) : s.Substring(sep + 2);
            }
            if (op == "IsNull") return actual == null || actual as string == "";
            if (op == "IsNotNull") return !(actual == null || actual as string == "");
            if (op == "In")
            {
                XElement values = e.Elements().First(c => c.Name.LocalName == "Values");
                return values.Elements().Any(v => actual != null && Compare(actual, v, field) == 0);
            }
            XElement value = e.Elements().FirstOrDefault(c => c.Name.LocalName == "Value");
            // An operator that has no Value element and is not handled above, such as SharePoint's
            // Membership, matches no item in this stub, unlike SharePoint, which evaluates it.
            if (value == null) return false;
            if (actual == null) return op == "Neq";
            switch (op)
            {
                case "Eq": return Compare(actual, value, field) == 0;
                case "Neq": return Compare(actual, value, field) != 0;
                case "Gt": return Compare(actual, value, field) > 0;
                case "Geq": return Compare(actual, value, field) >= 0;
                case "Lt": return Compare(actual, value, field) < 0;
                case "Leq": return Compare(actual, value, field) <= 0;
                case "Contains": return Text(actual).IndexOf(value.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return Text(actual).StartsWith(value.Value, StringComparison.OrdinalIgnoreCase);
                // Other operators, such as DateRangesOverlap, which SharePoint supports, throw
                // here whenever the field has a value.
                default: throw new SPException("Cannot complete this action. Unknown CAML element " + op + ".");
            }
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int Compare(object actual, XElement value, SPField field)
        {
            string type = (string)value.Attribute("Type") ?? "";
            string text = value.Value;
            if (actual is DateTime || type == "DateTime")
            {
                DateTime expected = value.Elements().Any(c => c.Name.LocalName == "Today") ? DateTime.Today : DateTime.Parse(text, CultureInfo.InvariantCulture);
                DateTime got = actual is DateTime ? (DateTime)actual : DateTime.Parse(Text(actual), CultureInfo.InvariantCulture);
                if (!string.Equals((string)value.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    expected = expected.Date;
                    got = got.Date;
                }
                return got.CompareTo(expected);
            }
            if (actual is bool || type == "Boolean")
            {
                bool expected = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                bool got = actual is bool ? (bool)actual : (Text(actual) == "1" || string.Equals(Text(actual), "true", StringComparison.OrdinalIgnoreCase));
                return got.CompareTo(expected);
            }
            double a, b;
            if ((actual is int || actual is double || type == "Number" || type == "Integer" || type == "Counter")
                && double.TryParse(Text(actual), NumberStyles.Any, CultureInfo.InvariantCulture, out a)
                && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
                return a.CompareTo(b);
            return string.Compare(Text(actual), text, StringComparison.OrdinalIgnoreCase);
        }

        private sealed class Comparer : IComparer<object>
        {
            internal static readonly Comparer Instance = new Comparer();

            public int Compare(object x, object y)
            {
                if (x == null) return y == null ? 0 : -1;
                if (y == null) return 1;
                if (x.GetType() == y.GetType() && x is IComparable) return ((IComparable)x).CompareTo(y);
                return string.Compare(Text(x), Text(y), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
