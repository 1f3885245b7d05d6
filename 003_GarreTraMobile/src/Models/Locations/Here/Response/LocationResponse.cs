namespace GarreTra.Mobile.Models.Locations.Here.Response
{
    /// <summary>
    /// Holds the namespace that SearchLocation imports; the search itself goes through PlacesSearch.
    /// </summary>
    internal static class LocationResponse
    {
    }
}
