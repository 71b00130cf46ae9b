/*
 * Checks text round trips between launch actions, yes/no strings and booleans, and Util's padding
 * of a two-field version.
 */
using System;
using WixInstallBA.LayoutUtil;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace WixInstallBA.Tests
{
    public class StrValueInterpreterTests
    {
        [Fact]
        public void ActionNamesReadIgnoringCaseAndSpaces()
        {
            Assert.Equal(LaunchAction.UpdateReplace, StrValueInterpreter.StrToAction(" updatereplace "));
            Assert.Equal(LaunchAction.Layout, StrValueInterpreter.StrToAction(StrValueInterpreter.ActionToStr(LaunchAction.Layout)));
            // "Cache" is expected to give Unknown.
            Assert.Equal(LaunchAction.Unknown, StrValueInterpreter.StrToAction("Cache"));
        }

        [Fact]
        public void YesNoReadsOnlyAYesPrefix()
        {
            Assert.True(StrValueInterpreter.YesNoToBool("Yes"));
            // "y" alone is rejected; the full Yes is needed.
            Assert.False(StrValueInterpreter.YesNoToBool("y"));
            Assert.Equal("no", StrValueInterpreter.BoolToYesNo(false));
        }

        [Fact]
        public void ATwoFieldVersionGetsBuildZero()
        {
            // "1.2" becomes 1.2.0.
            Assert.Equal(new Version(1, 2, 0), Util.GetThreeFieldVersion("1.2"));
        }
    }
}
