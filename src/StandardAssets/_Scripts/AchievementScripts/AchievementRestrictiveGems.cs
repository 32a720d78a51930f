/*
 * Declares a fixed list of nine ProgressConstants.Gems values for achievement restrictions; this
 * file does no checking itself.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Scripts.Controller.ProgressControllers;

namespace Scripts.Controller.AchievementControllers
{
    public static class AchievementRestrictiveGems
    {
        /// <summary>
        /// Static readonly fixes the array reference, but any code holding the array can still
        /// reassign its elements.
        /// </summary>
        public static readonly ProgressConstants.Gems[] RestrictivePurpleGems = {
            ProgressConstants.Gems.VoiceOfTheAbyss, 
            ProgressConstants.Gems.ShoutOfTheAbyss, 
            ProgressConstants.Gems.BloodDebt, 
            ProgressConstants.Gems.ThirstForBlood,
            ProgressConstants.Gems.WildOnslaught, 
            ProgressConstants.Gems.InfinityFlare, 
            ProgressConstants.Gems.HeartRendingYang, 
            ProgressConstants.Gems.SoulOfAmaterasu, 
            ProgressConstants.Gems.SoulOfSusanoo
        };
    }
}
