namespace MineTro.GUI.Plugins {
    /// <summary>
    /// A definition of a word, as a word-suggest plug-in finds it; its description becomes the note of
    /// the topic that the word is added as.
    /// </summary>
    public class WordDefinition {
        private readonly string description;

        public WordDefinition(string description) {
            this.description = description;
        }

        public string GetDescription() {
            return description;
        }
    }
}
