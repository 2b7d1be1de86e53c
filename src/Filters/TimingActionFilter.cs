/*
 * Times each Web API action and logs how long it took. A Stopwatch is started in the executing
 * hook and stored in the request's Properties under Key. The executed hook fetches it, stops it
 * and writes controller, action and elapsed milliseconds to Debug.Print and LogHelper.LogTiming.
 * Actions or controllers marked with NoLogAttribute get no Stopwatch and so are not logged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace syvitia.Filters
{
    public class TimingActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// The request property key that carries the Stopwatch from the executing hook to the
        /// executed hook of the same request.
        /// </summary>
        private const string Key = "__action_duration__";

        public override Task OnActionExecutingAsync(
          HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            // Log only when a custom attribute is not applied
            if (SkipLogging(actionContext))
                return base.OnActionExecutingAsync(actionContext, cancellationToken);

            // The Stopwatch starts after it is stored, just before the action proceeds, so the
            // elapsed time covers the action and the later filters.
            var sw = new Stopwatch();
            actionContext.Request.Properties[Key] = sw;
            sw.Start();
            return base.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        public override Task OnActionExecutedAsync(
          HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            // A missing key means SkipLogging chose to skip this request, so the response passes
            // through untimed.
            if (!actionExecutedContext.Request.Properties.ContainsKey(Key))
                return base.OnActionExecutedAsync(
                  actionExecutedContext, cancellationToken);

            // The as cast makes any non-Stopwatch value stored under Key end up as null and be
            // ignored.
            var stopWatch = actionExecutedContext.Request.Properties[Key] as Stopwatch;
            if (stopWatch != null)
            {
                stopWatch.Stop();

                string actionName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
                string controller = actionExecutedContext.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName;

                // This produces text such as "controller：【Order】 - action：【Create】 take: 12.5 ms".
                string log = string.Format("controller：【{0}】 - action：【{1}】 take: {2} ms", controller, actionName, stopWatch.Elapsed.TotalMilliseconds);
                Debug.Print(log);

                #region Log

                Common.Define.LogHelper.LogTiming(GetType(), log);

                #endregion
            }
            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

        private static bool SkipLogging(HttpActionContext actionContext)
        {
            // Logging is skipped if either the action itself or its controller carries
            // NoLogAttribute.
            return actionContext.ActionDescriptor
              .GetCustomAttributes<NoLogAttribute>().Any() ||
              actionContext.ActionDescriptor.ControllerDescriptor
              .GetCustomAttributes<NoLogAttribute>().Any();
        }
    }

    /// <summary>
    /// A marker with no members, read only through GetCustomAttributes in SkipLogging.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method,
      Inherited = true)]
    public class NoLogAttribute : Attribute { }
}
