using CalvoTor;

namespace TalleNia
{
    /// <summary>
    /// The product type whose codes the HASP key check uses
    /// </summary>
    public class TorririxProductCode : ProductCode
    {
        public override EnumProductType MyProductType
        {
            get { return EnumProductType.TrAVL_PRO_DataServer; }
        }
    }
}
