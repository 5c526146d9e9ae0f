// Stand-in for CsvHelper.Configuration.CsvClassMap<T>: Map(m => m.Property) adds the map of one
// property of T.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace CsvHelper.Configuration
{
    public abstract class CsvClassMap<T> : CsvClassMap
    {
        public override Type ClassType
        {
            get { return typeof(T); }
        }

        protected CsvPropertyMap Map(Expression<Func<T, object>> expression)
        {
            Expression body = expression.Body;
            UnaryExpression convert = body as UnaryExpression;
            if (convert != null)
                body = convert.Operand;
            MemberExpression member = body as MemberExpression;
            PropertyInfo property = member == null ? null : member.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("Not a property expression: " + expression, "expression");
            CsvPropertyMap map = new CsvPropertyMap(property);
            PropertyMaps.Add(map);
            return map;
        }
    }
}
