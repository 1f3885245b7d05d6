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

            return "YOUR_API_KEY";
        }

        public static string GetBaseShareUri()
        {

            return "https://app.clipportal.example/v/";
        }

        public static string GetForgotPassword()
        {

            return "https://clipportal.example/forgotpassword";
        }

    }
}
