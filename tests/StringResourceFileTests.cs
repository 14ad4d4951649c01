/*
 * Tests for StringResourceFile that load resource XML from a string and read values back by name.
 * They check three things: how escapes and nested markup become plain text, that an unknown name
 * gives an empty string, and how a second load or a clear changes the stored entries.
 */
using TalsaLia.component;
using Xunit;

namespace Tests
{
    public class StringResourceFileTests
    {
        [Fact]
        public void loadsAndroidStyleStrings()
        {
            StringResourceFile file = new StringResourceFile();
            file.loadFromString("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resources>\n  <!-- texts -->\n  <string name=\"title\">Settings</string>\n  <string name=\"hint\">first\\nsecond</string>\n</resources>");

            Assert.Equal("Settings", file.getString("title"));
            // The XML holds a backslash followed by n, and getString is expected to return a real
            // newline in its place.
            Assert.Equal("first\nsecond", file.getString("hint"));
            // A name that was never loaded gives an empty string, not an exception.
            Assert.Equal("", file.getString("unknown"));
        }

        [Fact]
        public void textInsideElementsWithoutNameStaysWithItsString()
        {
            StringResourceFile file = new StringResourceFile();
            file.loadFromString("<resources><string name=\"greeting\">Hello <b>World</b>!</string><string-array name=\"planets\"><item>Mercury</item></string-array><string name=\"title\">Settings</string></resources>");

            // Text inside the unnamed b element stays part of greeting. The string-array item must
            // not end or change that entry, and the title after it must still load.
            Assert.Equal("Hello World!", file.getString("greeting"));
            Assert.Equal("Settings", file.getString("title"));
        }

        [Fact]
        public void secondLoadOverwritesAndClearEmpties()
        {
            StringResourceFile file = new StringResourceFile();
            file.loadFromString("<resources><string name=\"title\">Settings</string><string name=\"ok\">OK</string></resources>");
            file.loadFromString("<resources><string name=\"title\">Options</string></resources>");

            Assert.Equal("Options", file.getString("title"));
            // The second load replaced only title and left ok in place, so loads merge into the
            // stored entries.
            Assert.Equal("OK", file.getString("ok"));

            file.clear();
            Assert.Equal("", file.getString("title"));
        }
    }
}
