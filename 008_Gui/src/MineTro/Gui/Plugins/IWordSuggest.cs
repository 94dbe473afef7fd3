/*
 * Plugin contract giving suggested words from search and excluded lists, plus definitions and
 * fuller details per word.
 */
using System.Collections.Generic;

namespace MineTro.GUI.Plugins {
    public interface IWordSuggest {
        List<string> GetSuggestedWords(List<string> searchWords, List<string> excludedWords);
        List<WordDefinition> GetDefinitionsForWord(string word);
        List<WordDefinition> GetFullInformationForWord(string word);
    }
}
