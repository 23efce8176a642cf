/*
 * Declares two nested enums, SceneID.ID and WindowID.ID, which name scenes and windows by fixed
 * integer values, with None as zero in each.
 */
using UnityEngine;

namespace DRAVATRO
{
    public class SceneID
    {
        public enum ID
        {
            None = 0,
            Gameplay = 2,
            ExampleScene = 25,
            AssetViewer = 27,
            Navigation = 29,
            GameplayBoss = 30
        }

    }

    public class WindowID
    {
        /// <summary>
        /// Each member has an explicit value, so adding or reordering members leaves existing
        /// numbers unchanged.
        /// </summary>
        public enum ID
        {
            None = 0,
            HUDWindow = 7,
            LoadingWindow = 29,
            ErrorPopup = 35,
            OperatorPopup = 36,
            AttractModeWindow = 37,
            BossFightWindow = 38,
            ResultWindow = 39,
            FadeWindow = 40,
            TutorialPopup = 41
        }
    }
}
