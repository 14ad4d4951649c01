using TalsaLia.component.data;
using TalsaLia.component.data.provider;
using Xunit;

namespace Tests
{
    public class DataVisibilityConditionTests
    {
        private static IDataProvider registerProvider()
        {
            TestDataProvider provider = new TestDataProvider();
            provider.values["Sys.mode"] = 2;
            provider.values["Sys.level"] = 5;
            provider.values["Sys.flags"] = 5;
            provider.values["Sys.levelMax"] = 9;
            provider.values["Sys.COLOR"] = 3;
            DataProvider.setProvider("default", provider);
            return DataProvider.getProvider("default");
        }

        private static bool calculate(string condition)
        {
            DataVisibilityCondition calculation = new DataVisibilityCondition();
            calculation.setCondition(condition);
            return calculation.calculate(registerProvider(), defaultvalue: false);
        }

        [Fact]
        public void conditionOverProviderValuesDecidesVisibility()
        {
            Assert.True(calculate("Sys.mode == 2 AND Sys.level > 3"));
            Assert.False(calculate("Sys.mode == 1 AND Sys.level > 3"));
        }

        [Fact]
        public void logicalAndBitOperators()
        {
            Assert.True(calculate("Sys.mode == 1 OR Sys.level >= 5"));
            Assert.False(calculate("Sys.mode == 1 OR Sys.level < 5"));
            Assert.True(calculate("Sys.flags BITAND 4"));
            Assert.False(calculate("Sys.flags BITAND 2"));
            Assert.True(calculate("(Sys.flags BITOR 2) == 7"));
            Assert.True(calculate("!(Sys.mode != 2) AND Sys.level <= 5"));
        }

        [Fact]
        public void variableNamesAreReplacedWhole()
        {
            Assert.True(calculate("Sys.level < Sys.levelMax"));
            Assert.True(calculate("Sys.COLOR == 3 AND Sys.mode == 2"));
        }

        [Fact]
        public void emptyConditionOrNoProviderGivesDefault()
        {
            DataVisibilityCondition calculation = new DataVisibilityCondition();
            Assert.True(calculation.calculate(registerProvider()));
            Assert.False(calculation.calculate(registerProvider(), defaultvalue: false));

            calculation.setCondition("Sys.mode == 2");
            Assert.False(calculation.calculate(DataProvider.getProvider("nobody"), defaultvalue: false));
            Assert.True(calculation.calculate(DataProvider.getProvider("nobody")));
        }
    }
}
