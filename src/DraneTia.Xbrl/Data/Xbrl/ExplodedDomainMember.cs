/*
 * Pairs one domain member with one chosen member for each dimension of a hypercube.
 */
namespace DraneTia.Xbrl.Data.Xbrl
{
    public class ExplodedDomainMember
    {
        public HypercubeElement DomainMember { get; set; }
        public DimensionElement[] Dimensions { get; set; }
        public int DimensionCount { get { return Dimensions.Length; } }
    }
}
