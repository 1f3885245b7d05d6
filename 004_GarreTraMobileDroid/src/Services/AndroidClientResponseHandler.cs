/*
 * Wraps the native Android HTTP handler and turns Java exceptions raised during a send into their
 * .NET counterparts, so callers can catch SocketException, IOException, TimeoutException or
 * Exception without Java types.
 */
using Java.IO;
using Java.Util.Concurrent;
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;


namespace GarreTra.Mobile.Droid.Services
{
    public class AndroidClientResponseHandler : Xamarin.Android.Net.AndroidClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
           CancellationToken cancellationToken)
        {
            try
            {
                // ConfigureAwait(false) stops the continuation from resuming on the caller's
                // context.
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (Java.Net.SocketException)
            {
                // The Java message is not carried over, so the new SocketException keeps its
                // default error.
                throw new SocketException();
            }
            catch (IOException ioException)
            {
                throw new System.IO.IOException(ioException.Message, ioException.InnerException);
            }
            catch (Java.Util.Concurrent.TimeoutException timeoutException)
            {
                throw new System.TimeoutException(timeoutException.Message, timeoutException.InnerException);
            }
            catch (Java.Lang.Exception ex)
            {
                // Any other Java exception becomes a plain Exception.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
