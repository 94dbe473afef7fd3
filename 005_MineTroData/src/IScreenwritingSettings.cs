/*
 * Screenwriting options: four pairs of a flag and a text, for scene and dialogue at the BOPage and
 * TONPage positions, plus one scene switch.
 */
using MineTro.Utils;

namespace MineTro.Data {
    public interface IScreenwritingSettings
    {
        bool IsSceneContNoSwitch { get; set; }
        bool IsSwDialogueAutoChar { get; set; }
        bool IsSwDialogueBOPage { get; set; }
        bool IsSwDialogueTONPage { get; set; }
        bool IsSwSceneBOPage { get; set; }
        bool IsSwSceneTONPage { get; set; }
        string SwDialogueBOPageText { get; set; }
        string SwDialogueTONPageText { get; set; }
        string SwSceneBOPageText { get; set; }
        string SwSceneTONPageText { get; set; }
    }
}
