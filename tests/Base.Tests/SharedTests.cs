using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TordeRia.Nfield;
using TordeRia.Nfield.FeatureToggling;
using TordeRia.Nfield.Quota;
using Xunit;

namespace Base.Tests
{
    public class SharedTests
    {
        /// <summary>
        /// The quota tree is Target, then Gender with Male and Female. Male holds Age with the
        /// single level Young.
        /// </summary>
        private const string Quota = @"{ ""id"": ""RootLevelId"", ""name"": ""Target"", ""target"": 10, ""attributes"": [
            { ""name"": ""Gender"", ""odinVariable"": ""Gender"", ""levels"": [
                { ""id"": ""1"", ""name"": ""Male"", ""target"": 5, ""attributes"": [
                    { ""name"": ""Age"", ""odinVariable"": ""Age"", ""levels"": [ { ""id"": ""3"", ""name"": ""Young"" } ] } ] },
                { ""id"": ""2"", ""name"": ""Female"", ""target"": 5 } ] } ] }";

        [Fact]
        public void QuotaTraverserMarksTheLevelsTheSampleRecordMatches()
        {
            var quota = JsonConvert.DeserializeObject<QuotaLevel>(Quota);
            // The key " gender" and the value "male " differ from the quota in case and spaces,
            // yet Male is still matched. Age "Old" matches no level.
            var record = new Dictionary<string, string> { { "RootLevelId", "Target" }, { " gender", "male " }, { "Age", "Old" } };
            var located = new List<string>();

            new QuotaTraverser().GetTraversedQuotaLevel(record, quota, level => located.Add(level.Name));

            var gender = quota.Attributes.Single().Levels;
            // The callback runs root first, then each matched level down the tree.
            Assert.Equal(new[] { "Target", "Male" }, located);
            Assert.True(quota.IsQuotaCounted);
            Assert.True(gender.First().IsQuotaCounted);
            // Levels that are not matched keep null, not false.
            Assert.Null(gender.Last().IsQuotaCounted);
            Assert.Null(gender.First().Attributes.Single().Levels.Single().IsQuotaCounted);
        }

        [Fact]
        public void FeatureTogglesProviderListsEveryToggle()
        {
            var toggles = new FeatureTogglesProvider().FeatureToggles.ToList();

            Assert.DoesNotContain(null, toggles);
            Assert.Contains(toggles, t => t.Name == NfieldFeatureToggles.ComposerIntegrationFeatureName);
        }

        [Fact]
        public void TextResourcesAreLookedUpByNumber()
        {
            // Resources are looked up by number, so renumbering a resource breaks these lookups.
            Assert.Equal("Survey not found", TextResources.ErrorMessages.GetResource(6).Message);
            Assert.Equal("Resource not found!", TextResources.ErrorMessages.GetResource(32).Message);
            Assert.Contains(TextResources.UserLogMessages.All, item => item.Key == 1);
        }
    }
}
