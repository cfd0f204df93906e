/*
 * Document model for a MongoDB collection, with id as the document key. Most properties carry
 * BsonIgnoreIfNull, so null values are left out of stored documents. keyid and actualproto are
 * stored but hidden from Newtonsoft JSON output. Collection properties start empty, and labparams
 * also turns any null, read or assigned, into an empty list.
 */
using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;

namespace RENRILIO.Favourites.Models
{
    public class Patient
    {
        /// <summary>
        /// BsonId maps this to the _id element, so each value must be unique within the collection.
        /// </summary>
        [BsonId]
        public string id { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string name { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string email { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string miscode { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string misid { get; set; }

        /// <summary>
        /// Without BsonIgnoreIfNull, a null keyid is stored as an explicit null element.
        /// </summary>
        [BsonElement]
        [JsonIgnore]
        public string keyid { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string fio { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string firstname { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string lastname { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string patronymic { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string policy_serial { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string policy_num { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public Dictionary<string, string> medcard_num { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public Dictionary<string, List<string>> categories { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string main_address { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public Dictionary<string,string> addresses { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string snils { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string phone { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string passport { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string key { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public long? birthdate { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string sex { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public double? growth { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public double? weight { get; set; }
        
        /// <summary>
        /// A non-nullable bool is never null, so BsonIgnoreIfNull never omits it; pregnancy,
        /// lactation, driving and alcohol are always stored, as false when unset.
        /// </summary>
        [BsonElement]
        [BsonIgnoreIfNull]
        public bool pregnancy { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public int? gestation { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public int? trimester { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public bool lactation { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public bool driving { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public bool alcohol { get; set; }

        /// <summary>
        /// Backing field for labparams; it is null only before the first get or set.
        /// </summary>
        private List<string> _labparams;
        /// <summary>
        /// The getter never yields null, so an empty array is stored instead of the element being
        /// omitted.
        /// </summary>
        [BsonElement]
        [BsonIgnoreIfNull]
        public List<string> labparams {
            get
            {
                // Creating the list on first read lets callers add items without a null check.
                if (_labparams == null)
                    _labparams = new();
                return _labparams;
            }
            set
            {
                // Assigning null stores a fresh empty list.
                if (value == null)
                    _labparams = new();
                else
                    _labparams = value;
            }
        }

        #region visit data

        [BsonElement]
        [BsonIgnoreIfNull]
        public bool genpassport_exist { get; set; }

        /// <summary>
        /// Starts empty, but unlike labparams a later null assignment is kept, and the element is
        /// then omitted.
        /// </summary>
        [BsonElement]
        [BsonIgnoreIfNull]
        public List<Concept> disease { get; set; } = new();

        [BsonElement]
        [BsonIgnoreIfNull]
        public List<Concept> co_disease { get; set; } = new();
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public List<Concept> allergy { get; set; } = new();

        /// <summary>
        /// Each key maps to a set, so repeated values under one key collapse to one.
        /// </summary>
        [BsonElement]
        [JsonIgnore]
        public Dictionary<string, HashSet<string>> actualproto { get; set; } = new();

        [BsonElement]
        [BsonIgnoreIfNull]
        public List<Mutation> mutations { get; set; } = new();
        #endregion
    }
}
