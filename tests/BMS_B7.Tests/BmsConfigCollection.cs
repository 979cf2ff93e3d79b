using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// BmsConfig is static: the classes that use it run one after another.
    /// </summary>
    [CollectionDefinition("BmsConfig", DisableParallelization = true)]
    public class BmsConfigCollection
    {
    }
}
