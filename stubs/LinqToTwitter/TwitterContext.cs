// Stand-in for LinqToTwitter's TwitterContext and the Twitter API's user timeline, which these
// machines cannot reach. Each account's timeline is a JSON file <ScreenName>.json (an array of
// statuses) in DataFolder. A query's where clause gives the request's parameters, the timeline is
// answered as the service answers it, and then the where clause itself is applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace LinqToTwitter
{
    public class TwitterContext
    {
        private const int RateLimit = 900;
        private static readonly TimeSpan RateWindow = TimeSpan.FromMinutes(15);
        private static readonly object RateLock = new object();
        private static DateTime windowStart = DateTime.MinValue;
        private static int queries;

        /// <summary>
        /// Where the timelines lie: a folder named twitter beside the program, unless set elsewhere.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "twitter");

        /// <summary>
        /// Nothing checks the authorizer's credentials.
        /// </summary>
        public TwitterContext(SingleUserAuthorizer authorizer)
        {
        }

        public IQueryable<Status> Status
        {
            get { return new StatusQuery(null); }
        }

        /// <summary>
        /// Queries left in the current 15-minute window.
        /// </summary>
        public int RateLimitRemaining
        {
            get
            {
                lock (RateLock)
                    return DateTime.Now - windowStart >= RateWindow ? RateLimit : RateLimit - queries;
            }
        }

        private static void CountQuery()
        {
            lock (RateLock)
            {
                if (DateTime.Now - windowStart >= RateWindow)
                {
                    windowStart = DateTime.Now;
                    queries = 0;
                }
                if (queries == RateLimit)
                    throw new InvalidOperationException("Rate limit exceeded.");
                queries++;
            }
        }

        /// <summary>
        /// The user timeline as the service answers it: newest first, none above MaxID, retweets
        /// left out unless asked for, at most Count (200 at most).
        /// </summary>
        private static List<Status> UserTimeline(Status request)
        {
            string file = Path.Combine(DataFolder, request.ScreenName + ".json");
            if (!File.Exists(file))
                throw new InvalidOperationException("Sorry, that page does not exist: " + request.ScreenName);
            List<Status> timeline = JsonSerializer.Deserialize<List<Status>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // The service sends 20 statuses when no count is asked for.
            int count = request.Count == 0 ? 20 : Math.Min(request.Count, 200);
            return timeline.OrderByDescending(s => s.StatusID)
                .Where(s => request.MaxID == 0 || s.StatusID <= request.MaxID)
                .Where(s => request.IncludeRetweets || s.FullText == null || !s.FullText.StartsWith("RT @"))
                .Take(count)
                .ToList();
        }

        /// <summary>
        /// Reads the request's parameters from a where clause: members compared with == and
        /// members used as flags.
        /// </summary>
        private static void ReadParameters(Expression e, Status request, List<PropertyInfo> given)
        {
            if (e.NodeType == ExpressionType.AndAlso)
            {
                ReadParameters(((BinaryExpression)e).Left, request, given);
                ReadParameters(((BinaryExpression)e).Right, request, given);
            }
            else if (e.NodeType == ExpressionType.Equal)
            {
                BinaryExpression b = (BinaryExpression)e;
                PropertyInfo member = MemberOf(b.Left);
                Expression other = b.Right;
                if (member == null)
                {
                    member = MemberOf(b.Right);
                    other = b.Left;
                }
                if (member == null || ParameterFinder.Uses(other))
                    return;
                object value = Expression.Lambda<Func<object>>(Expression.Convert(other, typeof(object))).Compile()();
                if (value != null)
                    value = member.PropertyType.IsEnum ? Enum.ToObject(member.PropertyType, value) : Convert.ChangeType(value, member.PropertyType);
                Set(member, value, request, given);
            }
            else
            {
                bool negated = e.NodeType == ExpressionType.Not;
                PropertyInfo flag = MemberOf(negated ? ((UnaryExpression)e).Operand : e);
                if (flag != null && flag.PropertyType == typeof(bool))
                    Set(flag, !negated, request, given);
            }
        }

        private static void Set(PropertyInfo member, object value, Status request, List<PropertyInfo> given)
        {
            member.SetValue(request, value);
            given.Add(member);
        }

        /// <summary>
        /// The Status property that the expression reads, through any conversion, or null.
        /// </summary>
        private static PropertyInfo MemberOf(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert)
                e = ((UnaryExpression)e).Operand;
            MemberExpression m = e as MemberExpression;
            return m != null && m.Expression is ParameterExpression ? m.Member as PropertyInfo : null;
        }

        private class ParameterFinder : ExpressionVisitor
        {
            private bool found;

            public static bool Uses(Expression e)
            {
                ParameterFinder finder = new ParameterFinder();
                finder.Visit(e);
                return finder.found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                found = true;
                return node;
            }
        }

        /// <summary>
        /// Puts the answered statuses in place of the query's source, so that the rest of the
        /// query runs over them.
        /// </summary>
        private class SourceReplacer : ExpressionVisitor
        {
            private readonly IQueryable<Status> answer;

            public SourceReplacer(IQueryable<Status> answer)
            {
                this.answer = answer;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                return node.Value is StatusQuery ? Expression.Constant(answer, typeof(IQueryable<Status>)) : node;
            }
        }

        private class StatusQuery : IOrderedQueryable<Status>, IQueryProvider
        {
            private readonly Expression expression;

            public StatusQuery(Expression expression)
            {
                this.expression = expression ?? Expression.Constant(this);
            }

            public Type ElementType
            {
                get { return typeof(Status); }
            }

            public Expression Expression
            {
                get { return expression; }
            }

            public IQueryProvider Provider
            {
                get { return this; }
            }

            public IQueryable CreateQuery(Expression e)
            {
                return new StatusQuery(e);
            }

            public IQueryable<TElement> CreateQuery<TElement>(Expression e)
            {
                return (IQueryable<TElement>)new StatusQuery(e);
            }

            public object Execute(Expression e)
            {
                return Execute<object>(e);
            }

            public TResult Execute<TResult>(Expression e)
            {
                IQueryable<Status> answer = Answer(e);
                return answer.Provider.Execute<TResult>(new SourceReplacer(answer).Visit(e));
            }

            public IEnumerator<Status> GetEnumerator()
            {
                return Execute<IEnumerable<Status>>(expression).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Sends the request that the query's where clauses describe, and gives each answered
            /// status the request's parameters.
            /// </summary>
            private static IQueryable<Status> Answer(Expression e)
            {
                Status request = new Status();
                List<PropertyInfo> given = new List<PropertyInfo>();
                for (MethodCallExpression call = e as MethodCallExpression; call != null; call = call.Arguments[0] as MethodCallExpression)
                {
                    if (call.Method.Name == "Where")
                        ReadParameters(((LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand).Body, request, given);
                }
                CountQuery();
                List<Status> timeline = UserTimeline(request);
                foreach (Status status in timeline)
                {
                    foreach (PropertyInfo member in given)
                        member.SetValue(status, member.GetValue(request));
                }
                return timeline.AsQueryable();
            }
        }
    }
}
