/*
 * Picks cities relative to a given city for AI decisions. Each Find method runs FindBest with a
 * score where higher wins, skipping the city itself. FindNearestWeakestList filters by ownership
 * and sorts by a distance weight that grows with how full each target is.
 */
using System;
using System.Collections.Generic;

namespace TorvaTec {
    public static class CityUtils {

        /// <summary>
        /// Orders by the CityDistance already stored in each city's AI data, ascending, and
        /// computes no distance itself.
        /// </summary>
        public static readonly Comparison<City> NEAREST_COMPARER = (_a, _b) => _a.AiData.CityDistance.CompareTo(_b.AiData.CityDistance);

        public static City FindNearest(City _city, List<City> _cityList) {
            return FindBest(_city, _cityList, _other => -Distance(_city, _other));
        }

        public static City FindWeakest(City _city, List<City> _cityList) {
            return FindBest(_city, _cityList, _other => -_other.AiData.DefensePower);
        }

        public static City FindStrongest(City _city, List<City> _cityList) {
            return FindBest(_city, _cityList, _other => _other.AiData.SupportPower);
        }

        public static City FindMostValueable(City _city, List<City> _cityList) {
            // Capacity per unit of production time, with ProdSpeed floored at 0.1 to avoid
            // dividing by zero; e.g. Space 50 and ProdSpeed 2 score 25.
            return FindBest(_city, _cityList, _other => _other.Data.Space / UnityEngine.Mathf.Max(_other.Data.ProdSpeed, 0.1f));
        }

        public static List<City> FindNearestWeakestList(City _city, List<City> _cityList, bool _friendly, int _ownerId, bool _includeNeutral) {
            List<City> result = new List<City>();

            foreach (City city in _cityList) {
                if (city == _city) {
                    continue;
                }

                bool owned = city.Owner.Id == _ownerId;

                // Friendly mode keeps only cities owned by _ownerId; otherwise it keeps the
                // others, dropping neutral owners unless _includeNeutral is set.
                if (owned != _friendly || (!_friendly && city.Owner.IsNeutral() && !_includeNeutral)) {
                    continue;
                }

                result.Add(city);
            }

            result.Sort((_a, _b) => Weight(_city, _a).CompareTo(Weight(_city, _b)));

            return result;
        }

        private static float Distance(City _a, City _b) {
            return LORVIVIOLib.utility.Math.Distance(_a.X, _a.Z, _b.X, _b.Z);
        }

        private static float Weight(City _city, City _other) {
            // Distance times (0.5 + fill ratio), with Space floored at 1, so a half-full city 10
            // away weighs 10 and an empty one weighs 5.
            return Distance(_city, _other) * (0.5f + _other.Container.VirusCount / UnityEngine.Mathf.Max(_other.Data.Space, 1f));
        }

        private static City FindBest(City _city, List<City> _cityList, Func<City, float> _score) {
            City best = null;
            float bestScore = float.MinValue;

            foreach (City city in _cityList) {
                if (city == _city) {
                    continue;
                }

                float score = _score(city);

                // The first candidate is taken unconditionally, so ties keep the earlier city, and
                // a list with nothing besides _city returns null.
                if (best == null || score > bestScore) {
                    best = city;
                    bestScore = score;
                }
            }

            return best;
        }
    }
}
