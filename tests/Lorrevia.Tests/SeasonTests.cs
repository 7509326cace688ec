using Xunit;

namespace Lorrevia.Tests
{
    // The farm's season cycle rests on SeasonsHelper.
    public class SeasonTests
    {
        [Fact]
        public void SeasonsCycleThroughTheYear()
        {
            // Winter wraps around to Spring, and Spring steps back to Winter.
            Assert.Equal(Season.Summer, SeasonsHelper.NextSeason(Season.Spring));
            Assert.Equal(Season.Spring, SeasonsHelper.NextSeason(Season.Winter));
            Assert.Equal(Season.Winter, SeasonsHelper.PrevSeason(Season.Spring));
            // Seasons are flags, so a combined value counts each season it holds.
            Assert.Equal(2, (Season.Spring | Season.Fall).NumberOfSeasons());
        }
    }
}
