using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Catel;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Valsalor.InfoSys;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics;

public static class RpcExtensions
{
    /// <summary>
    /// Dispatches a gRPC call which returns <see cref="Empty"/> via TryRequestAsync&lt;TClient, TArg, TRes&gt;.
    /// </summary>
    public static async Task<bool> TryRequestAsync<TClient>(this TClient client,
        Expression<Func<TClient, Func<Empty, CallOptions, AsyncUnaryCall<Empty>>>> methodSelector,
        IInfoSys? infoSys = null,
        string? requestMessage = null,
        string? successMessage = null)
        where TClient : ClientBase<TClient>
    {
        return (await TryRequestAsync<TClient, Empty, Empty>(client, methodSelector, new Empty(), new Empty(), infoSys,
            requestMessage, successMessage)).success;
    }

    /// <summary>
    /// Dispatches a gRPC call via TryRequestAsync&lt;TRes&gt; parsed from a lambda expression representing a method selector.
    /// </summary>
    /// <param name="methodSelector">A lambda of the form <c>client =&gt; client.MyFancyGrpcMethod</c>.</param>
    /// <param name="parameter">The parameter given to the gRPC method</param>
    /// <param name="defaultResult">The result returned if the call was not successful</param>
    /// <param name="infoSys">The application's logging and messaging infrastructure</param>
    /// <param name="requestMessage">The message printed when the request is dispatched</param>
    /// <param name="successMessage">The message printed when the request is completed successfully</param>
    /// <typeparam name="TClient">The client type</typeparam>
    /// <typeparam name="TArg">The parameter type</typeparam>
    /// <typeparam name="TRes">The result type</typeparam>
    /// <returns>A tuple containing if the request was successful along with the result, or the default result
    /// if the call did not complete successfully.</returns>
    /// <exception cref="ArgumentException">If <paramref name="methodSelector"/> is not a valid lambda expression
    /// representing a method selector.</exception>
    public static async Task<(bool success, TRes result)> TryRequestAsync<TClient, TArg, TRes>(this TClient client,
        Expression<Func<TClient, Func<TArg, CallOptions, AsyncUnaryCall<TRes>>>> methodSelector,
        TArg parameter,
        TRes defaultResult,
        IInfoSys? infoSys = null,
        string? requestMessage = null,
        string? successMessage = null)
        where TClient : ClientBase<TClient>
        where TArg : IMessage
        where TRes : IMessage
    {
        // A method-group lambda such as client => client.Foo arrives as a Convert whose operand is
        // a call on a constant MethodInfo. Any other lambda shape is rejected by these checks.
        if (methodSelector.Body is not UnaryExpression unaryExpression)
            throw new ArgumentException(
                $"{nameof(methodSelector)} must be of type UnaryExpression but is {methodSelector.Body.GetType().Name}",
                nameof(methodSelector));

        if (unaryExpression.Operand is not MethodCallExpression methodCallExpression)
            throw new ArgumentException(
                $"{nameof(methodSelector)}.{nameof(unaryExpression.Operand)} must be of type MethodCallExpression but is {unaryExpression.Operand.GetType().Name}",
                nameof(methodSelector));

        if (methodCallExpression.Object is not ConstantExpression constantExpression)
            throw new ArgumentException(
                $"{nameof(methodSelector)}.{nameof(unaryExpression.Operand)}.{nameof(methodCallExpression.Object)} must be of type ConstantExpression but is {methodCallExpression.Object?.GetType().Name ?? "null"}",
                nameof(methodSelector));

        if (constantExpression.Value is not MethodInfo methodInfo)
            throw new ArgumentException(
                $"{nameof(methodSelector)}.{nameof(unaryExpression.Operand)}.{nameof(methodCallExpression.Object)}.{nameof(constantExpression.Value)} must be of type MethodInfo but is {constantExpression.Value?.GetType().Name ?? "null"}",
                nameof(methodSelector));
        
        // Only the name is kept. The overload is looked up again below so that the (TArg,
        // CallOptions) overload is the one invoked, whatever overload the selector named.
        var methodName = methodInfo.Name;
        
        var cacheKey   = (type: typeof(TClient), methodName);
        // The cache is keyed per client type and method name. A failed lookup is cached as null,
        // so a wrong name throws on every call without being looked up again.
        var rpcMethod = MethodInfoCache.GetOrAdd(cacheKey, key => key.type.GetMethod(key.methodName,
            BindingFlags.Public | BindingFlags.Instance, [typeof(TArg), typeof(CallOptions)]));

        if (rpcMethod is null)
            throw new ArgumentException($"Cannot find a matching method named {methodName} on type {typeof(TClient).Name}.",
                nameof(methodSelector));

        // The call is passed as a delegate so that exceptions raised while invoking it are caught
        // and reported by the overload below, not thrown to the caller.
        var (success, result) = await TryRequestAsync<TRes>(Request, infoSys, requestMessage, successMessage);

        // On failure the caller's defaultResult replaces the null default from the inner call.
        if (!success)
            (success, result) = (false, defaultResult);
        
        return (success, result);

        AsyncUnaryCall<TRes>? Request()
        {
            // Fresh call options are built for each call, so every request gets its own timeout
            // starting just before it is invoked.
            var argument = new object?[] { parameter, GetTimeoutCallOptions() };
            // Reflection wraps exceptions thrown by the method in TargetInvocationException, so
            // they reach the general catch, not the RpcException handlers.
            return rpcMethod.Invoke(client, argument) as AsyncUnaryCall<TRes>;
        }
    }

    /// <summary>
    /// Executes a gRPC request with a timeout parameter. 
    /// </summary>
    /// <param name="infoSys">The application's logging and messaging infrastructure</param>
    /// <param name="requestMessage">The message printed when the request is dispatched</param>
    /// <param name="successMessage">The message printed when the request is completed successfully</param>
    /// <typeparam name="TRes">The result type</typeparam>
    /// <returns>A tuple containing if the request was successful along with the result.</returns>
    public static async Task<(bool success, TRes? result)> TryRequestAsync<TRes>(Func<AsyncUnaryCall<TRes>?> request, IInfoSys? infoSys = null,
        string? requestMessage = null, string? successMessage = null)
    {
        try
        {
            // The request message is printed without ending the line, so the success or failure
            // text finishes the same line.
            if (!string.IsNullOrEmpty(requestMessage))
                infoSys?.Print($"{requestMessage} ", false);

            var call   = request.Invoke();
            var result = await call;

            // This prints even when no success message is given, so the line opened by the request
            // message is ended.
            infoSys?.Print(successMessage ?? "");
            return (true, result);
        }
        catch (RpcException e) when (e.StatusCode is StatusCode.Cancelled || e.Find<TimeoutException>() is not null)
        {
            infoSys?.Print("Request timed out.");
            return (false, default);
        }
        catch (RpcException e)
        {
            infoSys?.Print($"Request failed: {e.Status.Detail}");
            return (false, default);
        }
        catch (Exception e)
        {
            infoSys?.PrintEx(e, $"Request failed: {e.Message}", JF_ErrHandler_cls.Appl_ErrMsg_Enum.AllTypes);
            return (false, default);
        }
    }

    /// <summary>
    /// Gets the default call options containing a timeout.
    /// </summary>
    /// <param name="timeout">Optional: the timeout of the call</param>
    /// <returns>The call options.</returns>
    public static CallOptions GetTimeoutCallOptions(TimeSpan? timeout = null)
    {
        // The default is DefaultResultTimeout, 4 seconds.
        timeout ??= DefaultResultTimeout;
        // A token rather than a gRPC deadline is used. Expiry therefore gives
        // StatusCode.Cancelled, which is the status the timeout catch in TryRequestAsync expects.
        var tokenSource = new CancellationTokenSource(timeout.Value);
        var token       = tokenSource.Token;

        return new CallOptions(deadline: null, cancellationToken: token);
    }

    public static TimeSpan DefaultConnectionTimeout => TimeSpan.FromSeconds(6);
    public static TimeSpan DefaultResultTimeout     => TimeSpan.FromSeconds(4);
    /// <summary>
    /// Values are nullable so that failed lookups are cached as well.
    /// </summary>
    private static readonly ConcurrentDictionary<(System.Type type, string methodName), MethodInfo?> MethodInfoCache = new();
}
