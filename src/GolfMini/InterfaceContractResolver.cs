/*
 * Makes Json.NET list properties from one fixed type for every contract, so serialized objects
 * expose only that type's members.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace GolfMini
{
    public class InterfaceContractResolver : DefaultContractResolver
    {
        private readonly Type _InterfaceType;

        public InterfaceContractResolver(Type InterfaceType)
        {
            this._InterfaceType = InterfaceType;
        }

        protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            // The requested type is ignored in favor of the stored one.
            return base.CreateProperties(this._InterfaceType, memberSerialization);
        }
    }
}
