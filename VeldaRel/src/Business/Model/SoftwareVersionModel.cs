/*
 * Describes one software release: version strings, forced-update flag, notes, download URL and
 * name.
 */
namespace VeldaRel.Business.Model
{
    public class SoftwareVersionModel
    {
        public string Version { get; set; }

        public bool IsForceUpdate { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public string Name { get; set; }

        public string MinVersion { get; set; }
    }
}
