/*
 * Tests MetaTemplate.ApplyCapStyle. Each case pairs a capStyle with typed text and the text the
 * field should show, and no_cap leaves the text as typed.
 */
using IxteRex.Types;
using Xunit;

namespace IxteRex.Tests
{
    public class MetaTemplateTests
    {
        /// <summary>
        /// In the word_cap case a letter after an apostrophe stays lower case, and runs of spaces
        /// pass through unchanged in every style.
        /// </summary>
        [Theory]
        [InlineData("all_cap", "ab12 cde", "AB12 CDE")]
        [InlineData("word_cap", "john o'neil  smith 3rd", "John O'neil  Smith 3rd")]
        [InlineData("sent_cap", "dent on door. scratch too!   and a chip", "Dent on door. Scratch too!   And a chip")]
        [InlineData("no_cap", "mixed Case text", "mixed Case text")]
        public void FieldTextTakesTheFieldsCapStyle(string capStyle, string typed, string shown)
        {
            var field = new MetaTemplate("f", "Field") { capStyle = capStyle };

            Assert.Equal(shown, field.ApplyCapStyle(typed));
        }
    }
}
