/*
 * String constants naming XML attributes for furnace type, feedstock type and name, run details
 * and weight. The nested class is internal, so only this assembly can use them.
 */
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    public static class FurnaceXml
    {
        internal static class Attributes
        {
            public const string FurnaceType = "furnaceType";
            public const string FeedstockType = "feedstockType";
            public const string Feedstock = "feedstockName";
            public const string RunBy = "runBy";
            public const string RunTime = "runTime";
            public const string RunOn = "runOn";
            public const string Weight = "weight";
        }
    }
}
