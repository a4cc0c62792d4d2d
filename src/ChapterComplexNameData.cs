/*
 * Builds a chapter title from randomly chosen localization entry indexes and turns those indexes
 * back into text in the current language. A new title follows one of two patterns with equal odds:
 * three indexes (start noun, adjective, end noun) or two indexes (adjective, noun). Only the
 * indexes are kept, so GetName rebuilds the text and caches it. The index list, cached name and
 * cached language fields are inherited from ComplexNameData.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using UnityEngine;

public class ChapterComplexNameData : ComplexNameData {
    public ChapterComplexNameData() : base(null) {
        _indexesList = new List<int>();
        // Random.value lies in [0, 1], so each pattern is picked about half the time. The list
        // length alone later tells GetName which pattern was chosen.
        if (Random.value <= 0.5f) {
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.ChapterNounsStartA));
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.ChapterAdjectivesA));
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.ChapterNounsEndA));
        } else {
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.ChapterAdjB));
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.ChapterNounB));
        }
    }

    /// <summary>
    /// Restores a saved title through the inherited LoadJSON instead of rolling new indexes.
    /// </summary>
    public ChapterComplexNameData(JSONObject json) : base(null) {
        LoadJSON(json);
    }

    ChapterComplexNameData(List<int> newIndexesList) : base(newIndexesList) {
    }

    #region implemented abstract members of AbstractNameData

    public override string GetName() {
        LocalizationManager.Languages l = MainManager.Instance.GlobalLocalization.CurrentLanguage;
        // The text is rebuilt when nothing is cached yet or when the language has changed since it
        // was built. Otherwise the stored string is returned as is.
        if (_cachedName == null || _language != l) {
            // Three or more indexes mean the A pattern: [4, 1, 7] joins start noun 4, adjective 1
            // and end noun 7 with no separator. Any shorter list is read as the two-part B
            // pattern, so it needs at least two entries.
            if (_indexesList.Count >= 3) {
                _cachedName =
                    MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.ChapterNounsStartA, _indexesList[0]) +
                    MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.ChapterAdjectivesA, _indexesList[1]) +
                    MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.ChapterNounsEndA, _indexesList[2]);
            } else {
                _cachedName =
                    MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.ChapterAdjB, _indexesList[0]) +
                    MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.ChapterNounB, _indexesList[1]);
            }
            _language = l;
        }
        return _cachedName;
    }

    /// <summary>
    /// The copy gets its own list, so later changes to one list do not touch the other.
    /// </summary>
    public override AbstractNameData Copy() {
        return new ChapterComplexNameData(new List<int>(_indexesList));
    }

    #endregion
}
