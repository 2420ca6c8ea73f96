/*
 * Serializes a list of Area items as a plain data contract collection; it is the type of
 * ImageMap.Areas.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SellaVia.ImageMap.Properties
{
    [CollectionDataContract]
    [KnownType(typeof(Areas))]
    public class Areas : List<Area>
    {

    }
}
