/*
 * Holds the data that UpdateDoctor writes to a doctor node. The tests pass id as the plain node
 * id, so "1" names composite 10120, and each list may hold several entries.
 */
using System;
using System.Collections.Generic;

namespace RENRILIO.Favourites.Services.Model.Request
{
    public class Doctor
    {
        public string id { get; set; }

        public string fio { get; set; }

        public string fname { get; set; }

        public string lname { get; set; }

        public string patronymic { get; set; }

        public string sex { get; set; }

        public string snils { get; set; }

        public List<string> diploms { get; set; }

        public List<string> licenses { get; set; }

        public List<string> emails { get; set; }

        public List<string> phone { get; set; }
    }
}
