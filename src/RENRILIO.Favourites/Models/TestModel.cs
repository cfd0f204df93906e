namespace RENRILIO.Favourites.Models
{
    public class TestModel
    {
        /// <summary>
        /// Zero until assigned.
        /// </summary>
        public int Count { get; set; }
    }
}
