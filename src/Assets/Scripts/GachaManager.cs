/*
 * Loads card, gear, gear-category and tutorial-gear tables from text resources and hands out
 * random gear ("gacha" draws) and random booster cards. Awake fills the lookup dictionaries first,
 * then creates empty draw pools. Each draw pool is built lazily on its first draw: 500 rarity
 * rolls weighted by a probability row, keeping only gear whose category is unlocked. Each draw
 * then removes the drawn id from its pool, so a pool drains until it is rebuilt. Unlocking a
 * category clears every pool so the next draws include the new category. The pools can be written
 * to and read back through the ES2 save streams.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace TorvaTec
{
    /// <summary>
    /// Scene singleton that owns the parsed game data and the persistent gacha draw pools; tuning
    /// values use ObscuredInt/ObscuredFloat so they are held encrypted in memory.
    /// </summary>
    public class GachaManager : MonoBehaviour
    {
        public const int NUM_RARITIES = 5;

        /// <summary>
        /// Gacha type codes passed to DrawGacha; the difficulty draw uses 0 together with a
        /// separate difficulty index.
        /// </summary>
        public const int DRAW_GACHA_DIFFICULTY = 0;
        public const int DRAW_GACHA_AD = 6;
        public const int DRAW_GACHA_BUY = 7;
        public const int DRAW_GUARANTEED_GACHA = 8;
        /// <summary>
        /// The shop item indices reuse the draw type codes, so a shop item number maps directly
        /// onto a gacha type.
        /// </summary>
        public const int SHOP_ITEM_SOFTCURRENCY = DRAW_GACHA_DIFFICULTY;
        public const int SHOP_ITEM_NUM_DIAMONDS = DRAW_GACHA_AD;
        public const int SHOP_ITEM_NUM = DRAW_GACHA_BUY;

        public const int NUM_FREE_GEAR_EASY = 1;
        public const int NUM_FREE_GEAR_NORMAL = 1;
        public const int NUM_FREE_GEAR_HARD = 2;
        public const int NUM_FREE_GEAR_VERY_HARD = 2;
        public const int NUM_FREE_GEAR_INSANE = 3;
        public const int NUM_FREE_GEAR_ADD = 1;
        public const int NUM_FREE_GEAR_BUY = 5;
        public static ObscuredInt BasicGearPrice = 100;

        public static ObscuredInt BasicGearGachas = 1;
        public static ObscuredInt LieutenantsGearGachas = 3;
        public static ObscuredInt CommandersGearGachas = 12;
        public static ObscuredInt AdvertisementGearGachas = 1;
        public static ObscuredInt LieutenantsGearMinRares = 1;
        public static ObscuredInt LieutenantsRarity = 2;
        public static ObscuredInt CommandersGearMinEpics = 2;
        public static ObscuredInt CommandersRarity = 3;
        public static ObscuredInt SoftcurrencyGachaValue = 2;
        public static ObscuredInt NeededPointsForPaidMode = 1500;
        public static ObscuredInt PointsForCommanderPackage = 1000;
        public static ObscuredInt PointsForLieutenantsPackage = 250;
        public static ObscuredInt PointsForWatchingAd = 3;
        public static ObscuredInt RecoverGearPricePaid = 100;
        public static ObscuredInt LieutenantsGearPricePaid = 300;
        public static ObscuredInt CommandersGearPricePaid = 1000;

        private static GachaManager m_instance;
        private List<int>[] m_rarityGearPools;
        private List<int>[] m_difficultyDrawPools;
        private List<int> m_adDrawPool;
        private List<int> m_buyDrawPool;

        /// <summary>
        /// Number of rarity rolls made when a pool is built; entries whose category is still locked
        /// are dropped, so a fresh pool can hold fewer ids.
        /// </summary>
        private readonly ObscuredInt m_drawPoolSize = 500;
        /// <summary>
        /// The following public arrays have five entries each and are read with the difficulty as
        /// index.
        /// </summary>
        public readonly ObscuredInt[] DifficultyGachaCount = { 1, 1, 1, 1, 2 };
        public readonly ObscuredInt[] EliteDifficultyCount = { 1, 1, 1, 1, 1 };
        public readonly ObscuredFloat[] PossibilityGachaCount = { 0.40f, 0.45f, 0.50f, 0.75f, 0.90f };
        public readonly ObscuredInt[] CoinRewardsWon = { 30, 40, 50, 60, 70 };
        public readonly ObscuredFloat[] PossibilityGachaCountPaid = { 0.50f, 0.60f, 0.70f, 0.80f, 0.90f };
        public readonly ObscuredInt[] DifficultyGachaCountPaid = { 2, 2, 2, 3, 3 };
        public readonly ObscuredInt[] CoinRewardsWonPaid = { 60, 80, 100, 160, 200 };
        /// <summary>
        /// One row per difficulty, one column per rarity 0 to 4; a row is read as consecutive
        /// slices of the range 0 to 1 by CreateDrawPool.
        /// </summary>
        private readonly ObscuredFloat[][] m_rarityDifficultyProbs =
        {
            new ObscuredFloat[] {0.6f, 0.3f, 0.075f, 0.02f, 0.005f},
            new ObscuredFloat[] {0.55f, 0.35f, 0.075f, 0.02f, 0.005f},
            new ObscuredFloat[] {0.5f, 0.37f, 0.1f, 0.025f, 0.005f},
            new ObscuredFloat[] {0.45f, 0.4f, 0.12f, 0.03f, 0.01f},
            new ObscuredFloat[] {0.40f, 0.43f, 0.12f, 0.07f, 0.01f}
        };
        private readonly ObscuredFloat[] m_rarityAdProbs = { 0.40f, 0.40f, 0.14f, 0.05f, 0.01f };
        private readonly ObscuredFloat[] m_rarityBuyProbs = { 0.35f, 0.40f, 0.15f, 0.08f, 0.02f };

        public Dictionary<string, CardData> CardPool;
        public Dictionary<string, CardData> EditorCardPool;
        public List<string> RandomCardPlayer;
        public List<string> RandomCardEnemy;
        public List<string> RandomCardPlayfield;

        public Dictionary<int, GearCategoryData> GearCategories;
        public Dictionary<int, GearData> GearPool;
        public Dictionary<string, GearData> TutorialGearPool;

        public static GachaManager Instance
        {
            get
            {
                // Looks the component up in the scene only while the cached reference is null (or
                // destroyed), then keeps it.
                return m_instance != null ? m_instance : (m_instance = FindObjectOfType<GachaManager>());
            }
        }

        void Awake()
        {
            //init random values  
            RandomCardPlayer = new List<string>();
            // The random-card lists must exist before LoadCardPool, which appends booster names to
            // them.
            RandomCardEnemy = new List<string>();
            RandomCardPlayfield = new List<string>();

            //load gears
            LoadGearCategories();
            // CreateEditorCardPool reads CardPool, so it has to run after LoadCardPool.
            LoadCardPool();
            LoadGearPool();
            LoadTutorialGear();
            CreateEditorCardPool();

            //init draw pools  
            m_difficultyDrawPools = new List<int>[Game.NUM_DIFFICULTIES];
            for (int i = 0; i < Game.NUM_DIFFICULTIES; i++) m_difficultyDrawPools[i] = new List<int>();
            m_adDrawPool = new List<int>();
            m_buyDrawPool = new List<int>();
        }

        public void LoadCardPool()
        {
            // Each line of the resource is one record: tabs are stripped, then the fields are
            // split on ';' and handed to CardData.ParseData.
            CardPool = new Dictionary<string, CardData>();
            TextAsset textAsset = Resources.Load<TextAsset>("Data/CardData");
            string[] lines = textAsset.text.Split('\n');
            foreach (string line in lines)
            {
                string tempLine = line.Replace("\t", string.Empty);
                string[] lineElements = tempLine.Split(';');

                //empty or it contains the enter symbol
                if (lineElements[0] == string.Empty || lineElements[0] == "\r")
                {
                    continue;
                }

                CardData data = new CardData();
                data.ParseData(lineElements);
                // Card names are the dictionary key, so a repeated name makes Add throw.
                CardPool.Add(data.Name, data);

                //if it is booster fill the random pool for different targets
                if (data.Type == CardData.TypeEnum.BOOSTER)
                {
                    // Boosters whose effect is RANDOM stay out of the random lists, so
                    // GetRandomCard never returns one of them; other target kinds are not listed
                    // either.
                    if (data.Effect == CardData.EffectEnum.RANDOM) continue;
                    switch (data.Target)
                    {
                        case CardData.TargetEnum.PLAYER_NODE:
                            RandomCardPlayer.Add(data.Name);
                            break;
                        case CardData.TargetEnum.ENEMY_NODE:
                            RandomCardEnemy.Add(data.Name);
                            break;
                        case CardData.TargetEnum.PLAYFIELD:
                            RandomCardPlayfield.Add(data.Name);
                            break;
                    }
                }
            }
        }

        public GearData FindGear(int _category, int _rarity)
        {
            // Linear scan that returns the first gear matching both category and rarity in
            // dictionary enumeration order, or null when none matches.
            foreach (var kv in GearPool)
            {
                GearData entry = kv.Value;
                if (entry.Category == _category && entry.Rarity == _rarity) return entry;
            }
            return null;
        }

        public void LoadGearPool()
        {
            // init the lists
            m_rarityGearPools = new List<int>[NUM_RARITIES];
            for (int i = 0; i < NUM_RARITIES; i++)
            {
                m_rarityGearPools[i] = new List<int>();

            }
            GearPool = new Dictionary<int, GearData>();
            TextAsset textAsset = Resources.Load<TextAsset>("Data/GearData");
            string[] lines = textAsset.text.Split('\n');
            foreach (string line in lines)
            {
                string tempLine = line.Replace("\t", string.Empty);
                string[] lineElements = tempLine.Split(';');

                //skip empty lines
                if (lineElements[0] == string.Empty)
                {
                    continue;
                }
                GearData data = new GearData();
                data.ParseData(lineElements);
                GearPool.Add(data.Id, data);
                // The parsed rarity is used as an index, so it must lie in 0 to NUM_RARITIES - 1
                // or this line throws; a duplicate Id already throws on the Add above.
                m_rarityGearPools[data.Rarity].Add(data.Id);
            }
        }
        public void LoadGearCategories()
        {
            GearCategories = new Dictionary<int, GearCategoryData>();
            TextAsset textAsset = Resources.Load<TextAsset>("Data/GearCategoryData");
            string[] lines = textAsset.text.Split('\n');
            foreach (string line in lines)
            {
                string tempLine = line.Replace("\t", string.Empty);
                string[] lineElements = tempLine.Split(';');

                //skip empty lines
                if (lineElements[0] == string.Empty)
                {
                    continue;
                }
                GearCategoryData data = new GearCategoryData();
                data.ParseData(lineElements);
                GearCategories.Add(data.Id, data);
            }
        }
        public void LoadTutorialGear()
        {
            TutorialGearPool = new Dictionary<string, GearData>();
            TextAsset textAsset = Resources.Load<TextAsset>("Data/TutorialGearData");
            string[] lines = textAsset.text.Split('\n');
            foreach (string line in lines)
            {
                string tempLine = line.Replace("\t", string.Empty);
                string[] lineElements = tempLine.Split(';');

                //skip empty lines
                if (lineElements[0] == string.Empty)
                {
                    continue;
                }
                GearData data = new GearData();
                data.ParseData(lineElements);
                // Tutorial gear is keyed by its Name field, which GetTutorialGear matches against
                // a level name.
                TutorialGearPool.Add(data.Name, data);
            }
        }

        /// <summary>
        /// Clearing the pools makes DrawGacha rebuild them with the current unlocked-category
        /// count; ids already drawn are not remembered across the rebuild.
        /// </summary>
        public void GearCategoryUnlocked()
        {
            //clear all draw pools!         
            m_adDrawPool.Clear();
            m_buyDrawPool.Clear();
            foreach (var pool in m_difficultyDrawPools) pool.Clear();
        }

        public GearData GetTutorialGear(string _levelName)
        {
            return TutorialGearPool.ContainsKey(_levelName) ? TutorialGearPool[_levelName] : null;
        }

        public CardData GetCardFromPool(string _name)
        {
            return CardPool.ContainsKey(_name) ? CardPool[_name] : null;
        }

        // save the draw pools
        public void SaveDrawPools(ES2Writer _writer)
        {
            // The write order (each difficulty in index order, then the ad pool, then the buy
            // pool) must match the read order in LoadDrawPools.
            for (int i = 0; i < Game.NUM_DIFFICULTIES; i++) _writer.Write(m_difficultyDrawPools[i]);
            _writer.Write(m_adDrawPool);
            _writer.Write(m_buyDrawPool);
        }

        // load the draw pools
        public void LoadDrawPools(ES2Reader _reader)
        {
            // Replaces the existing lists with the saved ones; an empty saved list is rebuilt on
            // the next draw of that type.
            for (int i = 0; i < Game.NUM_DIFFICULTIES; i++) m_difficultyDrawPools[i] = _reader.ReadList<int>();
            m_adDrawPool = _reader.ReadList<int>();
            m_buyDrawPool = _reader.ReadList<int>();
        }

        /// <summary>
        /// Re-encrypts each listed static value under a fresh key without changing the value it
        /// holds.
        /// </summary>
        public void RandomizeCryptoKeys()
        {
            BasicGearPrice.RandomizeCryptoKey();
            BasicGearGachas.RandomizeCryptoKey();
            LieutenantsGearGachas.RandomizeCryptoKey();
            CommandersGearGachas.RandomizeCryptoKey();
            AdvertisementGearGachas.RandomizeCryptoKey();
            LieutenantsGearMinRares.RandomizeCryptoKey();
            LieutenantsRarity.RandomizeCryptoKey();
            CommandersGearMinEpics.RandomizeCryptoKey();
            CommandersRarity.RandomizeCryptoKey();
            SoftcurrencyGachaValue.RandomizeCryptoKey();
            NeededPointsForPaidMode.RandomizeCryptoKey();
            PointsForCommanderPackage.RandomizeCryptoKey();
            PointsForLieutenantsPackage.RandomizeCryptoKey();
            PointsForWatchingAd.RandomizeCryptoKey();
        }

        public CardData GetRandomCard(CardData.TargetEnum _target)
        {
            List<string> randomCard;

            //select correct list
            switch (_target)
            {
                case CardData.TargetEnum.PLAYER_NODE:
                    randomCard = RandomCardPlayer;
                    break;
                case CardData.TargetEnum.ENEMY_NODE:
                    randomCard = RandomCardEnemy;
                    break;
                case CardData.TargetEnum.PLAYFIELD:
                    randomCard = RandomCardPlayfield;
                    break;
                default:
                    throw new ApplicationException(_target + " not supported type!");
            }

            //select a random index and get the name of the card
            int randomIndex = UnityEngine.Random.Range(0, randomCard.Count);

            //return the corresponding card
            return CardPool[randomCard[randomIndex]];
        }

        /// <summary>
        /// For DRAW_GUARANTEED_GACHA the second argument is passed on as a rarity index 0 to 4, not
        /// as a difficulty.
        /// </summary>
        public GearData DrawGacha(int _gachaType, int _difficulty = 0)
        {
            List<int> drawPool;

            switch (_gachaType)
            {
                case GachaManager.DRAW_GACHA_DIFFICULTY:
                    //set new pool if not already created
                    if (m_difficultyDrawPools[_difficulty].Count == 0)
                        CreateDrawPool(ref m_difficultyDrawPools[_difficulty], m_drawPoolSize, m_rarityDifficultyProbs[_difficulty]);

                    drawPool = m_difficultyDrawPools[_difficulty];
                    break;

                case GachaManager.DRAW_GACHA_AD:
                    //set new pool if not already created
                    if (m_adDrawPool.Count == 0)
                        CreateDrawPool(ref m_adDrawPool, m_drawPoolSize, m_rarityAdProbs);

                    drawPool = m_adDrawPool;
                    break;

                case GachaManager.DRAW_GACHA_BUY:
                    //set new pool if not already created
                    if (m_buyDrawPool.Count == 0)
                        CreateDrawPool(ref m_buyDrawPool, m_drawPoolSize, m_rarityBuyProbs);

                    drawPool = m_buyDrawPool;
                    break;
                case GachaManager.DRAW_GUARANTEED_GACHA:
                    // Guaranteed draws bypass the draw pools entirely, so they neither build nor
                    // drain them.
                    return DrawGachaWithGuaranteedRarity(_difficulty);

                default:
                    throw new ApplicationException("gacha type does not exist!");

            }
            //draw random gear
            int indexInPool = UnityEngine.Random.Range(0, drawPool.Count);
            int gearId = drawPool[indexInPool];
            GearData gear;
            GearPool.TryGetValue(gearId, out gear);
            if (gear == null)
                throw new ApplicationException("gear data not found in pool with gear id" + gearId);

            //remove content!   
            drawPool.Remove(gearId);

            return gear;
        }
        /// <summary>
        /// Uniform pick among all gear of the given rarity, with no category-unlock check and no
        /// pool to drain.
        /// </summary>
        public GearData DrawGachaWithGuaranteedRarity(int _rarity)
        {
            //draw random gear


            // id in list!
            int index = UnityEngine.Random.Range(0, m_rarityGearPools[_rarity].Count);
            // get gear id (index for search)
            int gearId = m_rarityGearPools[_rarity][index];
            GearData gear;
            GearPool.TryGetValue(gearId, out gear);
            if (gear == null)
                throw new ApplicationException("gear data not found in pool with gear id" + gearId);
            return gear;
        }

        public void CreateDrawPool(ref List<int> _drawPool, int _size, ObscuredFloat[] _probability)
        {
            // Running sums turn the per-rarity probabilities into thresholds; for the ad row
            // {0.40, 0.40, 0.14, 0.05, 0.01} they are 0.40, 0.80, 0.94 and 0.99.
            float rarityZeroProb = _probability[0];
            float rarityOneProb = rarityZeroProb + _probability[1];
            float rarityTwoProb = rarityOneProb + _probability[2];
            float rarityThreeProb = rarityTwoProb + _probability[3];
            float rarityFourProb = rarityTwoProb + _probability[4];

            // Throws when rarityTwoProb plus the last entry exceeds 1.
            if (rarityFourProb > 1.0f) throw new ApplicationException("probability values are not correct!");


            PersistentPlayerData persistentData = Game.Instance.Player.PersistentData;

            for (int j = 0; j < _size; j++)
            {
                int rarity;
                // With float arguments Range includes both ends; a roll of 0.85 against the ad
                // thresholds fails 0.40 and 0.80 and passes 0.94, giving rarity 2, while anything
                // above rarityThreeProb falls to rarity 4.
                float prob = UnityEngine.Random.Range(0.0f, 1.0f);
                if (prob <= rarityZeroProb)
                    rarity = 0;
                else if (prob <= rarityOneProb)
                    rarity = 1;
                else if (prob <= rarityTwoProb)
                    rarity = 2;
                else if (prob <= rarityThreeProb)
                    rarity = 3;
                else
                    rarity = 4;

                //get random gear from this rarity
                int gearInPoolIndex = UnityEngine.Random.Range(0, m_rarityGearPools[rarity].Count);
                // Each roll then picks a uniform gear id within that rarity, so an empty rarity
                // list would make this index throw.
                int gearId = m_rarityGearPools[rarity][gearInPoolIndex];
                GearData gear = GearPool[gearId];

                //check if the category is unlocked (the first one while none is)
                if (gear.Category < Mathf.Max(1, (int)persistentData.GearCatergoriesUnlocked)) _drawPool.Add(gearId);
            }
        }
        public void CreateEditorCardPool()
        {
            EditorCardPool = new Dictionary<string, CardData>();
            foreach (var kv in CardPool)
            {
                CardData card = kv.Value;
                //only directly affecting cards are in the pool
                if (card.Target != CardData.TargetEnum.ENEMY_NODE && card.Target != CardData.TargetEnum.PLAYER_NODE) continue;
                //time limited spells only!
                if (card.Duration <= 0.0f && card.Type != CardData.TypeEnum.BOOSTER) continue;
                EditorCardPool.Add(kv.Key, kv.Value);
            }


        }
    }
}
