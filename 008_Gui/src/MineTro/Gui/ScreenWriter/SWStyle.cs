/*
 * Screenplay paragraph styles, numbered explicitly from 1 to 9, so no member has the default value
 * 0.
 */
using System;

namespace MineTro.GUI.ScreenWriter {
    public enum SWStyle {
        Scene = 1,

        Action = 2,

        CharacterName = 3,

        Parenthetical = 4,

        Dialogue = 5,

        Transition = 6,

        Shot = 7,

        Title = 8,

        General = 9,
    }
}
