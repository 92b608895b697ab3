/*
 * Protobuf record that holds the purchase count of a shop product.
 */
using System.Numerics;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Domain
{
    [ProtoContract]
    public class UcPurchasedShopProductCount
    {
        [ProtoMember(1)]
        public int Count { get; set; }
    }
}
