/*
 * Flat data holder of settable strings, one list and one nullable number, with no serialization
 * attributes or logic. Any serializer therefore uses the property names exactly as written,
 * including the mixed casing of PatientId, Type and the lowercase names.
 */
using System;
using System.Collections.Generic;

namespace RENRILIO.Favourites.Models
{
    public class MIS
    {
        public string PatientId { get; set; }

        public string userid { get; set; }

        public string username { get; set; }

        public string clinic { get; set; }

        public string clinicsCode { get; set; }

        public string clinicsName { get; set; }

        public string creator { get; set; }

        public string creatorsCode { get; set; }

        public string creatorsName { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// links is never initialized here, so it stays null until assigned.
        /// </summary>
        public List<string> links { get; set; }

        public string passport { get; set; }

        public string name { get; set; }

        public string id { get; set; }

        public string email { get; set; }

        public string code { get; set; }

        public string misid { get; set; }

        public string phone { get; set; }

        public string fio { get; set; }

        /// <summary>
        /// Being nullable, bdate can tell an absent value apart from zero.
        /// </summary>
        public long? bdate { get; set; }

        public string snils { get; set; }
    }
}
