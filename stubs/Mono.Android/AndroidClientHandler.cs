// Stand-in for Xamarin.Android.Net.AndroidClientHandler (the device's native HTTP stack): sends the
// request for real and fails the way a device does, with Java exceptions: connection refused as
// Java.Net.ConnectException, socket timeouts as Java.Net.SocketTimeoutException, an unknown host as
// Java.Net.UnknownHostException, any other IO failure as Java.IO.IOException.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException socket)
            {
                throw ToJava(socket, request);
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException)
            {
                throw new Java.IO.IOException(e.InnerException?.Message ?? e.Message, e);
            }
        }

        static Exception ToJava(SocketException socket, HttpRequestMessage request)
        {
            var target = $"{request.RequestUri?.Host}:{request.RequestUri?.Port}";
            switch (socket.SocketErrorCode)
            {
                case SocketError.ConnectionRefused:
                    return new Java.Net.ConnectException($"Failed to connect to {target}: ECONNREFUSED (Connection refused)", socket);
                case SocketError.TimedOut:
                    return new Java.Net.SocketTimeoutException($"failed to connect to {target} after timeout", socket);
                case SocketError.HostNotFound:
                case SocketError.NoData:
                case SocketError.TryAgain:
                    return new Java.Net.UnknownHostException($"Unable to resolve host \"{request.RequestUri?.Host}\"", socket);
                default:
                    return new Java.Net.SocketException(socket.Message, socket);
            }
        }
    }
}
