using SmartLocalization;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipped English language file as the game reads it. TeamData and UIGoalScore are not in the
    /// build yet, so these go through LanguageManager with the keys and arguments those files use.
    /// </summary>
    public class TextTests : EngineTest
    {
        [Fact]
        public void TeamNameComesFromItsTeamnameKey()
        {
            // TeamData.GetTranslatedName: "teamname." + name with " XI" stripped, shown when HasKey.
            Assert.True(LanguageManager.Instance.HasKey("teamname.Netherlands"));
            Assert.Equal("Netherlands", LanguageManager.Instance.GetTextValue("teamname.Netherlands"));
            Assert.False(LanguageManager.Instance.HasKey("teamname.Netherlands XI"));
        }

        [Fact]
        public void GoalInfoIsFilledWithGoalsAndMatches()
        {
            // UIGoalScore.Setup: goals scored, matches played, "S" for more than one match; assist name.
            Assert.Equal("3 GOALS IN 2 GAMES", string.Format(LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoFormat"), 3, 2, "S"));
            Assert.Equal("ASSIST: ANA SILVA", string.Format(LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoAssistFormat"), "ANA SILVA"));
        }
    }
}
