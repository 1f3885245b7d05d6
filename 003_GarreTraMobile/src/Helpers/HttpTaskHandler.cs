/*
 * Runs an asynchronous call and turns any failure into an ExceptionResponse instead of letting it
 * escape. Process runs the delegate on the thread pool, reports each failure to App Center Crashes
 * and maps the exception through HandleException. It then adjusts the response with the
 * ExceptionPolicy registered for that exact exception type, which may hide the alert, change the
 * button or retry after a delay. Policies are added with SetPolicy before Process is called and
 * are kept for the life of the instance.
 */
using AsyncAwaitBestPractices.MVVM;
using Microsoft.AppCenter.Crashes;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using GarreTra.Mobile.Resources;

namespace GarreTra.Mobile.Helpers
{
    public class HttpTaskHandler
    {
        List<ExceptionPolicy> Policies = new List<ExceptionPolicy>();
        INavigationService navigationService;
        IPageDialogService pageDialogService;


        /// <summary>
        /// Returns the same instance so that policies can be chained. A second policy for the same
        /// type has no effect, because GetPolicy takes the first match.
        /// </summary>
        public HttpTaskHandler SetPolicy(ExceptionPolicy policy)
        {
            Policies.Add(policy);
            return this;
        }

        public ExceptionResponse HandleException(Exception exception, AsyncCommand command)
        {
            // Cases are tested from top to bottom, and a type pattern also matches subclasses, so
            // a FileNotFoundException, for example, gets the IOException response. The retry cases
            // hand the caller's command back as the action.
            switch (exception)
            {
                case JsonException _:
                    return new ExceptionResponse(AppResources.JsonException,false);

                case TimeoutException _:
                    return new ExceptionResponse(AppResources.TimeoutException, true,"logo.png",AppResources.retry,command);
              
                case TaskCanceledException _:
                    return new ExceptionResponse(AppResources.TaskCancelledException, true,"logo.png",AppResources.retry,command);
          
                case HttpRequestException _:
                    return new ExceptionResponse(AppResources.HttpRequestException, false);
             
                case SocketException _:
                    return new ExceptionResponse(AppResources.SocketException, false);
            
                case IOException _:
                    return new ExceptionResponse(AppResources.IOException, true,"logo.png",AppResources.retry,command);
              
                case InternetException _:
                    return new ExceptionResponse(AppResources.NoInternet, true,"logo.png",AppResources.retry,command);

                case HTTPAuthenticationException _:
                    return new ExceptionResponse(AppResources.UnAuthorized, true, icon: "logo.png", actionText: AppResources.LoginNow,command: command);
                  

                default:
                    return new ExceptionResponse(AppResources.Unknown,false);
            }
        }

        public Task<Tuple<TResult, ExceptionResponse>> Process<TResult>(Func<Task<TResult>> task) => Process<TResult>(task, null);
       
        public Task<Tuple<TResult, ExceptionResponse>> Process<TResult>(Func<Task<TResult>> task, AsyncCommand command) => Process<TResult>(task, command, 0);

        async Task<Tuple<TResult, ExceptionResponse>> Process<TResult>(Func<Task<TResult>> task, AsyncCommand command, int tryCount)
        {
            try
            {
                // Task.Run unwraps the task that the delegate returns, so its result or its
                // exception arrives here.
                TResult baseModel = await Task.Run(task);
                return new Tuple<TResult, ExceptionResponse>(baseModel, null);
            }
            catch (Exception ex)
            {
                // This runs on every failed attempt, retries included.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "task", task?.Method?.Name }, { "command", command?.GetType()?.Name } });
                var ret = HandleException(ex, command);
                var policy = ExceptionPolicy.GetPolicy(ex, Policies);
                if (policy != null)
                {
                    // When ShowAlert is false the response becomes null, so the caller gets a
                    // default result and no message.
                    if (!policy.ShowAlert)
                        ret = null;
                    else
                        ret.HasAction = policy.ShowAlertButton;

                    switch (policy.RetryAction)
                    {
                        case RetryAction.Delayed_Retry:

                            // tryCount starts at 0, so RetryCount 2 allows up to three attempts:
                            // 0<2 and 1<2 both retry, then 2<2 stops and the response for the last
                            // failure is returned.
                            if (tryCount < policy.RetryCount)
                            {
                                await Task.Delay(Convert.ToInt32(policy.RetryDelay.TotalMilliseconds));
                                return await Process(task, command, ++tryCount);
                            }
                            break;

                        case RetryAction.No_Retry:
                            break;
                    }
                }
                return new Tuple<TResult, ExceptionResponse>(default, ret);
            }
        }
    }
}
