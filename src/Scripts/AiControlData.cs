/*
 * Holds tuning values for computer-controlled play. They set which neutral and enemy targets to
 * prefer, and the ratio thresholds for attacking, taking over, keeping power, supporting, boosting
 * and upgrading. The fields are public so they can be set per object in the Unity inspector, and
 * nothing in this class reads them.
 */
using UnityEngine;

namespace TorvaTec {
    public class AiControlData : MonoBehaviour {

        public enum PreferredNeutralEnum {
            NEAREST,
            MOSTVALUEABLE
        }

        public enum PreferredEnemyEnum {
            NEAREST,
            WEAKEST,
            MOSTVALUEABLE
        }

        public PreferredNeutralEnum PreferredNeutral = PreferredNeutralEnum.NEAREST;
        public PreferredEnemyEnum PreferredEnemy = PreferredEnemyEnum.WEAKEST;

        public float AttackNeutralThreshold = 0.3f;
        public float AttackPlayerThreshold = 0.6f;
        public float NeutralCityTakeOverThreshold = 0.5f;
        public float CombinedPlayerAttackAdvantage = 1.2f;

        public float KeepPowerThreshold = 0.3f;
        public float KeepPowerSafetyThreshold = 0.5f;
        public float CutSupportSafetyThreshold = 0.5f;
        public float SupportThreshold = 0f;

        public float GeneralBoostSafety = 0f;
        public float UpgradeThreshold = 0.5f;
    }
}
