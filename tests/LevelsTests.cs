/*
 * Checks the experience thresholds and what each level of the Fighter vocation adds, using the
 * game's data from a Data folder beside the test binaries, loaded through Resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Dungeon.Tests
{
    // Experience and levels: the thresholds and what each level of a vocation (the game's data) adds.
    [Collection("Game")]
    public class LevelsTests
    {
        [Fact]
        public void ExperienceRaisesTheLevelAtEachThresholdWithTheVocationsTunesAndSkills()
        {
            // Must be set before any data is loaded.
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Data")); // the game's data
            int next;
            // Level 0 starts at 0 and the next begins at 2000; level 2 starts at 7000 and the next
            // at 16000.
            Assert.Equal(0, VocationData.GetExperienceFromLevel(0, out next));
            Assert.Equal(2000, next);
            Assert.Equal(7000, VocationData.GetExperienceFromLevel(2, out next));
            Assert.Equal(16000, next);
            VocationData.GetExperienceFromLevel(Character.MAXIMUM_LEVEL, out next);
            Assert.Equal(-1, next); // none past the last

            // The skill factories must exist before the vocation turns its skills into items.
            SkillAssault.SetupFactory();
            SkillAspect.SetupFactory();
            SkillBoost.SetupFactory();
            VocationData fighter = Resources.LoadAll<VocationData>("Dungeon/Characters/Vocations").Single(v => v.name == "Fighter");
            Attributes tune = new Attributes();
            List<Plunder> skills = null;
            // One below the threshold stays at level 0, filling the tunes and the skills list.
            Assert.Equal(0, fighter.GetLevelFromExperience(1999, tune, ref skills));
            Assert.Equal(20, tune.GetTrait(TraitInfo.Kind.HEALTH));
            Assert.Equal(new[] { "Cleave", "Power Blow", "Iron Skin" }, skills.Select(s => s.slotInterface.slotDisplayName));
            Assert.Equal(1, fighter.GetLevelFromExperience(2000, tune, ref skills));
            Assert.Equal(30, tune.GetTrait(TraitInfo.Kind.HEALTH));
            Assert.Equal(4, tune.GetTrait(TraitInfo.Kind.COMBAT));
            Assert.Equal(2, fighter.GetLevelFromExperience(15999, tune, ref skills));
            // int.MaxValue is capped at the last level.
            Assert.Equal(Character.MAXIMUM_LEVEL, fighter.GetLevelFromExperience(int.MaxValue, tune, ref skills));
            Assert.Equal(120, tune.GetTrait(TraitInfo.Kind.HEALTH)); // the last level's tunes too
        }
    }
}
