/*
 * Data holder for MongoDB storage through BSON attributes: each stored property becomes an element
 * and is left out of the document when null.
 */
using Newtonsoft.Json;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;

namespace RENRILIO.Favourites.Models
{
    public class Mutation
    {
        [BsonElement]
        [BsonIgnoreIfNull]
        public string id { get; set; }

        [BsonElement]
        [BsonIgnoreIfNull]
        public string reference { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string code { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string idgene { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string gene { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string allele1 { get; set; }
        
        [BsonElement]
        [BsonIgnoreIfNull]
        public string allele2 { get; set; }

        /// <summary>
        /// As a HashSet, alleles keeps each value once, so adding a repeated string has no effect.
        /// </summary>
        [BsonElement]
        [BsonIgnoreIfNull]
        public HashSet<string> alleles { get; set; }

        /// <summary>
        /// Excluded from both BSON and Newtonsoft JSON, newentry exists only in memory, and it
        /// starts as false rather than null.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public bool? newentry { get; set; } = false;
    }
}
