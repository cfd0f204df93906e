/*
 * Plain data holder with settable properties and no logic; level is unsigned, so negative values
 * cannot be stored.
 */
namespace RENRILIO.Favourites.Models
{
    public class Concept
    {
        public string key { get; set; }

        public string id { get; set; }

        public string fpid { get; set; }

        public string type { get; set; }

        public uint level { get; set; }

        public string name { get; set; }

        public string namesearch { get; set; }

        public int group { get; set; }

        public bool main { get; set; }
    }
}
