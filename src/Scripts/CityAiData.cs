/*
 * Per-city scratch data for the AI: power figures derived from the virus count, safety and attack
 * ratios, chosen neighbour cities of each kind, and one upgrade-priority entry per card modifier.
 * Callers fill the target and ratio properties. CalculateNodePower refreshes the power figures,
 * and SortUpgradePriorities reorders the list once Priority values are set.
 */
using System;
using System.Collections.Generic;

namespace TorvaTec {
    public class CityAiData {

        public class ModfierPriority {
            public CardData.ModifierEnum Modifier { get; private set; }
            public float Priority { get; set; }

            public ModfierPriority(CardData.ModifierEnum _modifier) {
                Modifier = _modifier;
            }
        }

        public float AttackPower { get; private set; }
        public float DefensePower { get; private set; }
        public float SupportPower { get; private set; }

        public float Safety { get; set; }
        public float UnderAttackRatio { get; set; }
        public float CityDistance { get; set; }
        public bool ReadyToBoost { get; set; }

        public City NearestNeutral { get; set; }
        public City MostValueableNeutral { get; set; }
        public City NearestEnemy { get; set; }
        public City WeakestEnemy { get; set; }
        public City MostValueableEnemy { get; set; }
        public City NearestFriend { get; set; }
        public City WeakestFriend { get; set; }
        public City StrongestFriend { get; set; }

        public List<City> NeighbourList { get; private set; }
        public List<City> SupporterOf { get; private set; }
        public ModfierPriority[] ModfierPriorityList { get; private set; }

        public CityAiData() {
            NeighbourList = new List<City>();
            SupporterOf = new List<City>();

            // One entry is created for every value of the modifier enum, so GetUpgradePriority
            // finds a match for any defined modifier.
            Array modifiers = System.Enum.GetValues(typeof(CardData.ModifierEnum));
            ModfierPriorityList = new ModfierPriority[modifiers.Length];

            for (int i = 0; i < modifiers.Length; i++) {
                ModfierPriorityList[i] = new ModfierPriority((CardData.ModifierEnum)modifiers.GetValue(i));
            }
        }

        public void CalculateNodePower(City _city) {
            float virusCount = _city.Container.VirusCount;

            // Attack and defence scale with virus count, e.g. 10 viruses at Attack 1.5 give
            // AttackPower 15; support power is the raw count.
            AttackPower = virusCount * _city.Data.Attack;
            DefensePower = virusCount * _city.Data.Defense;
            SupportPower = virusCount;
        }

        public ModfierPriority GetUpgradePriority(CardData.ModifierEnum _modifier) {
            return Array.Find(ModfierPriorityList, _priority => _priority.Modifier == _modifier);
        }

        public void SortUpgradePriorities() {
            // Sorts by Priority, highest first; GetUpgradePriority searches by modifier value, so
            // the order does not affect it.
            Array.Sort(ModfierPriorityList, (_a, _b) => _b.Priority.CompareTo(_a.Priority));
        }
    }
}
