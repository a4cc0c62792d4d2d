/*
 * Generates sword names from localization entry indexes and displays them. A generated sword
 * stores three indexes in the order main name, prefix, suffix, with -1 marking a prefix or suffix
 * that was not rolled; a default sword stores none. GetName turns the indexes into text in the
 * current language and caches it until the language changes. The index list, cached name and
 * language fields are inherited from ComplexNameData.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using UnityEngine;

public class SwordsComplexNameData : ComplexNameData {
    public SwordsComplexNameData(bool newIsDefaultSword) : base(null) {
        if (!newIsDefaultSword) {
            _indexesList = new List<int>();
            _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.SwordNamesMain));
            // Random.Range with integer bounds excludes the upper one, so the roll is 1 to 10 and
            // PrefixChance reads as tenths. A chance of 3 adds a prefix on rolls 1 to 3, about 30%
            // of the time. The suffix roll below works the same way and is independent.
            if (Random.Range(1, 11) <= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.PrefixChance) {
                _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.SwordNamesPrefix));
            } else {
                // -1 keeps the slot filled, so the suffix always stays at index 2.
                _indexesList.Add(-1);
            }
            if (Random.Range(1, 11) <= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.SuffixChance) {
                _indexesList.Add(MainManager.Instance.GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.SwordNamesSuffix));
            } else {
                _indexesList.Add(-1);
            }
        } else {
            _indexesList = new List<int>();
        }
    }

    public SwordsComplexNameData(JSONObject json) : base(null) {
        LoadJSON(json);
    }

    SwordsComplexNameData(List<int> newIndexesList) : base(newIndexesList) {
    }

    #region implemented abstract members of AbstractNameData

    public override string GetName() {
        LocalizationManager.Languages l = MainManager.Instance.GlobalLocalization.CurrentLanguage;
        if (_cachedName == null || _language != l) {
            // Any non-empty list is read as all three slots. The text is laid out prefix, main,
            // suffix, with each extra part joined by a space: [5, -1, 2] gives main name 5, a
            // space, then suffix 2.
            if (_indexesList.Count > 0) {
                string prefix = string.Empty;
                if (_indexesList[1] > -1) {
                    prefix = MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SwordNamesPrefix, _indexesList[1]) + " ";
                }
                string main = MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SwordNamesMain, _indexesList[0]);
                string suffix = string.Empty;
                if (_indexesList[2] > -1) {
                    suffix = " " + MainManager.Instance.GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SwordNamesSuffix, _indexesList[2]);
                }
                _cachedName = prefix + main + suffix;
            } else {
                // An empty list marks the default sword, which always shows the localized
                // DefaultDagger entry.
                _cachedName = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DefaultDagger);
            }
            _language = l;
        }
        return _cachedName;
    }

    /// <summary>
    /// The copy gets its own list, so a change to one list never reaches the other.
    /// </summary>
    public override AbstractNameData Copy() {
        return new SwordsComplexNameData(new List<int>(_indexesList));
    }

    #endregion
}
