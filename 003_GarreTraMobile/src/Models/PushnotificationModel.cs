using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// Name and value pair, plus a set of action names to compare against incoming push text with
    /// ordinal string equality.
    /// </summary>
    public class ActionParameterModel
    {
        public string ParameterName { get; set; }
        public string Value { get; set; }
    }
    public static class PushNotificationActions
    {
        public static string VIDEO = "VIDEO";
        public static string PROFILE = "PROFILE";
        public static string HOME = "HOME";
        public static string WINNERS = "WINNERS";
        public static string APPROVAL = "APPROVAL";
    }
}
