// Stand-in for SqlSugar (not served here): fluent queries, evaluated in memory over the table rows with SQL Server-like semantics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> AS(string tableName);
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression);
        /// <summary>Applied after the ordering.</summary>
        ISugarQueryable<T> Take(int num);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
        ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new();
        bool Any();
        int Count();
        /// <summary>First row, or null when there is none.</summary>
        T First();
        /// <summary>First matching row, or null when nothing matches.</summary>
        T First(Expression<Func<T, bool>> expression);
        /// <summary>Never null.</summary>
        List<T> ToList();
    }

    public interface ISugarQueryable<T, T2>
    {
        ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
    }

    /// <summary>
    /// Reads the rows of the table (narrowed in SQL only by plain key-like equalities), then filters, orders and takes in memory.
    /// The where-lambdas are rewritten to behave like the SQL the real library would send: see SqlLambda.
    /// </summary>
    internal sealed class SugarQueryable<T> : ISugarQueryable<T>
    {
        private readonly SqlSugarScope _scope;
        private readonly Func<List<T>> _source; // null: the rows of the table
        private readonly List<Expression<Func<T, bool>>> _wheres = new List<Expression<Func<T, bool>>>();
        private readonly List<KeyValuePair<Func<T, object>, bool>> _orders = new List<KeyValuePair<Func<T, object>, bool>>();
        private string _table;
        private int? _take;

        public SugarQueryable(SqlSugarScope scope, Func<List<T>> source)
        {
            _scope = scope;
            _source = source;
        }

        internal SqlSugarScope Scope => _scope;

        public ISugarQueryable<T> AS(string tableName)
        {
            _table = tableName;
            return this;
        }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            _wheres.Add(expression);
            return this;
        }

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            // Order keys are compiled as written, without the SqlLambda rewrite that the
            // where-lambdas get. They are applied in memory through SqlComparer after the rows are
            // read, whereas SqlSugar puts them into an ORDER BY clause.
            _orders.Add(new KeyValuePair<Func<T, object>, bool>(expression.Compile(), type == OrderByType.Desc));
            return this;
        }

        public ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression) => OrderBy(expression, OrderByType.Desc);

        public ISugarQueryable<T> Take(int num)
        {
            _take = num;
            return this;
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            var f = expression.Compile();
            // The selector runs as compiled .NET code over the rows once they have been read and
            // filtered, whereas SqlSugar turns it into the column list of the SQL it sends.
            // Nothing is read until Any, Count, First or ToList is called on the result.
            return new SugarQueryable<TResult>(_scope, () => ToList().Select(f).ToList());
        }

        public ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new() =>
            new SugarJoinQueryable<T, T2>(this, joinExpression);

        /// <summary>
        /// Any and Count both read every matching row and count them in memory; SqlSugar leaves the
        /// counting to the database.
        /// </summary>
        public bool Any() => ToList().Count > 0;

        public int Count() => ToList().Count;

        /// <summary>
        /// All matching rows are read and the first is kept; SqlSugar limits the query itself to
        /// one row.
        /// </summary>
        public T First() => ToList().FirstOrDefault();

        public T First(Expression<Func<T, bool>> expression) => Where(expression).First();

        public List<T> ToList()
        {
            var map = _source == null ? EntityMap.Get(typeof(T)) : null;
            var filters = _wheres.Select(w => SqlLambda.Where(w, map)).ToList();
            IEnumerable<T> rows = _source != null
                ? _source()
                : _scope.Run(db => SqlSugarScope.ReadRows<T>(db, map, _table ?? map.TableName, filters.SelectMany(f => f.Hints)))
                    .Select(r => r.Value);
            rows = rows.Where(r => filters.All(f => f.Predicate(r)));
            IOrderedEnumerable<T> ordered = null;
            foreach (var o in _orders)
            {
                if (ordered == null)
                    ordered = o.Value ? rows.OrderByDescending(o.Key, SqlComparer.Instance) : rows.OrderBy(o.Key, SqlComparer.Instance);
                else
                    ordered = o.Value ? ordered.ThenByDescending(o.Key, SqlComparer.Instance) : ordered.ThenBy(o.Key, SqlComparer.Instance);
            }
            if (ordered != null)
                rows = ordered;
            // The limit cuts the list only after every row has been read, filtered and sorted;
            // SqlSugar puts the limit into the SQL.
            if (_take.HasValue)
                rows = rows.Take(_take.Value);
            return rows.ToList();
        }
    }

    /// <summary>LEFT JOIN in memory: every left row with each matching right row, or with null when none matches.</summary>
    internal sealed class SugarJoinQueryable<T, T2> : ISugarQueryable<T, T2> where T2 : class, new()
    {
        private readonly SugarQueryable<T> _left;
        private readonly Expression<Func<T, T2, bool>> _on;
        private readonly List<Expression<Func<T, T2, bool>>> _wheres = new List<Expression<Func<T, T2, bool>>>();

        public SugarJoinQueryable(SugarQueryable<T> left, Expression<Func<T, T2, bool>> on)
        {
            _left = left;
            _on = on;
        }

        public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression)
        {
            _wheres.Add(expression);
            return this;
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression)
        {
            var f = expression.Compile();
            // Both Select overloads here project the joined pairs in memory, after Rows has built
            // them, rather than in SQL.
            return new SugarQueryable<TResult>(_left.Scope, () => Rows().Select(p => f(p.Key, p.Value)).ToList());
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            var f = expression.Compile();
            return new SugarQueryable<TResult>(_left.Scope, () => Rows().Select(p => f(p.Key)).ToList());
        }

        private List<KeyValuePair<T, T2>> Rows()
        {
            var left = _left.ToList();
            var map = EntityMap.Get(typeof(T2));
            // The right table is always read whole, with no where-hints, and each left row is
            // checked against every right row. The cost therefore grows with the product of the
            // two table sizes, where SqlSugar sends a single LEFT JOIN statement.
            var right = _left.Scope.Run(db => SqlSugarScope.ReadRows<T2>(db, map, map.TableName, null)).Select(r => r.Value).ToList();
            var on = SqlLambda.Compile(_on);
            var wheres = _wheres.Select(w => SqlLambda.Compile(w)).ToList();
            var pairs = new List<KeyValuePair<T, T2>>();
            foreach (var a in left)
            {
                int before = pairs.Count;
                foreach (var b in right.Where(b => on(a, b)))
                    pairs.Add(new KeyValuePair<T, T2>(a, b));
                if (pairs.Count == before)
                    pairs.Add(new KeyValuePair<T, T2>(a, null));
            }
            return pairs.Where(p => wheres.All(w => w(p.Key, p.Value))).ToList();
        }
    }

    /// <summary>An equality "column = value" that may narrow the rows already in SQL (Guid and integer columns only).</summary>
    internal sealed class WhereHint
    {
        public ColumnMap Column;
        public object Value;
    }

    internal sealed class CompiledWhere<T>
    {
        public Func<T, bool> Predicate;
        public List<WhereHint> Hints;
    }

    /// <summary>
    /// Rewrites a where-lambda so that running it in memory gives what SQL Server would:
    /// sub-expressions without a lambda parameter are evaluated once (like bound parameters);
    /// member access / method calls on a NULL column value give NULL/false instead of throwing;
    /// == and != (and Equals) compare strings case-insensitively ignoring trailing blanks, byte[] by content,
    /// and follow SQL NULL rules (column = NULL-value means IS NULL, column != NULL-value means IS NOT NULL,
    /// a NULL column compared with a value is false either way);
    /// string Contains/StartsWith/EndsWith are case-insensitive LIKE and false on NULL.
    /// </summary>
    internal static class SqlLambda
    {
        public static CompiledWhere<T> Where<T>(Expression<Func<T, bool>> expression, EntityMap map)
        {
            var body = new Evaluator().Visit(expression.Body);
            var hints = new List<WhereHint>();
            if (map != null)
                CollectHints(body, map, hints);
            var rewritten = new SqlSemantics().Visit(body);
            return new CompiledWhere<T> { Predicate = Expression.Lambda<Func<T, bool>>(rewritten, expression.Parameters).Compile(), Hints = hints };
        }

        public static TDelegate Compile<TDelegate>(Expression<TDelegate> expression) =>
            Expression.Lambda<TDelegate>(new SqlSemantics().Visit(new Evaluator().Visit(expression.Body)), expression.Parameters).Compile();

        internal static bool HasParameter(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private static void CollectHints(Expression e, EntityMap map, List<WhereHint> hints)
        {
            if (e.NodeType == ExpressionType.AndAlso)
            {
                var and = (BinaryExpression)e;
                CollectHints(and.Left, map, hints);
                CollectHints(and.Right, map, hints);
                return;
            }
            if (e.NodeType != ExpressionType.Equal)
                return;
            var b = (BinaryExpression)e;
            var member = StripConvert(b.Left) as MemberExpression;
            var constant = b.Right as ConstantExpression;
            if (member == null || constant == null)
            {
                member = StripConvert(b.Right) as MemberExpression;
                constant = b.Left as ConstantExpression;
            }
            if (member == null || constant?.Value == null || !(member.Expression is ParameterExpression))
                return;
            var column = map.ByProperty(member.Member.Name);
            if (column == null || column.IsJson)
                return;
            var t = Nullable.GetUnderlyingType(column.Type) ?? column.Type;
            if (t == typeof(Guid) || t.IsEnum || t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte))
                hints.Add(new WhereHint { Column = column, Value = DbValues.ToDb(constant.Value, false) });
        }

        private static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        /// <summary>Replaces every sub-expression that uses no lambda parameter by its value.</summary>
        private sealed class Evaluator : ExpressionVisitor
        {
            public override Expression Visit(Expression node)
            {
                if (node == null || node is ConstantExpression || node is ParameterExpression || node is LambdaExpression
                    || node.NodeType == ExpressionType.Quote || node.Type == typeof(void) || HasParameter(node))
                    return base.Visit(node);
                return Expression.Constant(Evaluate(node), node.Type);
            }

            private static object Evaluate(Expression e)
            {
                if (e is ConstantExpression c)
                    return c.Value;
                if (e is MemberExpression m && (m.Member is FieldInfo || m.Member is PropertyInfo))
                {
                    var target = m.Expression == null ? null : Evaluate(m.Expression);
                    if (m.Expression != null && target == null)
                        throw new NullReferenceException($"SqlSugar stand-in: '{m.Expression}' is null in a query expression.");
                    try
                    {
                        return m.Member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m.Member).GetValue(target);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        throw ex.InnerException;
                    }
                }
                return Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile(true)();
            }
        }

        private sealed class SqlSemantics : ExpressionVisitor
        {
            private static readonly MethodInfo EqMethod = typeof(SqlOps).GetMethod(nameof(SqlOps.Eq));
            private static readonly MethodInfo NeMethod = typeof(SqlOps).GetMethod(nameof(SqlOps.Ne));
            private static readonly MethodInfo LikeMethod = typeof(SqlOps).GetMethod(nameof(SqlOps.Like));

            protected override Expression VisitBinary(BinaryExpression node)
            {
                if (node.NodeType != ExpressionType.Equal && node.NodeType != ExpressionType.NotEqual)
                    return base.VisitBinary(node);
                return Compare(Visit(node.Left), Visit(node.Right), node.NodeType == ExpressionType.Equal);
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                var obj = Visit(node.Expression);
                return NullGuard(obj, node.Update(obj));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var obj = Visit(node.Object);
                var args = node.Arguments.Select(Visit).ToList();
                var m = node.Method;
                if (m.Name == nameof(Equals) && m.ReturnType == typeof(bool))
                {
                    if (obj != null && args.Count == 1)
                        return Compare(obj, args[0], true);
                    if (obj == null && args.Count == 2 && (m.DeclaringType == typeof(string) || m.DeclaringType == typeof(object)))
                        return Compare(args[0], args[1], true);
                }
                if (obj != null && obj.Type == typeof(string) && args.Count == 1 && args[0].Type == typeof(string)
                    && (m.Name == nameof(string.Contains) || m.Name == nameof(string.StartsWith) || m.Name == nameof(string.EndsWith)))
                    return Expression.Call(LikeMethod, obj, args[0], Expression.Constant(m.Name));
                return NullGuard(obj, node.Update(obj, args));
            }

            private static Expression Compare(Expression left, Expression right, bool equal) =>
                Expression.Call(equal ? EqMethod : NeMethod, Box(left), Box(right),
                    Expression.Constant(HasParameter(left)), Expression.Constant(HasParameter(right)));

            private static Expression Box(Expression e) => e.Type == typeof(object) ? e : Expression.Convert(e, typeof(object));

            /// <summary>obj == null ? default : access, for objects that come from a row (a column value or a left-joined row).</summary>
            private static Expression NullGuard(Expression obj, Expression access)
            {
                if (obj == null || obj.Type.IsValueType || access.Type == typeof(void) || !HasParameter(obj))
                    return access;
                return Expression.Condition(Expression.ReferenceEqual(obj, Expression.Constant(null, obj.Type)),
                    Expression.Default(access.Type), access);
            }
        }
    }

    /// <summary>Comparison helpers called by the rewritten lambdas.</summary>
    internal static class SqlOps
    {
        public static bool Eq(object a, object b, bool aIsColumn, bool bIsColumn)
        {
            if (a == null || b == null)
                return a == null && b == null && !(aIsColumn && bIsColumn);
            return Same(a, b);
        }

        public static bool Ne(object a, object b, bool aIsColumn, bool bIsColumn)
        {
            if (a == null && b == null)
                return false;
            if (a == null)
                return !aIsColumn;
            if (b == null)
                return !bIsColumn;
            return !Same(a, b);
        }

        public static bool Like(string value, string pattern, string kind)
        {
            if (value == null || pattern == null)
                return false;
            switch (kind)
            {
                case nameof(string.StartsWith): return value.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
                case nameof(string.EndsWith): return value.EndsWith(pattern, StringComparison.OrdinalIgnoreCase);
                default: return value.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        private static bool Same(object a, object b)
        {
            if (a is string sa && b is string sb)
                return string.Equals(sa.TrimEnd(' '), sb.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            if (a is byte[] x && b is byte[] y)
                return x.AsSpan().SequenceEqual(y);
            if (a.GetType() != b.GetType() && IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a) == Convert.ToDecimal(b);
            return a.Equals(b);
        }

        private static bool IsNumber(object v) => v is IConvertible && (v.GetType().IsPrimitive || v is decimal || v is Enum) && !(v is bool) && !(v is char);
    }

    /// <summary>ORDER BY: NULL first, strings case-insensitive ignoring trailing blanks, byte[] by bytes.</summary>
    internal sealed class SqlComparer : IComparer<object>
    {
        public static readonly SqlComparer Instance = new SqlComparer();

        public int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string sa && b is string sb)
                return string.Compare(sa.TrimEnd(' '), sb.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            if (a is byte[] x && b is byte[] y)
                return x.AsSpan().SequenceCompareTo(y);
            return Comparer<object>.Default.Compare(a, b);
        }
    }
}
