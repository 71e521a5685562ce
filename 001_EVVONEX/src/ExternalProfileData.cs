/*
 * Wraps a profile payload, given as a loosely typed dictionary, and exposes typed views of it. The
 * constructor parses achievements into ProfileAchievementData keyed by achievement ID. It also
 * builds a list of those IDs ordered newest completion first and indexes unlocked characters by
 * their character ProtoID. These three are built once, while the name, rank, XP, featured-hero and
 * similar properties read the raw dictionary again on each access.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Core.BFScript;
using EVVONEX.Hammer;

public class ExternalProfileData {
    /// <summary>
    /// One completed achievement as read from the payload.
    /// </summary>
    public class ProfileAchievementData {
        public DateTime SatisfiedDate;

        public static ProfileAchievementData FromDictionary(Dictionary<string, object> dict) {
            var obj = new ProfileAchievementData();
            object result = null;
            // The date is stored as a long in DateTime.ToBinary form. A missing or non-long value
            // becomes DateTime.MinValue, which AchievementView treats as no date.
            if (dict.TryGetValue("satisfied_date", out result) && result is long) {
                obj.SatisfiedDate = DateTime.FromBinary((long)result);
            }
            else {
                obj.SatisfiedDate = DateTime.MinValue;
            }
            return obj;
        }
    }

    private Dictionary<string, object> _externalData;
    private Dictionary<int, ProfileAchievementData> _achievementData;
    private List<int> _recentAchievements;
    private Dictionary<string, int> _colorPowerLevels;
    private Dictionary<string, int> _campaignInfo;
    private Dictionary<int, GeneratedCharacter> _unlockedCharacters;

    private ExternalProfileData() { }
    public ExternalProfileData(object data) {
        // The payload must be castable to a string-keyed dictionary.
        var dataDict = data.CastToType<Dictionary<string, object>>();
        _externalData = dataDict;
        // These two are read with no explicit fallback, unlike the achievements and characters
        // below, which default to empty collections.
        _colorPowerLevels = _externalData.GetOrDefaultAs<Dictionary<string, int>>("elem_power_levels");
        _campaignInfo = _externalData.GetOrDefaultAs<Dictionary<string, int>>("campaign_info");

        //Get Achievement Data
        var achievementDict = _externalData.GetOrDefaultAs<Dictionary<int, Dictionary<string, object>>>("achievements", new Dictionary<int, Dictionary<string, object>>());
        _achievementData = new Dictionary<int, ProfileAchievementData>();
        // Achievement keys are integer ProtoIDs. A missing entry gives an empty map, so
        // AchievementView's lookups still work.
        foreach(var entry in achievementDict) {
            _achievementData.Add(entry.Key, ProfileAchievementData.FromDictionary(entry.Value));
        }

        _recentAchievements = new List<int>(_achievementData.Keys);
        // The comparer swaps a and b, so the sort is descending: a later date sorts ahead of an
        // earlier one, and entries with DateTime.MinValue come last.
        _recentAchievements.Sort((a, b) => { return _achievementData[b].SatisfiedDate.CompareTo(_achievementData[a].SatisfiedDate); });


        //UnlockedCharacters
        var characterList = _externalData.GetOrDefaultAs<List<Dictionary<string, object>>>("characters", new List<Dictionary<string, object>>());
        _unlockedCharacters = new Dictionary<int, GeneratedCharacter>(characterList.Count);
        for(int i = 0; i < characterList.Count; i++) {
            var character = GeneratedCharacter.FromDictionary(characterList[i]);
            // Entries that fail to parse are skipped, and when two share a ProtoID the first one
            // is kept.
            if (character != null) {
                var key = character.ProtoRPGCharacter.ProtoID;
                if (!_unlockedCharacters.ContainsKey(key)) {
                    _unlockedCharacters.Add(key, character);
                }
            }
        }
    }

    public Dictionary<string, object> ExternalData { get { return _externalData; } }
    public Dictionary<int, ProfileAchievementData> AchievementData { get { return _achievementData; } }
    public List<int> RecentAchievements { get { return _recentAchievements; } }
    public Dictionary<string, int> ColorPowerLevels { get { return _colorPowerLevels; } }
    public Dictionary<string, int> CampaignInfo { get { return _campaignInfo; } }
    public Dictionary<int, GeneratedCharacter> UnlockedCharacters { get { return _unlockedCharacters; } }
    
    /// <summary>
    /// Read from the raw data on each access, like most of the properties below.
    /// </summary>
    private Dictionary<string, object> User { get { return _externalData.GetOrDefaultAs<Dictionary<string, object>>("user"); } }
    public long BFID { get { return _externalData.GetOrDefaultAs<long>("bfid", -1L); } }
    public string Name { get {
            string name = User.GetOrDefaultAs<string>("name");
            // An empty name falls back to a scripted default built from BFID, which is -1 when the
            // payload has none.
            return name.IsNullOrEmpty() ? Hammer.Sim.ScriptInvoke<string>("make_default_user_name", BFID) : name;
        }
    }
    /// <summary>
    /// Defaults to rank 1 when the user entry has no rank.
    /// </summary>
    public int Rank { get { return User.GetOrDefaultAs<int>("rank", 1); } }
    public int XP { get { return _externalData.GetOrDefaultAs<int>("xp"); } }
    public int VIPLevel { get { return _externalData.GetOrDefaultAs<int>("vip_rank"); } }
    /// <summary>
    /// Parses the stored dictionary again on each access, as do the other hero properties.
    /// </summary>
    public GeneratedCharacter BestLegendary {
        get {
            var bestLegendaryDict = _externalData.GetOrDefaultAs<Dictionary<string, object>>("best_legendary");
            return GeneratedCharacter.FromDictionary(bestLegendaryDict);
        }
    }
    public GeneratedCharacter MostUsedHeroPvE {
        get {
            var heroDict = _externalData.GetOrDefaultAs<Dictionary<string, object>>("most_used_pve");
            return GeneratedCharacter.FromDictionary(heroDict);
        }
    }
    public GeneratedCharacter MostUsedHeroPvP {
        get {
            var heroDict = _externalData.GetOrDefaultAs<Dictionary<string, object>>("most_used_pvp");
            return GeneratedCharacter.FromDictionary(heroDict);
        }
    }
    public GeneratedCharacter MostUsedHeroTower {
        get {
            var heroDict = _externalData.GetOrDefaultAs<Dictionary<string, object>>("most_used_tower");
            return GeneratedCharacter.FromDictionary(heroDict);
        }
    }
    public bool CompletedAchievement(EVVONEX.PELMEVEL.ProtoData.ProtoAchievement achievement) {
        // Returns false only when no data was stored; after construction the achievement map is
        // never null.
        if (_externalData == null) { return false; }
        return _achievementData.ContainsKey(achievement.ProtoID);
    }
    public int AchievementPoints { get { return _externalData.GetOrDefaultAs<int>("achievement_points"); } }
    public List<GeneratedCharacter> MyDungeonDefenders {
        get {
            // Converts each stored defender dictionary with GeneratedCharacter.FromDictionary.
            return _externalData.GetOrDefaultAs<List<Dictionary<string, object>>>("my_dungeon_defenders").BFSelect(GeneratedCharacter.FromDictionary);
        }
    }
    public int Trophies { get { return _externalData.GetOrDefaultAs<int>("trophies"); } }
}
