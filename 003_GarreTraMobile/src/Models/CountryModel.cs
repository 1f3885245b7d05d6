/*
 * Country record with no JSON attributes, so Newtonsoft matches keys to these property names,
 * ignoring case when reading.
 */
namespace GarreTra.Mobile.Models
{
    public class CountryModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Picture { get; set; }

        public string Description { get; set; }

        public string SocialHandle { get; set; }

        public bool Disabled { get; set; }

        public bool Hidden { get; set; }
    }
}
