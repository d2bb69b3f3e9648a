using Microsoft.AspNetCore.Mvc;
using System.Runtime.Serialization.Json;

namespace LorreLin.Register
{
    /// <summary>
    /// A separate type from the nested AddressRequest classes. It has buildingReferenceNumber
    /// where they have addressId, so the types are not interchangeable.
    /// </summary>
    public class AddressRequest
    {
        public string postcode { get; set; }
        public string buildingNameNumber { get; set; }
        public string street { get; set; }
        public string town { get; set; }
        public string buildingReferenceNumber { get; set; }
        public string addressType { get; set; }
    }
}
