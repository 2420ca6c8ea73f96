/*
 * Two integer data members, Left and Top, that DataContractSerializer writes and reads.
 */
using System.Runtime.Serialization;

namespace SellaVia.ImageMap.Properties
{
    [DataContract]
    public class HotSpot
    {
        [DataMember]
        public int Left { get; set; }

        [DataMember]
        public int Top { get; set; }
    }
}
