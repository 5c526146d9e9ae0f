/*
 * Builds query descriptions as trees of small node objects and bundles them into query options.
 * Leaf nodes hold a property name, a literal value or a sort direction. Operation, function,
 * ordering and selection nodes place their operands in the inherited _left, _right and _others
 * slots: two-operand nodes use left and right, and list-based nodes use _others. FilterBuilder is
 * a static front whose methods each return one newly built node or options object, so callers
 * combine nodes by passing earlier results into And, Or and the two-expression overloads.
 * QueryOptions then carries a select, a where and an order-by tree, together with top and skip
 * counts that it clamps so they are never negative.
 */
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// Or
    /// </summary>
    public class OrFilterExpression : CompositeFilterExpression
    {
        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="left">left expression</param>
        /// <param name="right">right expression</param>
        /// <param name="otherFilters">other filter signature(s)</param>
        public OrFilterExpression(IFilterExpression left, IFilterExpression right, params IFilterExpression[] otherFilters)
        {
            // The first two filters go into _left and _right, and any further ones go into
            // _others, so Or(a, b, c, d) gives _left a, _right b and _others [c, d]. With only two
            // arguments, the params array is empty rather than null, so _others holds a
            // zero-length array.
            _left = left;
            _right = right;
            _others = otherFilters;
        }

        #endregion //Constructors
    }

    /// <summary>
    /// PropertyNameNode
    /// </summary>
    public class PropertyNameNode : CompositeFilterExpression, IFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// PropertyName
        /// </summary>
        public string PropertyName
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">Name</param>
        public PropertyNameNode(string name)
        {
            // The name is stored exactly as given; nothing here checks it for null or emptiness,
            // or that such a property exists.
            PropertyName = name;
        }

        #endregion
    }

    /// <summary>
    /// ValueNode
    /// </summary>
    public class ValueNode : CompositeFilterExpression, IFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// Value
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="val">value</param>
        public ValueNode(object val)
        {
            // Any object is accepted, null included, and the value is neither converted nor
            // validated when it is stored.
            Value = val;
        }

        #endregion
    }

    /// <summary>
    /// DirectionNode
    /// </summary>
    public class DirectionNode : CompositeFilterExpression, IFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// Direction
        /// </summary>
        public OrderByDirection Direction
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="direction">direction</param>
        public DirectionNode(OrderByDirection direction)
        {
            // Only the sort direction is kept here; OrderExpression pairs this node with a
            // PropertyNameNode to make one sort key.
            Direction = direction;
        }

        #endregion
    }

    /// <summary>
    /// ToLowerExpression
    /// </summary>
    public class ToLowerExpression : CompositeFilterExpression, IFunctionExpression
    {
        #region Public Properties

        /// <summary>
        /// Returns the function string
        /// </summary>
        public FilterFunction Function
        {
            // The function kind is fixed per class, so a reader of the tree can tell ToLower from
            // ToUpper through Function without inspecting the operands.
            get { return FilterFunction.ToLower; }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                // This node reports itself as unary. Its operands live only in _others, and this
                // class never sets _left or _right.
                return true;
            }
        }

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="arguments">arguments</param>
        public ToLowerExpression(List<IFilterExpression> arguments)
        {
            // The null check comes first; calling ToArray on a null list would otherwise raise a
            // NullReferenceException.
            Guard.ArgumentNotNull(arguments, "arguments");
            // ToArray takes a snapshot, so adding to or removing from the caller's list afterwards
            // does not change this node. The argument objects themselves are still shared with
            // that list.
            _others = arguments.ToArray();
        }
    }

    /// <summary>
    /// ToUpperExpression
    /// </summary>
    public class ToUpperExpression : CompositeFilterExpression, IFunctionExpression
    {
        #region Public Properties

        /// <summary>
        /// Function
        /// </summary>
        public FilterFunction Function
        {
            get { return FilterFunction.ToUpper; }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="arguments">arguments</param>
        public ToUpperExpression(List<IFilterExpression> arguments)
        {
            // The same snapshot rule applies as in ToLowerExpression: the array is fixed at
            // construction but refers to the same argument objects as the caller's list.
            Guard.ArgumentNotNull(arguments, "arguments");
            _others = arguments.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// IndexOfExpression
    /// </summary>
    public class IndexOfExpression : CompositeFilterExpression, IFunctionExpression
    {
        #region Public Properties

        /// <summary>
        /// Function
        /// </summary>
        public FilterFunction Function
        {
            // Unlike the two case functions, IndexOf keeps its operands in _left and _right rather
            // than in _others.
            get { return FilterFunction.IndexOf; }
        }

        /// <summary>
        /// Search Location
        /// </summary>
        public IFilterExpression SearchLocation
        {
            // This is a named view over _left, so code reading the tree can get the searched
            // expression without knowing the slot layout.
            get { return _left; }
        }

        /// <summary>
        /// Search Text
        /// </summary>
        public IFilterExpression SearchText
        {
            // This is a named view over _right, the expression whose position inside
            // SearchLocation is being asked for.
            get { return _right; }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="searchLocation">Search Location</param>
        /// <param name="searchText">Search Text</param>
        public IndexOfExpression(IFilterExpression searchLocation, IFilterExpression searchText)
        {
            // Both operands must be non-null. This is the only two-operand node in this file that
            // checks its operands when it is constructed.
            Guard.ArgumentNotNull(searchLocation, "searchLocation");
            Guard.ArgumentNotNull(searchText, "searchText");
            _left = searchLocation;
            _right = searchText;
        }

        #endregion
    }

    /// <summary>
    /// EqualFilterExpression
    /// </summary>
    public class EqualFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // Operand is what tells this comparison apart from the other comparison classes, which
            // share the same property-on-left, value-on-right layout.
            get { return FilterOperand.Equal; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public EqualFilterExpression()
        {
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public EqualFilterExpression(string propertyName, object value)
        {
            // In the string form, the name is wrapped in a PropertyNameNode and the raw value in a
            // ValueNode. The overload is chosen by compile-time type: IsEqual("Size", someNode)
            // binds to this constructor because its first argument is a string, so someNode
            // becomes the payload of a ValueNode rather than an operand.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        public EqualFilterExpression(IFilterExpression expression1, IFilterExpression expression2)
        {
            // In the expression form, both sides are stored unchanged, so a function node or a
            // literal can appear on either side. Neither side is checked for null.
            _left = expression1;
            _right = expression2;
        }

        #endregion
    }

    /// <summary>
    /// NotEqualFilterExpression
    /// </summary>
    public class NotEqualFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to NotEqual. Construction mirrors EqualFilterExpression, except
            // that this class has no parameterless overload.
            get { return FilterOperand.NotEqual; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// NotEqualFilterExpression
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public NotEqualFilterExpression(string propertyName, object value)
        {
            // A null value is still wrapped in a ValueNode, so _right is a node holding null
            // rather than a null operand.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        public NotEqualFilterExpression(IFilterExpression left, IFilterExpression right)
        {
            // Both expressions are stored as given; passing null leaves that side of the node
            // null.
            _left = left;
            _right = right;
        }

        #endregion
    }

    /// <summary>
    /// GreaterThanFilterExpression
    /// </summary>
    public class GreaterThanFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The string form always puts the property on the left and the value on the right, so
            // IsGreaterThan("Size", 10) yields left Size and right 10.
            get { return FilterOperand.GreaterThan; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// GreaterThanFilterExpression constructor
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public GreaterThanFilterExpression(string propertyName, object value)
        {
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        public GreaterThanFilterExpression(IFilterExpression left, IFilterExpression right)
        {
            // To put the literal on the left, use this overload with FilterBuilder.Value first and
            // FilterBuilder.Property second.
            _left = left;
            _right = right;
        }

        #endregion
    }

    /// <summary>
    /// GreaterThanOrEqualFilterExpression
    /// </summary>
    public class GreaterThanOrEqualFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to GreaterThanOrEqual; otherwise the node is built exactly like
            // GreaterThanFilterExpression.
            get { return FilterOperand.GreaterThanOrEqual; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// GreaterThanOrEqualFilterExpression
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public GreaterThanOrEqualFilterExpression(string propertyName, object value)
        {
            // The property name goes on the left and the value on the right, as in every
            // string-form comparison constructor.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// GreaterThanOrEqualFilterExpression
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        public GreaterThanOrEqualFilterExpression(IFilterExpression left, IFilterExpression right)
        {
            _left = left;
            _right = right;
        }

        #endregion
    }

    /// <summary>
    /// LessThanFilterExpression
    /// </summary>
    public class LessThanFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to LessThan; IsLessThan("Size", 10) gives left Size and right
            // 10.
            get { return FilterOperand.LessThan; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// LessThanFilterExpression Constructor
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public LessThanFilterExpression(string propertyName, object value)
        {
            // A null value is wrapped in a ValueNode rather than left as a bare null operand.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// LessThanFilterExpression Constructor
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        public LessThanFilterExpression(IFilterExpression left, IFilterExpression right)
        {
            _left = left;
            _right = right;
        }

        #endregion
    }

    /// <summary>
    /// LessThanOrEqualFilterExpression
    /// </summary>
    public class LessThanOrEqualFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to LessThanOrEqual, with the same two constructor forms as the
            // other ordering comparisons.
            get { return FilterOperand.LessThanOrEqual; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// LessThanOrEqualFilterExpression Constructor
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public LessThanOrEqualFilterExpression(string propertyName, object value)
        {
            // The property goes on the left and the literal on the right, matching the other
            // string-form comparisons.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        /// <summary>
        /// LessThanOrEqualFilterExpression Constructor
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        public LessThanOrEqualFilterExpression(IFilterExpression left, IFilterExpression right)
        {
            _left = left;
            _right = right;
        }

        #endregion
    }

    /// <summary>
    /// NotNullFilterExpression
    /// </summary>
    public class NotNullFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // This node carries a single operand, and which slot holds it depends on the
            // constructor used.
            get { return FilterOperand.NotNull; }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                // The node is unary because only one of _left or _right is ever filled by its
                // constructors.
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// NotNullFilterExpression
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        public NotNullFilterExpression(string propertyName)
        {
            // In the property form, only _left is set and _right stays null. Overload resolution
            // picks this constructor for any argument whose compile-time type is string, so new
            // NotNullFilterExpression("Size") always names a property.
            _left = new PropertyNameNode(propertyName);
        }

        /// <summary>
        /// NotNullFilterExpression
        /// </summary>
        /// <param name="value">value</param>
        public NotNullFilterExpression(object value)
        {
            // In the value form, only _right is set and _left stays null. It is reached when the
            // argument's compile-time type is not string, for example an int, or a string held in
            // an object-typed variable.
            _right = new ValueNode(value);
        }

        #endregion
    }

    /// <summary>
    /// NullFilterExpression
    /// </summary>
    public class NullFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to Null, and the node has the same one-slot layout as
            // NotNullFilterExpression.
            get { return FilterOperand.Null; }
        }
        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// NullFilterExpression
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        public NullFilterExpression(string propertyName)
        {
            // A string argument selects this constructor and fills only _left with a
            // PropertyNameNode.
            _left = new PropertyNameNode(propertyName);
        }

        /// <summary>
        /// NullFilterExpression
        /// </summary>
        /// <param name="value">value</param>
        public NullFilterExpression(object value)
        {
            // Non-string arguments are wrapped in a ValueNode in _right, and _left is left null.
            _right = new ValueNode(value);
        }

        #endregion
    }

    /// <summary>
    /// ContainsFilterExpression
    /// </summary>
    public class ContainsFilterExpression : CompositeFilterExpression, IOperationExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // Contains offers only the property/value form; this class has no overload that takes
            // two expressions.
            get { return FilterOperand.Contains; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// ContainsFilterExpression
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        /// <param name="value">value</param>
        public ContainsFilterExpression(string propertyName, object value)
        {
            // The value is stored as is; nothing here requires it, or the named property, to be a
            // string.
            _left = new PropertyNameNode(propertyName);
            _right = new ValueNode(value);
        }
        #endregion
    }

    /// <summary>
    /// OrderByExpression
    /// </summary>
    public class OrderByExpression : CompositeFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// Operand
        /// </summary>
        public FilterOperand Operand
        {
            // The operand is fixed to OrderBy; the sort keys themselves are the OrderExpression
            // entries held in _others.
            get { return FilterOperand.OrderBy; }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public OrderByExpression()
        {
        }
        /// <summary>
        /// constrctor
        /// </summary>
        /// <param name="orderByProps">properties to order on</param>
        public OrderByExpression(List<OrderExpression> orderByProps)
        {
            // A null list is refused. An empty list is accepted and produces a zero-length _others
            // array.
            Guard.ArgumentNotNull(orderByProps, "orderByProps");
            // List order is preserved: a list holding Order("Name", x) and then Order("Size", y)
            // stores Name first and Size second.
            _others = orderByProps.ToArray();
        }

        #endregion

    }

    /// <summary>
    /// OrderExpression
    /// </summary>
    public class OrderExpression : CompositeFilterExpression, IFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// PropertyName
        /// </summary>
        public string PropertyName
        {
            get
            {
                // The only constructor places a PropertyNameNode in _left, and this cast relies on
                // that.
                return ((PropertyNameNode)_left).PropertyName;
            }
        }

        /// <summary>
        /// Direction
        /// </summary>
        public OrderByDirection Direction
        {
            get
            {
                // The constructor places a DirectionNode in _right, and this cast depends on it to
                // return the stored direction.
                return ((DirectionNode)_right).Direction;
            }
        }

        /// <summary>
        /// IsUnary
        /// </summary>
        public bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="direction">direction</param>
        public OrderExpression(string propertyName, OrderByDirection direction)
        {
            // A PropertyNameNode and a DirectionNode are paired here, with the name unchecked; the
            // two getters above read them back through casts.
            _left = new PropertyNameNode(propertyName);
            _right = new DirectionNode(direction);
        }

        #endregion

    }

    /// <summary>
    /// SelectExpression
    /// </summary>
    public class SelectExpression : CompositeFilterExpression
    {
        #region Public Properties

        /// <summary>
        /// IsUnary
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="selectProps">selectProps</param>
        public SelectExpression(List<PropertyNameNode> selectProps)
        {
            // A null list is refused. The selected names are copied into _others in list order,
            // and an empty list gives an empty selection array.
            Guard.ArgumentNotNull(selectProps, "selectProps");
            _others = selectProps.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// FilterBuilder
    /// </summary>
    public static class FilterBuilder
    {
        #region Public Properties

        /// <summary>
        /// FindAll
        /// </summary>
        public static IFilterExpression FindAll
        {
            // Every read returns null rather than a node, so passing FindAll as a where clause
            // gives QueryOptions a null Where, which it stores unchanged.
            get { return null; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Property
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <returns>PropertyNameNode</returns>
        public static PropertyNameNode Property(string propertyName)
        {
            // This thin wrapper builds the property side of the expression-form overloads without
            // naming the node class.
            return new PropertyNameNode(propertyName);
        }

        /// <summary>
        /// Value
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>ValueNode</returns>
        public static ValueNode Value(object value)
        {
            // Any object is wrapped, null included, for use as the literal side of the
            // expression-form overloads.
            return new ValueNode(value);
        }

        /// <summary>
        /// And
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        /// <param name="otherFilters">otherFilters</param>
        /// <returns>AndFilterExpression</returns>
        public static AndFilterExpression And(IFilterExpression left, IFilterExpression right, params IFilterExpression[] otherFilters)
        {
            // The arguments pass straight through, with every filter after the first two arriving
            // as one otherFilters array.
            return new AndFilterExpression(left, right, otherFilters);
        }

        /// <summary>
        /// Or
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>
        /// <param name="otherFilters">otherFilters</param>
        /// <returns>OrFilterExpression</returns>
        public static OrFilterExpression Or(IFilterExpression left, IFilterExpression right, params IFilterExpression[] otherFilters)
        {
            // The received params array is passed on as is, so the builder adds no copy of its own
            // before the node stores it.
            return new OrFilterExpression(left, right, otherFilters);
        }

        /// <summary>
        /// IsEqual
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>EqualFilterExpression</returns>
        public static EqualFilterExpression IsEqual(string propertyName, object value)
        {
            // This covers the common property-equals-literal case; a null value is still wrapped
            // in a ValueNode.
            return new EqualFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsEqual
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>EqualFilterExpression</returns>
        public static EqualFilterExpression IsEqual(IFilterExpression expression1, IFilterExpression expression2)
        {
            // Use this form when either side is already a node rather than a plain name or
            // literal.
            return new EqualFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsNotEqual
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>NotEqualFilterExpression</returns>
        public static NotEqualFilterExpression IsNotEqual(string propertyName, object value)
        {
            // This is the string form: the name becomes the left node and the value the right
            // node.
            return new NotEqualFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsNotEqual
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>NotEqualFilterExpression</returns>
        public static NotEqualFilterExpression IsNotEqual(IFilterExpression expression1, IFilterExpression expression2)
        {
            // Both expressions are stored as given, so either side may be a property, a literal or
            // a function node.
            return new NotEqualFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsGreaterThan
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>GreaterThanFilterExpression</returns>
        public static GreaterThanFilterExpression IsGreaterThan(string propertyName, object value)
        {
            // This builds a property-versus-literal comparison with the property on the left.
            return new GreaterThanFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsGreaterThan
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>GreaterThanFilterExpression</returns>
        public static GreaterThanFilterExpression IsGreaterThan(IFilterExpression expression1, IFilterExpression expression2)
        {
            // This form allows any pair of nodes, including a literal on the left.
            return new GreaterThanFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsGreaterThanOrEqual
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>GreaterThanOrEqualFilterExpression</returns>
        public static GreaterThanOrEqualFilterExpression IsGreaterThanOrEqual(string propertyName, object value)
        {
            // This is the same layout as IsGreaterThan, with the operand set to
            // GreaterThanOrEqual.
            return new GreaterThanOrEqualFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsGreaterThanOrEqual
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>GreaterThanOrEqualFilterExpression</returns>
        public static GreaterThanOrEqualFilterExpression IsGreaterThanOrEqual(IFilterExpression expression1, IFilterExpression expression2)
        {
            return new GreaterThanOrEqualFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsLessThan
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>LessThanFilterExpression</returns>
        public static LessThanFilterExpression IsLessThan(string propertyName, object value)
        {
            // This builds a property-versus-literal comparison with the property on the left.
            return new LessThanFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsLessThan
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>LessThanFilterExpression</returns>
        public static LessThanFilterExpression IsLessThan(IFilterExpression expression1, IFilterExpression expression2)
        {
            return new LessThanFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsLessThanOrEqual
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>LessThanOrEqualFilterExpression</returns>
        public static LessThanOrEqualFilterExpression IsLessThanOrEqual(string propertyName, object value)
        {
            // This is the same layout as IsLessThan, with the operand set to LessThanOrEqual.
            return new LessThanOrEqualFilterExpression(propertyName, value);
        }

        /// <summary>
        /// IsLessThanOrEqual
        /// </summary>
        /// <param name="expression1">expression1</param>
        /// <param name="expression2">expression2</param>
        /// <returns>LessThanOrEqualFilterExpression</returns>
        public static LessThanOrEqualFilterExpression IsLessThanOrEqual(IFilterExpression expression1, IFilterExpression expression2)
        {
            return new LessThanOrEqualFilterExpression(expression1, expression2);
        }

        /// <summary>
        /// IsNotNull
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <returns>NotNullFilterExpression</returns>
        public static NotNullFilterExpression IsNotNull(string propertyName)
        {
            // Only the property-name form is offered, so this builder always fills _left and never
            // produces the value-only variant.
            return new NotNullFilterExpression(propertyName);
        }

        /// <summary>
        /// IsNull
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <returns>NullFilterExpression</returns>
        public static NullFilterExpression IsNull(string propertyName)
        {
            // As with IsNotNull, the string argument always selects the property-name constructor.
            return new NullFilterExpression(propertyName);
        }

        /// <summary>
        /// Contains
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="value">value</param>
        /// <returns>ContainsFilterExpression</returns>
        public static ContainsFilterExpression Contains(string propertyName, object value)
        {
            // This is the only builder for Contains, and both arguments are stored without
            // conversion.
            return new ContainsFilterExpression(propertyName, value);
        }

        /// <summary>
        /// OrderBy
        /// </summary>
        /// <param name="orderByProps">propertyName</param>
        /// <returns>OrderByExpression</returns>
        public static OrderByExpression OrderBy(List<OrderExpression> orderByProps)
        {
            // A null list throws from the node's constructor. The list is copied, so changing it
            // afterwards does not affect the returned node.
            return new OrderByExpression(orderByProps);
        }

        /// <summary>
        /// Order
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        /// <param name="direction">direction</param>
        /// <returns>OrderExpression</returns>
        public static OrderExpression Order(string propertyName, OrderByDirection direction)
        {
            // This builds one sort key; OrderBy takes a list of these.
            return new OrderExpression(propertyName, direction);
        }

        /// <summary>
        /// Select
        /// </summary>
        /// <param name="selectProps">selectProps</param>
        /// <returns>SelectExpression</returns>
        public static SelectExpression Select(List<PropertyNameNode> selectProps)
        {
            // Each PropertyNameNode in the list names one selected property, and Property builds
            // them.
            return new SelectExpression(selectProps);
        }

        /// <summary>
        /// ToLower
        /// </summary>
        /// <param name="arguments">arguments</param>
        /// <returns>ToLowerExpression</returns>
        public static ToLowerExpression ToLower(List<IFilterExpression> arguments)
        {
            // The argument list is copied into the node when it is constructed, and a null list is
            // refused.
            return new ToLowerExpression(arguments);
        }

        /// <summary>
        /// ToUpper
        /// </summary>
        /// <param name="arguments">arguments</param>
        /// <returns>ToUpperExpression</returns>
        public static ToUpperExpression ToUpper(List<IFilterExpression> arguments)
        {
            return new ToUpperExpression(arguments);
        }

        /// <summary>
        /// IndexOf
        /// </summary>
        /// <param name="seearchLocation">searchLocation</param>
        /// <param name="searchText">searchText</param>
        /// <returns>IndexOfExpression</returns>
        public static IndexOfExpression IndexOf(IFilterExpression seearchLocation, IFilterExpression searchText)
        {
            // The search location comes first and the search text second; both must be non-null.
            return new IndexOfExpression(seearchLocation, searchText);
        }

        /// <summary>
        /// Return empty query options
        /// </summary>
        /// <returns>QueryOptions</returns>
        public static IQueryOptions QueryOptions()
        {
            // These are empty options: no select, where or order-by clause, with Top and Skip both
            // 0.
            return new QueryOptions();
        }
        /// <summary>
        /// Return copy of query options
        /// </summary>
        /// <returns>QueryOptions</returns>
        public static IQueryOptions QueryOptions(IQueryOptions queryOptions)
        {
            // The five values of another options object are copied into a new QueryOptions. The
            // expression trees are shared, not duplicated, and a null argument fails with a
            // NullReferenceException while its properties are read.
            return new QueryOptions(queryOptions);
        }
        /// <summary>
        /// Return a new query options
        /// </summary>
        /// <param name="whereClause">whereClause</param>
        /// <param name="orderByClause">orderByClause</param>
        /// <param name="selectClause">selectClause</param>
        /// <returns>QueryOptions</returns>
        public static IQueryOptions QueryOptions(IFilterExpression selectExpression, IFilterExpression whereExpression, IFilterExpression orderByExpression)
        {
            // The arguments are ordered select, where, order by, and Top and Skip default to 0.
            return new QueryOptions(selectExpression, whereExpression, orderByExpression);
        }

        /// <summary>
        /// Return a new query options
        /// </summary>
        /// <param name="whereClause">whereClause</param>
        /// <param name="orderByClause">orderByClause</param>
        /// <param name="selectClause">selectClause</param>
        /// <param name="top">top</param>
        /// <param name="skip">skip</param>
        /// <returns>QueryOptions</returns>
        public static IQueryOptions QueryOptions(IFilterExpression selectExpression, IFilterExpression whereClause, IFilterExpression orderByClause, int top, int skip)
        {
            // Negative top or skip values are clamped to 0 by the setters; for example, top -3
            // with skip 5 gives Top 0 and Skip 5.
            return new QueryOptions(selectExpression, whereClause, orderByClause, top, skip);
        }

        #endregion
    }

    /// <summary>
    /// Query Options
    /// </summary>
    class QueryOptions : IQueryOptions
    {
        #region Private Members

        /// <summary>
        /// The three clauses start as null. A null clause is kept as null, which is the same value
        /// FilterBuilder.FindAll yields.
        /// </summary>
        private IFilterExpression _whereClause = null;
        private IFilterExpression _orderByClause = null;
        private IFilterExpression _selectClause = null;
        /// <summary>
        /// Top and Skip start at 0 and never go below it, because both setters clamp negative
        /// values.
        /// </summary>
        private int _top = 0;
        private int _skip = 0;

        #endregion

        #region Public Properties

        /// <summary>
        /// Where
        /// </summary>
        public IFilterExpression Where
        {
            get { return _whereClause; }
            set { _whereClause = value; }
        }

        /// <summary>
        /// OrderBy
        /// </summary>
        public IFilterExpression OrderBy
        {
            get { return _orderByClause; }
            set { _orderByClause = value; }
        }

        /// <summary>
        /// Select
        /// </summary>
        public IFilterExpression Select
        {
            get { return _selectClause; }
            set { _selectClause = value; }
        }

        /// <summary>
        /// Return the top n records
        /// </summary>
        public int Top
        {
            get { return _top; }
            set
            {
                // Any negative request, such as -10, is stored as 0 instead of being rejected, so
                // Top is never negative.
                if (value < 0)
                {
                    _top = 0;
                    return;
                }
                // Zero and positive values are stored as given, with no upper bound.
                _top = value;
            }
        }

        /// <summary>
        /// Skip first n records
        /// </summary>
        public int Skip
        {
            get { return _skip; }
            set
            {
                // Skip follows the same clamping as Top: setting Skip to -1 stores 0.
                if (value < 0)
                {
                    _skip = 0;
                    return;
                }
                _skip = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public QueryOptions()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="queryOptions">ICloudQuery</param>
        public QueryOptions(IQueryOptions queryOptions)
            : this(queryOptions.Select, queryOptions.Where, queryOptions.OrderBy, queryOptions.Top, queryOptions.Skip)
        {
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// /// <param name="whereClause">whereClause</param>
        /// <param name="orderByClause">orderByClause</param>
        /// <param name="selectClause">selectClause</param>
        public QueryOptions(IFilterExpression selectExpression, IFilterExpression whereExpression, IFilterExpression orderByExpression)
            : this(selectExpression, whereExpression, orderByExpression, 0, 0)
        {
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="whereClause">whereClause</param>
        /// <param name="orderByClause">orderByClause</param>
        /// <param name="selectClause">selectClause</param>
        public QueryOptions(IFilterExpression selectExpression, IFilterExpression whereClause, IFilterExpression orderByClause, int top, int skip)
        {
            // Values are assigned through the properties rather than the fields, so Top and Skip
            // pass through the clamping setters. The copy constructor and the three-clause
            // constructor both end up here, so they clamp as well.
            Select = selectExpression;
            Where = whereClause;
            OrderBy = orderByClause;
            Top = top;
            Skip = skip;
        }

        #endregion
    }
}
