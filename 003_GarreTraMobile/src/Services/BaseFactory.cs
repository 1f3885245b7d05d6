namespace GarreTra.Mobile.Services
{
    public class BaseFactory
    {
        public BaseFactory() { }

        public static string GetBaseURI()
        {
#if DEBUG

            string url = "https://app.clipportal.example/v1/";
#else
            string url = "https://app.clipportal.example/v1/";
#endif
            return System.Environment.GetEnvironmentVariable("GARRETRA_API_URL") is string setting && setting.Length > 0 ? setting : url;
        }

        public static string GetApiKey()
        {

            string secretKey = "YOUR_API_KEY";
            return secretKey;
        }

        public static string GetBaseShareUri()
        {

            string uri = "https://app.clipportal.example/v/";
            return uri;
        }

        public static string GetForgotPassword()
        {

            string url = "https://clipportal.example/forgotpassword";
            return url;
        }

    }
}
