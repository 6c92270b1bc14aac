/*
 * Plain data shapes: an entry whose fields besides id are nullable, so a missing value stays null
 * rather than 0 or false, and a response pairing a status flag with one entry.
 */
namespace AldaTix
{
    public class TimeEntryModel
    {
        public int id { get; set; }
        public int? userId { get; set; }
        public bool? isOut { get; set; }
        public int? uts { get; set; }
        public int? ts { get; set; }
        public int? mts { get; set; }
        public bool? flag { get; set; } 
        public bool? disabled { get; set; }
    }

    public class SingleTimeEntryResponse
    {
        public bool status { get; set; }
        public TimeEntryModel data { get; set; }
    }
}
