using System.Collections.Generic;
using TalsaLia.util;
using Xunit;

namespace Tests
{
    public class ReflectionHelperTests
    {
        public class Axis
        {
            public int max;
            public long position;
        }

        public class Machine
        {
            public int speed = 3;
            public Axis[] axes = { new Axis(), new Axis() };
        }

        public class Texts
        {
            public double factor;
        }

        public class Station
        {
            public string label = "press";
            public int count = 4;
            public Axis spare;
            public Axis[] axes = { new Axis(), null };
        }

        [Fact]
        public void setsAndGetsIntAndLongThroughArrayPath()
        {
            Machine machine = new Machine();

            Assert.True(ReflectionHelper.setAttribute("axes.1.max", 250, machine));
            Assert.True(ReflectionHelper.setAttribute("axes.1.position", 5000000000L, machine));

            Assert.Equal(250, machine.axes[1].max);
            Assert.Equal(0, machine.axes[0].max);
            Assert.Equal(250L, ReflectionHelper.getAttribute("axes.1.max", machine));
            Assert.Equal(5000000000L, ReflectionHelper.getAttribute("axes.1.position", machine));
            Assert.Equal(3L, ReflectionHelper.getAttribute("speed", machine));
        }

        [Fact]
        public void pathThatDoesNotResolve()
        {
            Machine machine = new Machine();

            Assert.False(ReflectionHelper.setAttribute("drives.0.max", 1, machine));
            Assert.False(ReflectionHelper.setAttribute("axes.0.min", 1, machine));
            Assert.Null(ReflectionHelper.getAttribute("axes.0.min", machine));
            Assert.Null(ReflectionHelper.getAttribute("axes.", machine));
            Assert.Throws<System.FormatException>(() => ReflectionHelper.getAttribute("axes.first.max", machine));
        }

        [Fact]
        public void onlyIntAndLongFieldsAreWritten()
        {
            Texts texts = new Texts();

            Assert.False(ReflectionHelper.setAttribute("factor", 2, texts));
            Assert.Null(ReflectionHelper.getAttribute("factor", texts));
            Assert.Equal(0.0, texts.factor);
        }

        [Fact]
        public void analyseListsTheLeaves()
        {
            Machine machine = new Machine();
            machine.axes[0].max = 10;
            machine.axes[1].position = 7;

            Dictionary<string, long> leaves = ReflectionHelper.analyse("", machine);

            Assert.Equal(new Dictionary<string, long>
            {
                { "speed", 3 },
                { "axes.0.max", 10 },
                { "axes.0.position", 0 },
                { "axes.1.max", 0 },
                { "axes.1.position", 7 },
            }, leaves);
        }

        [Fact]
        public void analyseSkipsStringsAndNulls()
        {
            Station station = new Station();
            station.axes[0].max = 6;

            Dictionary<string, long> leaves = ReflectionHelper.analyse("", station);

            Assert.Equal(new Dictionary<string, long>
            {
                { "count", 4 },
                { "axes.0.max", 6 },
                { "axes.0.position", 0 },
            }, leaves);
        }
    }
}
